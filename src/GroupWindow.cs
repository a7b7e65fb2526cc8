/*
 * Edits wallpaper groups in two linked lists: the left list holds working copies of the PaperGroup
 * objects in Preference.pgroups, and selecting one loads its paths into the right list as Paper
 * items, looked up in Preference.db_papers or built from the bare path. Selecting a wallpaper
 * loads its image into the preview box. Edits to the right list are written back into the selected
 * group by SavePrevPaperGroup before another group is loaded. hasEdited1 and hasEdited2 track
 * unsaved changes, and on close a confirmed Yes replaces Preference.pgroups with the edited list.
 * Toolbar and menu commands all go through OnCommandClick by their CommandType tag, and
 * EnableControls recomputes which commands are available after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WPS
{
	// 壁紙グループ編集ウィンドウ
	//   左にグループ名のリスト、右にそのグループの壁紙リストを表示する（フォルダは含まない）
	//   ツールバーやメニューから各操作を行う
	//   - グループ：上下移動、新規グループ作成、複製、削除、インポート、エクスポート、名前の編集
	//   - 壁紙：上下移動、シャッフル、追加、削除、重複の削除、親フォルダへの移動
	//   左クリックでプレビュー表示、右クリックでメニュー表示
	// リストにあるけどデータベースのファイルにはないエントリは表示を着色して識別する
	// listview1	左のリストビュー（グループ名）
	// listview2	右のリストビュー（壁紙）
	// tracker		ドラッグの追跡
	// sorter1		listview1のソーター
	// sorter2		listview2のソーター
	public partial class GroupWindow : Form
	{
		// メインウィンドウ
		private MainWindow mWin;

		// グループリストや壁紙リストを編集したか
		private bool hasEdited1 = false;
		/// <summary>
		/// Set by any change to the right list and cleared whenever a group's papers are reloaded;
		/// SavePrevPaperGroup ORs it into hasEdited1 when it writes the list back.
		/// </summary>
		private bool hasEdited2 = false;

		// 自動フォーカス設定：true = あり、false = なし
		private bool autoFocus = true;

		// ドラッグの追跡
		private DragListItemTracker tracker = new DragListItemTracker(null, false);

		// 左のグループリスト（listview1）のソーター
		private SimpleListViewItemComparer sorter1 = new SimpleListViewItemComparer();

		// 右の壁紙リスト（listview2）のソーター
		private ListViewItemComparer sorter2 = new ListViewItemComparer();

		// 選択されているグループ名、選択されている壁紙
		private ListViewItem selectedItem1 = null;
		/// <summary>
		/// These hold the items whose content was last loaded, not the live selection:
		/// SelectListItem1/2 only reload the papers or the preview when the new item differs from
		/// them.
		/// </summary>
		private ListViewItem selectedItem2 = null;

		// アイテム選択の回数
		private int clicks = 0;

		// ドラッグで使われるリスト
		private ListView current_listview = null;

		// ツールチップ
		public ToolTipEx tooltip = null;
		/// <summary>
		/// The item the tooltip was last shown for, so mouse moves within the same row do not
		/// rebuild the tooltip.
		/// </summary>
		private ListViewItem prevItem2 = null;

		// データベース未登録の先頭タグ
		private const string NotEntryHeader = "データベース未登録：";

		// コンストラクタ
		public GroupWindow(MainWindow inWin)
		{
			// The designer must build the controls first, because every following step configures
			// them.
			InitializeComponent();

			// ソーターをセットする
			listview1.ListViewItemSorter = sorter1 = new SimpleListViewItemComparer();
			// The fields and the list views share the same comparer instances, so ResetSort and
			// column clicks act on the comparer each list actually sorts with.
			listview2.ListViewItemSorter = sorter2 = new ListViewItemComparer();

			// メインウィンドウ
			mWin = inWin;

			// ツールバーの準備
			EventHandler ClickHandler = new EventHandler(OnCommandClick);
			// Both toolbars draw their buttons from the main window's 24-pixel image list, scaled
			// to that list's own image size.
			toolStrip1.ImageScalingSize = mWin.IconList24.ImageSize;
			toolStrip1.ImageList = mWin.IconList24;
			toolStrip2.ImageScalingSize = mWin.IconList24.ImageSize;
			toolStrip2.ImageList = mWin.IconList24;

			// Every button and menu item gets the same click handler; OnCommandClick tells them
			// apart by the CommandType stored in each item's Tag.
			ToolStripTool.AddButton(toolStrip1, CommandType.DownGroup,  IconType24.Down, ClickHandler);
			ToolStripTool.AddButton(toolStrip1, CommandType.UpGroup,    IconType24.Up, ClickHandler);
			ToolStripTool.AddSeparator(toolStrip1);
			ToolStripTool.AddButton(toolStrip1, CommandType.Undo1, IconType24.Undo, ClickHandler);
			ToolStripTool.AddSeparator(toolStrip1);
			ToolStripTool.AddDropDownButton(toolStrip1, CommandType.NewGroup, IconType24.NewFolder, "新規グループ作成", new ToolStripItem[]
			{
				ToolStripTool.NewToolStripMenuItem(CommandType.NewGroup, ClickHandler),
				ToolStripTool.NewToolStripMenuItem(CommandType.NewGroupByHistory, ClickHandler),
			});
			ToolStripTool.AddButton(toolStrip1, CommandType.DuplicateGroup, IconType24.Group, ClickHandler);
			ToolStripTool.AddSeparator(toolStrip1);
			ToolStripTool.AddButton(toolStrip1, CommandType.RemoveGroup, IconType24.Delete, ClickHandler);
			ToolStripTool.AddSeparator(toolStrip1);
			ToolStripTool.AddButton(toolStrip1, CommandType.ExportGroup, IconType24.Export, ClickHandler);
			ToolStripTool.AddButton(toolStrip1, CommandType.ImportGroup, IconType24.Import, ClickHandler);

			// The right toolbar holds the wallpaper commands; their enabled state is set later by
			// EnableControls from the right list's item and selection counts.
			ToolStripTool.AddButton(toolStrip2, CommandType.Down, IconType24.Down, ClickHandler);
			ToolStripTool.AddButton(toolStrip2, CommandType.Up,   IconType24.Up, ClickHandler);
			ToolStripTool.AddButton(toolStrip2, CommandType.Shuffle, IconType24.Sort, ClickHandler);
			ToolStripTool.AddSeparator(toolStrip2);
			ToolStripTool.AddButton(toolStrip2, CommandType.Undo2, IconType24.Undo, ClickHandler);
			ToolStripTool.AddSeparator(toolStrip2);
			// 削除についてのドロップダウンメニュー
			ToolStripTool.AddDropDownButton(toolStrip2, CommandType.Remove, IconType24.Delete, "削除", new ToolStripItem[]
			{
				ToolStripTool.NewToolStripMenuItem(CommandType.Remove, ClickHandler),
				ToolStripTool.NewToolStripMenuItem(CommandType.RemoveNotFound, ClickHandler),
				ToolStripTool.NewToolStripMenuItem(CommandType.RemoveDuplicate, ClickHandler),
			});
			ToolStripTool.AddSeparator(toolStrip2);
			ToolStripTool.AddButton(toolStrip2, CommandType.MoveToParent, IconType24.MoveToParent, ClickHandler);

			// 左のリストビュー
			listview1.SmallImageList = mWin.IconList16;
			// Background colors come from Preference so the group list and wallpaper list can be
			// told apart.
			listview1.BackColor = Preference.color_bg_group;

			// グループリストのコンテキストメニュー
			listview1.ContextMenuStrip = new ContextMenuStrip();
			ToolStripItemCollection col1 = listview1.ContextMenuStrip.Items;
			// The shortcut keys given here belong to the context menu items, so they act while the
			// list view owning that menu has focus.
			col1.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Undo1,          Keys.Z | Keys.Control, ClickHandler));
			col1.Add(ToolStripTool.NewToolStripSeparator());
			col1.Add(ToolStripTool.NewToolStripMenuItem(CommandType.NewGroup,       Keys.N | Keys.Control, ClickHandler));
			col1.Add(ToolStripTool.NewToolStripMenuItem(CommandType.NewGroupByHistory, Keys.N | Keys.Shift | Keys.Control, ClickHandler));
			col1.Add(ToolStripTool.NewToolStripMenuItem(CommandType.DuplicateGroup, Keys.D | Keys.Control, ClickHandler));
			col1.Add(ToolStripTool.NewToolStripSeparator());
			col1.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RemoveGroup,    Keys.Delete, ClickHandler));
			col1.Add(ToolStripTool.NewToolStripSeparator());
			col1.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Rename,         Keys.F2, ClickHandler));
			col1.Add(ToolStripTool.NewToolStripSeparator());
			col1.Add(ToolStripTool.NewToolStripMenuItem(CommandType.SelectAll,      Keys.A | Keys.Control, ClickHandler));

			// 右のリストビュー
			listview2.SmallImageList = mWin.IconList16B;
			// The right list uses a different 16-pixel image list from the left one; each item
			// picks its icon through Paper.IconIndex.
			listview2.BackColor = Preference.color_bg_folder;

			// 壁紙リストのコンテキストメニュー
			listview2.ContextMenuStrip = new ContextMenuStrip();
			ToolStripItemCollection col2 = listview2.ContextMenuStrip.Items;
			col2.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Undo2,          Keys.Z | Keys.Control, ClickHandler));
			col2.Add(ToolStripTool.NewToolStripSeparator());
			col2.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Remove,         Keys.Delete, ClickHandler));
			col2.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RemoveNotFound, ClickHandler));
			col2.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RemoveDuplicate, ClickHandler));
			col2.Add(ToolStripTool.NewToolStripSeparator());
			ToolStripMenuItem msitem;
			col2.Add(msitem = ToolStripTool.NewToolStripMenuItem(CommandType.MoveToParent, ClickHandler));
			// Backspace is only shown as text here; the key itself is handled in OnListKeyDown.
			msitem.ShortcutKeyDisplayString = Keys.Back.ToString();
			col2.Add(ToolStripTool.NewToolStripSeparator());
			col2.Add(ToolStripTool.NewToolStripMenuItem(CommandType.SelectAll2,     Keys.A | Keys.Control, ClickHandler));

			// リストビューのフォント設定
			SetFont();

			// プレビューの背景色を修正する
			pictureBox.BackColor = Preference.color_bg_original;

			// マウス侵入時のフォーカス表示
			autoFocus = true;
		}

		// フォント設定
		public void SetFont()
		{
			// Both lists take the same font name and size from Preference; a new Font object is
			// created on each call.
			listview1.Font = new Font(Preference.font_name, Preference.font_size1);
			listview2.Font = new Font(Preference.font_name, Preference.font_size1);
		}

		// コマンドの実行
		private async void OnCommandClick(object sender, EventArgs e)
		{
			// Items without a Tag, such as separators, fall through and do nothing.
			ToolStripItem theItem = (ToolStripItem)sender;

			if (theItem.Tag != null)
			{
				// Stays true unless an operation reported its own error; otherwise the command's
				// menu title is shown at the end and would overwrite that error text.
				bool enable_msg = true;
				CommandType type = (CommandType)theItem.Tag;
				switch (type)
				{
				// グループ：下に移動
				case CommandType.DownGroup:
					hasEdited1 = true;
					// The sorter is cleared before a manual move so the list no longer claims to
					// be sorted by a column.
					ResetSort1();
					selectedItem1 = Utility.MoveListItems(listview1, 1);
					EnableControls();
					break;

				// グループ：上に移動
				case CommandType.UpGroup:
					hasEdited1 = true;
					ResetSort1();
					selectedItem1 = Utility.MoveListItems(listview1, -1);
					EnableControls();
					break;

				// 元に戻す1
				case CommandType.Undo1:
					// Undo reloads from Preference.pgroups, dropping every working copy and both
					// edit flags, since the saved list is only replaced on close.
					LoadGroups();
					listview1.Focus();
					break;

				// グループ：新規作成
				case CommandType.NewGroup:
					hasEdited1 = true;
					// InsertListItem places the new group just after the current group (or at the
					// end when none), selects it alone, then opens its name for editing.
					enable_msg = SelectSingleListItemVisible1(InsertListItem(new PaperGroup()));
					listview1.Focus();
					StartLabelEdit();
					break;

				// グループ：履歴から新規作成
				case CommandType.NewGroupByHistory:
				{
					// 新しい(次へ移動を押しても行かない領域にある)ものから順に格納する
					// ただし直前ハイライト履歴があれば先頭に置く
					// 履歴はないが現在表示中なら、その現在表示中のものを先頭に置く
					PaperGroup pg = new PaperGroup();
					// The current browse selection goes first only when the history position is at
					// or past the end of the history list, meaning it is not already one of the
					// history entries.
					if (mWin.bHistory.selected >= mWin.bHistory.hList.Count &&
						Preference.nowBrowseData.selects != null &&
						Preference.nowBrowseData.selects.Length > 0 &&
						!Utility.IsFolder(Preference.nowBrowseData.selects[0]))
					{
						pg.paths.Add(Preference.nowBrowseData.selects[0]);
					}
					// History is walked from newest to oldest, taking only the first selected
					// entry of each step and skipping folders.
					for (int i = mWin.bHistory.hList.Count - 1; i >= 0; --i)
					{
						BrowseData theData = mWin.bHistory.hList[i];
						if (theData.selects != null &&
							theData.selects.Length > 0 &&
							!Utility.IsFolder(theData.selects[0]))
							pg.paths.Add(theData.selects[0]);
					}
					// An empty group is not created; the user just gets an error message and a
					// beep.
					if (pg.paths.Count > 0)
					{
						hasEdited1 = true;
						enable_msg = SelectSingleListItemVisible1(InsertListItem(pg));
						listview1.Focus();
						StartLabelEdit();
					}
					else
					{
						// enable_msg is cleared so the final status update does not overwrite this
						// error.
						OnDispError(Constants.GetMenuTitle(CommandType.NewGroupByHistory) + "できません");
						enable_msg = false;
					}
					break;
				}

				// グループ：複製
				case CommandType.DuplicateGroup:
					hasEdited1 = true;
					// Unsaved wallpaper edits are written into the selected group first so the
					// duplicate includes them.
					SavePrevPaperGroup();
					// Needs a selected group; EnableControls keeps this command disabled when the
					// left list has no selection.
					enable_msg = SelectSingleListItemVisible1(InsertListItem(new PaperGroup((PaperGroup)(FirstSelectedItem1.Tag))));
					listview2.Focus();
					break;

				// グループ：削除
				case CommandType.RemoveGroup:
					hasEdited1 = true;
					listview1.BeginUpdate();
					// Several groups may be removed at once; SelectListItem1 then loads whatever
					// remains selected, or clears and disables the right list.
					foreach (ListViewItem i in listview1.SelectedItems) i.Remove();
					listview1.EndUpdate();
					enable_msg = SelectListItem1();
					listview1.Focus();
					break;

				// グループ：エクスポート
				case CommandType.ExportGroup:
				{
					// Edits must be folded into the group object before export, because the
					// exported objects are the Tags of the left list, not Preference.pgroups.
					if (hasEdited2)
					{
						SavePrevPaperGroup();
					}
					List<PaperGroup> pgs = new List<PaperGroup>();
					foreach (ListViewItem i in listview1.SelectedItems) pgs.Add((PaperGroup)i.Tag);
					string path;
					// Files whose name ends in .XML, in any case, are written as XML; every other
					// name is written as text.
					if ((path = Utility.MySaveFileDialog("Export.TXT", string.Empty, "すべてのファイル|*.*|テキストファイル|*.TXT|XMLファイル|*.XML")) != null)
					{
						if (path.EndsWith(".XML", StringComparison.OrdinalIgnoreCase))
						{
							Preference.SavePaperGroupsXml(path, pgs);
						}
						else
						{
							Preference.SavePaperGroupsText(path, pgs);
						}
					}
					break;
				}

				// グループ：インポート
				case CommandType.ImportGroup:
				{
					string path;
					if ((path = Utility.MyOpenFileDialog("すべてのファイル|*.*|テキストファイル|*.TXT|XMLファイル|*.XML")) != null)
					{
						// Imported groups are appended after the last item; a false result means
						// the file could not be read or every group in it was already present.
						if (LoadPaperGroups(path, listview1.Items.Count))
						{
							listview2.Focus();
						}
						else
						{
							OnDispError(Utility.FileName(path) + "はインポートできません");
							enable_msg = false;
						}
					}
					break;
				}

				// 壁紙：下に移動
				case CommandType.Down:
					hasEdited2 = true;
					ResetSort2();
					selectedItem2 = Utility.MoveListItems(listview2, 1);
					EnableControls();
					break;

				// 壁紙：上に移動
				case CommandType.Up:
					hasEdited2 = true;
					ResetSort2();
					selectedItem2 = Utility.MoveListItems(listview2, -1);
					EnableControls();
					break;

				// 壁紙：シャッフル
				case CommandType.Shuffle:
					hasEdited2 = true;
					ResetSort2();
					// The comparer is given column -1 before sorting; the order this yields is
					// decided by ListViewItemComparer.
					sorter2.Column = -1;
					listview2.Sort();
					// Sorting can leave the selection elsewhere, so a changed first selection is
					// loaded into the preview, or the same one is scrolled back into view.
					if (listview2.SelectedItems.Count > 0)
					{
						if (listview2.SelectedItems[0] != selectedItem2)
						{
							SelectListItemVisible2(listview2.SelectedItems[0]);
						}
						else
						{
							selectedItem2.EnsureVisible();
						}
					}
					EnableControls();
					break;

				// 元に戻す2
				case CommandType.Undo2:
					// Reloads the selected group's stored paths, dropping edits made to the right
					// list since it was loaded or last saved.
					hasEdited2 = false;
					LoadPapers((PaperGroup)(FirstSelectedItem1.Tag));
					listview2.Focus();
					break;

				// 壁紙：削除
				case CommandType.Remove:
					hasEdited2 = true;
					listview2.BeginUpdate();
					// Removing all selected wallpapers at once; SelectListItem2 then previews the
					// first one still selected, or clears the preview.
					foreach (ListViewItem i in listview2.SelectedItems) i.Remove();
					listview2.EndUpdate();
					enable_msg = SelectListItem2();
					listview2.Focus();
					break;

				// 壁紙：データベースにないものを削除
				case CommandType.RemoveNotFound:
					// Both removal helpers set hasEdited2 themselves, and only when at least one
					// item was removed.
					enable_msg = RemoveNotFoundListItems();
					listview2.Focus();
					break;

				// 壁紙：重複しているものを削除
				case CommandType.RemoveDuplicate:
					enable_msg = RemoveDuplicateListItems();
					listview2.Focus();
					break;

				// 壁紙：親フォルダに移動
				case CommandType.MoveToParent:
					// Passes the first selected wallpaper's path to the main window; enabled only
					// when the right list has a selection.
					await mWin.GoToFolder(((Paper)(FirstSelectedItem2.Tag)).path);
					break;

				// グループ：名前の編集
				case CommandType.Rename:
					StartLabelEdit();
					break;

				// 全選択
				case CommandType.SelectAll:
					listview1.BeginUpdate();
					foreach (ListViewItem item in listview1.Items) item.Selected = true;
					listview1.EndUpdate();
					enable_msg = SelectListItem1();
					break;

				// 全選択2
				case CommandType.SelectAll2:
					listview2.BeginUpdate();
					foreach (ListViewItem item in listview2.Items) item.Selected = true;
					listview2.EndUpdate();
					enable_msg = SelectListItem2();
					break;

				default:
					break;
				}

				// The status bar shows the command's menu title after a successful command.
				if (enable_msg) OnDispMessage(Constants.GetMenuTitle(type));
			}
		}

		// 壁紙グループ編集ウィンドウ：ロード
		private void OnWindowLoad(object sender, EventArgs e)
		{
			// The window is centered over the main window; for example, main X 100 and width 1000
			// with this width 800 gives X = 100 + (1000 - 800) / 2 = 200.
			Size = Preference.gwin_size;
			Location = new Point(mWin.Bounds.X + (mWin.Bounds.Width - Width) / 2, mWin.Bounds.Y + (mWin.Bounds.Height - Height) / 2);

			splitContainer1.SplitterDistance = Preference.gwin_spdx;
			splitContainer2.SplitterDistance = Preference.gwin_spdy;
			// The saved width arrays are indexed per column, so each must have at least as many
			// entries as its list has columns.
			for (int i = 0; i < listview1.Columns.Count; ++i) listview1.Columns[i].Width = Preference.gwin_col1_width[i];
			for (int i = 0; i < listview2.Columns.Count; ++i) listview2.Columns[i].Width = Preference.gwin_col2_width[i];
			// The tooltip is attached to the wallpaper list only and is created here, before any
			// mouse move handler uses it.
			tooltip = new ToolTipEx(listview2);
			prevItem2 = null;

			DispWindowTitle();
			LoadGroups();

			// フォーカスを他のウィンドウに渡したままドラッグ＆ドロップで戻ってくると
			// 半透明になったりDropが効かなくなることがあるので、アクティブに戻しておく
			WinAPI.SetForegroundWindow(Handle);
		}

		// 壁紙グループ編集ウィンドウ：クローズ前
		private async void OnWindowClosing(object sender, FormClosingEventArgs e)
		{
			// The visible wallpaper list is saved into its group first, so its edits count toward
			// hasEdited1 and the confirmation below.
			SavePrevPaperGroup();

			// 壁紙グループが更新されていた時は確認を求める
			if (hasEdited1)
			{
				// Cancel keeps the window open by setting e.Cancel before any await, while the
				// handler is still running synchronously.
				switch (Preference.ShowMessageBox(this, "確認"))
				{
				// キャンセル
				case DialogResult.Cancel:
					e.Cancel = true;
					return;

				// はい
				case DialogResult.Yes:
					// 壁紙リスト
					Preference.pgroups.Clear();
					// The edited group objects themselves replace the saved list, so later edits
					// to a kept copy would reach Preference directly.
					foreach (ListViewItem i in listview1.Items) Preference.pgroups.Add((PaperGroup)i.Tag);
					// 現在表示されているのが壁紙グループだったら更新する
					if (Preference.nowBrowseData.mode == DispMode.グループ) await mWin.LV.Restore(Preference.nowBrowseData);
					Preference.edit_pgroups = true;
					break;

				// いいえ
				default:
					break;
				}
			}

			// プレビュー画像を破棄する
			if (pictureBox.Image != null) pictureBox.Image.Dispose();

			// ウィンドウの状態を保存する
			for (int i = 0; i < listview1.Columns.Count; ++i) Preference.gwin_col1_width[i] = listview1.Columns[i].Width;
			for (int i = 0; i < listview2.Columns.Count; ++i) Preference.gwin_col2_width[i] = listview2.Columns[i].Width;
			// Size and splitter positions are stored only in the normal state, so a maximized or
			// minimized layout is not kept as the default.
			if (WindowState == FormWindowState.Normal)
			{
				Preference.gwin_size = Size; 
				Preference.gwin_spdx = splitContainer1.SplitterDistance;
				Preference.gwin_spdy = splitContainer2.SplitterDistance;
			}
		}

		// 壁紙グループ編集ウィンドウ：アクティベート
		private void OnWindowActivated(object sender, EventArgs e)
		{
			// This sets the shared Preference flag, not this window's autoFocus field.
			Preference.autoFocus = false;
		}

		// リストビュー：ドラッグ開始
		private void OnListItemDrag(object sender, ItemDragEventArgs e)
		{
			// current_listview is only set while DoDragDrop runs, which lets EnableDrop accept
			// items dragged from this same list and not from the other one.
			current_listview = (ListView)sender;
			if (current_listview.SelectedItems.Count > 0)
			{
				// ドラッグ用の画像を作成する
				Point offset = DragTool.CreateDragListImage(current_listview);
				// A negative X offset from CreateDragListImage, or a failed BeginDrag, aborts the
				// drag with an error beep.
				if (offset.X >= 0 && DragTool.ImageList_BeginDrag(DragTool.DragImageList.Handle, 0, offset.X, offset.Y))
				{
					List<ListViewItem> items = new List<ListViewItem>();
					foreach (ListViewItem item in current_listview.SelectedItems) items.Add(item);
					DataObject data = new DataObject();
					// The dragged items travel as a ListViewItem array keyed by its type;
					// OnListDragDrop reads them back under the same key.
					data.SetData(typeof(ListViewItem[]), items.ToArray());
					DoDragDrop(data, DragDropEffects.Move);
					DragTool.ImageList_EndDrag();
				}
				else
				{
					OnDispError("ドラッグを開始できません");
				}
			}
			current_listview = null;
		}

		// ドラッグ＆ドロップインが使用できるか
		// 引数：リストビュー、ドラッグ＆ドロップイベント
		// 戻値：有効ならtrue、無効ならfalse
		private bool EnableDrop(ListView lv, DragEventArgs e)
		{
			// 選択アイテムを別の箇所にドロップする
			// 右のリストビュー（壁紙）だったら、外部からのドロップも有り
			bool result = lv == current_listview && e.Data.GetDataPresent(typeof(ListViewItem[]));
			// The wallpaper list also accepts Explorer file drops, but only while it is enabled,
			// which SelectListItem1 allows only when a group is selected.
			if (lv == listview2) result = lv.Enabled && (e.Data.GetDataPresent(DataFormats.FileDrop) | result);
			return result;
		}

		// リストビュー：ドラッグ＆ドロップ：ドラッグエンター（ウィンドウの経過を取るために必須）
		private void OnListDragEnter(object sender, DragEventArgs e)
		{
			// ドラッグ用の画像を移動＆ドロップ終了＆カーソルオーバーのチェック関数を呼び出す
			DragTool.ImageDragEnter();

			ListView lv = (ListView)sender;
			e.Effect = EnableDrop(lv, e) ? e.AllowedEffect : DragDropEffects.None;
		}

		// リストビュー：ドラッグ＆ドロップ：ドラッグオーバー
		private void OnListDragOver(object sender, DragEventArgs e)
		{
			ListView lv = (ListView)sender;

			// ドラッグ用の画像を移動＆ドロップ終了＆カーソルオーバーのチェック関数を呼び出す
			DragTool.ImageDragMove();

			if (EnableDrop(lv, e))
			{
				tracker.mLV = lv;
				Point p;
				// The tracker follows the item under the cursor; when none is found, tracking and
				// the remembered previous item are reset.
				ListViewItem item = tracker.GetTargetListItem(e, out p);
				if (item == null)
				{
					tracker.DoResetTracking();
					tracker.InitPrevItem();
				}
				else if (tracker.IsOtherListItem(item, p))
				{
					tracker.UpdateTracking(item);
				}

				// 外部からのドロップならば常に有効（すべてコピー）
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					e.Effect = e.AllowedEffect;
				}
				else
				{
					// Internal moves may not drop onto a selected item, because that would insert
					// the items relative to themselves.
					e.Effect = item != null && item.Selected ? DragDropEffects.None : e.AllowedEffect;
				}
			}
		}

		// リストビュー：ドラッグ＆ドロップ：ドラッグリーブ
		private void OnListDragLeave(object sender, EventArgs e)
		{
			ListView lv = (ListView)sender;

			tracker.mLV = lv;
			// Clears the tracker's hover state when the cursor leaves the list.
			tracker.StopTracking();
		}

		// リストビュー：ドラッグ＆ドロップ：ドラッグ中の判定
		private void OnListQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
		}

		// リストビュー：ドラッグ＆ドロップ：ドラッグ中の画像
		private void OnListGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
		}

		// リストビュー：ドラッグ＆ドロップ：ドロップ
		private void OnListDragDrop(object sender, DragEventArgs e)
		{
			ListView lv = (ListView)sender;

			tracker.mLV = lv;
			tracker.StopTracking();
			// Tracking and the drag image are stopped before the drop is processed.
			DragTool.ImageDragLeave();

			ListViewItem dst = tracker.GetTargetListItem(e);
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				// エクスプローラからのファイルドロップ
				string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop, false);
				// Drops land before the item under the cursor, or at the end when dropped on empty
				// space.
				int index = dst != null ? dst.Index : lv.Items.Count;
				if (lv == listview1)
				{
					// Only the first dropped file is read as a group file for the left list.
					LoadPaperGroups(paths[0], index);
				}
				else
				{
					AddFiles(paths, index);
				}
			}
			else if (e.Data.GetDataPresent(typeof(ListViewItem[])))
			{
				// 選択アイテムを別の箇所にドロップする
				MoveListItems(lv, (ListViewItem[])e.Data.GetData(typeof(ListViewItem[])), dst);
			}

			// The window is brought back to the foreground after a drop, as in OnWindowLoad.
			WinAPI.SetForegroundWindow(Handle);
		}

		// リストビュー：ドラッグ＆ドロップ：移動する
		private void MoveListItems(ListView lv, ListViewItem[] srcs, ListViewItem dst)
		{
			// Whichever list receives the move is marked edited and has its sort state cleared.
			if (lv == listview1) { hasEdited1 = true; ResetSort1(); }
			else                 { hasEdited2 = true; ResetSort2(); }
			lv.BeginUpdate();
			// 移動元から取り除き
			foreach (ListViewItem item in srcs) item.Remove();
			// The index is read after the sources are removed; for example A B C D E with B and C
			// dropped on E becomes A D E, E is at 2, and inserting gives A D B C E.
			int index = dst != null ? dst.Index : lv.Items.Count;
			// 取り除いた後の挿入位置に順に挿入する
			for (int i = index, j = index; i < index + srcs.Length; ++i, ++j) lv.Items.Insert(j, srcs[i - index]);
			lv.EndUpdate();
			EnableControls();
		}

		// リストビュー：ファイルを追加する（フォルダの場合は中に入る）
		private void AddFiles(string[] paths, int begin)
		{
			// end is shared with the recursive overload and is advanced on each insert, so it
			// always points just past the last added item.
			int end = begin;
			listview2.BeginUpdate();
			foreach (string path in paths) AddFiles(path, ref end);
			listview2.EndUpdate();

			// 何か書き換わっていたら
			if (end > begin)
			{
				// Only the newly added range is left selected; with begin 3 and two added files,
				// indices 3 and 4 are selected and the message reports 2.
				foreach (ListViewItem item in listview2.Items) item.Selected = item.Index >= begin && item.Index < end;
				hasEdited2 = true;
				if (SelectListItem2(listview2.Items[begin])) OnDispMessage(string.Format("壁紙を{0}枚追加しました", end - begin));
			}
		}
		/// <summary>
		/// Folders are entered recursively through Directory.GetFileSystemEntries, so files in any
		/// depth of subfolders are added in the order returned.
		/// </summary>
		private void AddFiles(string path, ref int end)
		{
			// フォルダならその中に入る
			if (Utility.IsFolder(path))
			{
				foreach (string child in Directory.GetFileSystemEntries(path)) AddFiles(child, ref end);
			}
			// データベースに登録されているものだけ対象
			else
			{
				Paper paper;
				// Only files already in db_papers are added, using that database Paper; any other
				// file produces an error message and a beep for each such file.
				if ((paper = Preference.db_papers.Find(p => p.path == path)) != null)
				{
					ResetSort2();
					listview2.Items.Insert(end++, NewListItem(paper));
				}
				else
				{
					OnDispError(Utility.FileName(path) + "は登録できません");
				}
			}
		}

		// リストビュー：ファイルが見つからないリストを削除する
		private bool RemoveNotFoundListItems()
		{
			// i only advances when the current item is kept, because RemoveAt shifts the following
			// items down into position i.
			int i = 0, org_count = listview2.Items.Count;
			listview2.BeginUpdate();
			while (i < listview2.Items.Count)
			{
				// ファイルが見つからないか、データベース未登録
				if (!File.Exists(((Paper)listview2.Items[i].Tag).path)
					|| listview2.Items[i].Text.StartsWith(NotEntryHeader))
				{
					listview2.Items.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
			listview2.EndUpdate();
			// Returns true when nothing was removed; otherwise the result of reloading the preview
			// for the current selection.
			bool result = true;
			if (listview2.Items.Count < org_count)
			{
				hasEdited2 = true;
				result = SelectListItem2();
			}
			return result;
		}

		// リストビュー：重複リストを削除する
		private bool RemoveDuplicateListItems()
		{
			// Starts at 1 because the first item has nothing before it, and the first occurrence
			// of each path is kept.
			int i = 1, org_count = listview2.Items.Count;
			listview2.BeginUpdate();
			while (i < listview2.Items.Count)
			{
				bool equal = false;
				string src = ((Paper)listview2.Items[i].Tag).path;
				for (int j = 0; j < i; ++j)
				{
					string dst = ((Paper)listview2.Items[j].Tag).path;
					// string.Compare is case-sensitive here, so paths that differ only in case are
					// kept; X, Y, X, X reduces to X, Y, since index 2 is removed twice in a row.
					if (string.Compare(src, dst) == 0)
					{
						equal = true;
						break;
					}
				}
				// 壁紙が重複している
				if (equal)
				{
					listview2.Items.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}
			listview2.EndUpdate();
			bool result = true;
			if (listview2.Items.Count < org_count)
			{
				hasEdited2 = true;
				result = SelectListItem2();
			}
			return result;
		}

		// リストビュー：キーボード入力：キーダウン
		private async void OnListKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			// BackSpace：１つ上のフォルダを開く
			case Keys.Back:
				// Backspace acts only in the wallpaper list with a selection, passing that
				// wallpaper's path to the main window like the MoveToParent command.
				if ((ListView)sender == listview2 && IsSelected2) await mWin.GoToFolder(((Paper)(FirstSelectedItem2.Tag)).path);
				break;

			default:
				break;
			}
		}

		// リストビュー：キーボード入力：キーアップ
		private void OnListKeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			// 上移動、下移動、PageUp、PageDown、Home、End
			case Keys.Up:
			case Keys.Down:
			case Keys.PageUp:
			case Keys.PageDown:
			case Keys.Home:
			case Keys.End:
				// After the navigation keys move the selection, the new first selected item is
				// loaded; the status text is cleared only when loading succeeds.
				if (((ListView)sender == listview1 ? SelectListItem1() : SelectListItem2())) OnDispMessage(string.Empty);
				break;
			}
		}

		// リストビュー：クリックの開始（クリック回数を記録する）
		private void OnListMouseDown(object sender, MouseEventArgs e)
		{
			// MouseUp uses this count, so the second press of a double click does not reload the
			// selection.
			clicks = e.Clicks;
		}

		// リストビュー：クリック
		private void OnListMouseUp(object sender, MouseEventArgs e)
		{
			// シングルクリック時は選択処理する
			ListView lv = (ListView)sender;
			// Only single clicks reload; an empty status text replaces any earlier message when
			// loading succeeds.
			if ((clicks == 1 && (lv == listview1 ? SelectListItem1() : SelectListItem2()))) OnDispMessage(string.Empty);

			// ツールチップ
			if (Preference.tooltip_enables[2] && lv == listview2)
			{
				// The tooltip is hidden on mouse up so it does not stay over the item that was
				// clicked.
				if (tooltip != null) tooltip.HideToolTip();
			}
		}

		// リストビュー：マウス侵入
		private void OnListMouseEnter(object sender, EventArgs e)
		{
			// 自動フォーカス（マウスホイールのスクロール用）
			if (autoFocus)
			{
				ListView lv = (ListView)sender;
				// Focusing on entry lets the mouse wheel scroll the list under the cursor;
				// StartLabelEdit turns this off while a name is being edited.
				lv.Focus();
			}
		}

		// リストビュー：マウス移動
		private void OnListMouseMove(object sender, MouseEventArgs e)
		{
			// データベース上のファイル一覧のみ表示可能にする
			if (Preference.tooltip_enables[2] && (ListView)sender == listview2)
			{
				// The tooltip is rebuilt only when the cursor reaches a different item, and hidden
				// once when it leaves all items.
				ListViewItem item = listview2.GetItemAt(e.Location.X, e.Location.Y);
				if (item != null)
				{
					if (item != prevItem2)
					{
						tooltip.ShowToolTip(e.Location, Utility.GetToolTipExContents((Paper)item.Tag, true));
						prevItem2 = item;
					}
				}
				else if (item == null && prevItem2 != null)
				{
					if (tooltip != null) tooltip.HideToolTip();
					prevItem2 = item;
				}
			}
		}

		// リストビュー：マウス離脱
		private void OnListMouseLeave(object sender, EventArgs e)
		{
			// Forgetting prevItem2 makes the tooltip show again when the mouse comes back to the
			// same item.
			if (Preference.tooltip_enables[2])
			{
				if (tooltip != null) tooltip.HideToolTip();
				prevItem2 = null;
			}
		}

		// リストビュー：列クリック
		private void OnListColumnClick(object sender, ColumnClickEventArgs e)
		{
			ListView lv = (ListView)sender;
			int col = e.Column;
			int prev_column;
			if (lv == listview1)
			{
				prev_column = sorter1.Column;
				sorter1.Column = col;
				// Sorting reorders the items, and that order is what gets saved, so a column sort
				// counts as an edit.
				listview1.Sort();
				WinAPI.SetSortIcons(prev_column, sorter1.Column, sorter1.Order, listview1);
				hasEdited1 = true;
				EnableControls();
			}
			else	// right
			{
				// The wallpaper list is only sorted when it has items; a click on the empty list
				// changes nothing.
				if (listview2.Items.Count > 0)
				{
					prev_column = sorter2.Column;
					sorter2.Column = col;
					listview2.Sort();
					WinAPI.SetSortIcons(prev_column, sorter2.Column, sorter2.Order, listview2);
					hasEdited2 = true;
					EnableControls();
				}
			}
		}

		// 左右リストビューソート：ソート順リセット
		public void ResetSort1()
		{
			// Passing column -1 with SortOrder.None sets the list to no sort column before the
			// comparer itself is reset.
			WinAPI.SetSortIcons(sorter1.Column, -1, SortOrder.None, listview1);
			sorter1.Reset();
		}
		public void ResetSort2()
		{
			WinAPI.SetSortIcons(sorter2.Column, -1, SortOrder.None, listview2);
			sorter2.Reset();
		}

		// リストビュー：グループ名：入力モード開始
		private void StartLabelEdit()
		{
			// Auto focus is turned off while editing so a mouse entering a list cannot take focus
			// away from the edit box.
			autoFocus = false;	// 入力中は自動フォーカス無効
			listview1.LabelEdit = true;
			// Needs a selected group; NewGroup selects the new item first, and Rename is disabled
			// without a selection.
			FirstSelectedItem1.BeginEdit();
		}

		// リストビュー：グループ名：入力モード終了
		private void OnAfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			autoFocus = true;	// 自動フォーカスを有効に戻す
			listview1.LabelEdit = false;
			// A null label means the edit was cancelled and an empty one is ignored, so the title
			// only changes for non-empty text.
			if (e.Label != null && e.Label.Length > 0)
			{
				PaperGroup theGroup = (PaperGroup)FirstSelectedItem1.Tag;
				theGroup.title = e.Label;
				hasEdited1 = true;
				EnableControls();
			}
		}

		// コントロールの使用可否判定
		//	1.リスト1要あり 2.リスト1選択 3.リスト2要あり 4.リスト2選択
		private void EnableControls()
		{
			// Indices 0 to 3 are used: left list has items, left list has a selection, right list
			// has items, right list has a selection.
			bool[] b = new bool[10];
			b[0] = listview1.Items.Count > 0;
			b[1] = listview1.SelectedItems.Count > 0;
			b[2] = listview2.Items.Count > 0;
			b[3] = listview2.SelectedItems.Count > 0;

			EnableControls(toolStrip1.Items, b);
			EnableControls(toolStrip2.Items, b);
			EnableControls(listview1.ContextMenuStrip.Items, b);
			EnableControls(listview2.ContextMenuStrip.Items, b);
		}
		private void EnableControls(ToolStripItemCollection items, bool[] b)
		{
			foreach (ToolStripItem item in items)
			{
				// ドロップダウン表示の時は再帰的に設定する
				if (item is ToolStripDropDownButton)
				{
					// Drop-down buttons are walked recursively, so their menu entries follow the
					// same rules as plain buttons.
					EnableControls(((ToolStripDropDownButton)item).DropDownItems, b);
				}
				else if (item.Tag != null && item.Tag.GetType() == typeof(CommandType))
				{
					switch ((CommandType)item.Tag)
					{
					// 使用不可：1
					case CommandType.DownGroup:		// グループ：下に移動
					case CommandType.UpGroup:		// グループ：上に移動
					case CommandType.DuplicateGroup:	// グループ：複製
					case CommandType.RemoveGroup:	// グループ：削除
					case CommandType.ExportGroup:	// グループ：エクスポート
					case CommandType.Rename:		// グループ：名前の編集
						item.Enabled = b[1];
						break;

					// 元に戻す1
					case CommandType.Undo1:
						item.Enabled = hasEdited1;
						break;

					// 使用不可：3
					case CommandType.Down:			// 壁紙：下に移動
					case CommandType.Up:			// 壁紙：上に移動
					case CommandType.Remove:		// 壁紙：削除
					case CommandType.MoveToParent:	// 壁紙：親フォルダに移動
						item.Enabled = b[3];
						break;

					// 元に戻す2
					case CommandType.Undo2:
						// Undo2 needs both a selected group and unsaved wallpaper edits.
						item.Enabled = b[1] && hasEdited2;
						break;

					// 使用不可：2
					case CommandType.RemoveNotFound:	// 壁紙：データベースにないものを削除
					case CommandType.RemoveDuplicate:	// 壁紙：重複しているものを削除
					case CommandType.SelectAll2:		// 全選択2
						item.Enabled = b[2];
						break;

					// 使用不可：0
					case CommandType.SelectAll:		// 全選択
						item.Enabled = b[0];
						break;

					default:
						break;
					}
				}
			}
		}

		// 壁紙グループリストの読み込み＆リストビュー１の表示
		private void LoadGroups()
		{
			// Resets both edit flags and the remembered items so the first group below is always
			// loaded fresh.
			hasEdited1 = hasEdited2 = false;
			selectedItem1 = selectedItem2 = null;

			ResetSort1();
			ResetSort2();
			listview1.BeginUpdate();
			listview1.Items.Clear();
			// Each group is copied, so edits stay away from Preference.pgroups until they are
			// confirmed on close.
			foreach (PaperGroup pg in Preference.pgroups) AddListItem(pg.Copy());
			listview1.EndUpdate();

			SelectSingleListItemVisible1(listview1.Items.Count > 0 ? listview1.Items[0] : null);
		}

		// リストビュー１に追加する
		private ListViewItem AddListItem(PaperGroup pg)
		{
			return listview1.Items.Add(NewListItem(pg));
		}

		// リストビュー１に挿入する
		private ListViewItem InsertListItem(PaperGroup pg)
		{
			ResetSort1();
			// New groups go just after the current group, or at the end when none has been loaded.
			int i = selectedItem1 != null ? selectedItem1.Index + 1 : listview1.Items.Count;
			return listview1.Items.Insert(i, NewListItem(pg));
		}

		// リストビュー１に追加・挿入するアイテムを作る
		private ListViewItem NewListItem(PaperGroup pg)
		{
			// The two texts fill the name and GUID columns; the group object rides in Tag for
			// every later read.
			ListViewItem item = new ListViewItem(new string[]{ pg.title, pg.id }, 5);
			item.Tag = pg;
			return item;
		}

		// リスト１で選択されている数は有るか
		private bool IsSelected1
		{
			get { return listview1.SelectedItems.Count > 0; }
		}

		// リスト１で最初に選択されているアイテムを得る
		private ListViewItem FirstSelectedItem1
		{
			// Throws when nothing is selected; callers check IsSelected1 first or run only when
			// commands that need a selection are enabled.
			get { return listview1.SelectedItems[0]; }
		}

		// １つだけリスト１から選択して可視状態にして、グループリストをリロードする
		public bool SelectSingleListItemVisible1(ListViewItem item)
		{
			// Multi-select is turned off while the item is selected so it ends up as the only
			// selection, then turned back on.
			listview1.MultiSelect = false;
			bool result;
			if (item != null)
			{
				item.Selected = true;
				item.EnsureVisible();
				result = SelectListItem1(item);
			}
			else
			{
				result = SelectListItem1(null);
			}
			listview1.MultiSelect = true;
			return result;
		}

		// 選択アイテムを指定するか、無ければ単にグループリストをリロード
		private bool SelectListItem1()
		{
			return SelectListItem1(IsSelected1 ? FirstSelectedItem1 : null);
		}
		private bool SelectListItem1(ListViewItem item)
		{
			bool result = true;
			// 前と違うアイテムなら
			if (item != selectedItem1)
			{
				// 直前の壁紙リストを保存
				SavePrevPaperGroup();

				// 壁紙リストをリロードする
				hasEdited2 = false;
				result = LoadPapers(item != null ? (PaperGroup)item.Tag : null);

				// 保持しているアイテムを更新する
				selectedItem1 = item;
			}
			// The right list is disabled when no group is selected, which also makes EnableDrop
			// refuse file drops.
			listview2.Enabled = item != null;
			return result;
		}

		// 壁紙リストを保存
		private void SavePrevPaperGroup()
		{
			// Every current row is written back in display order, including unregistered paths,
			// whose Paper objects keep the plain path.
			if (hasEdited2 && selectedItem1 != null)
			{
				PaperGroup pg = (PaperGroup)selectedItem1.Tag;
				pg.paths.Clear();
				foreach (ListViewItem item in listview2.Items)
				{
					Paper paper = (Paper)item.Tag;
					pg.paths.Add(paper.path);
				}
				hasEdited1 |= hasEdited2;
			}
		}

		// 壁紙リストの読み込み＆リストビュー２の表示
		private bool LoadPapers(PaperGroup pg)
		{
			ResetSort2();
			listview2.BeginUpdate();
			listview2.Items.Clear();
			if (pg != null)
			{
				foreach (string path in pg.paths)
				{
					Paper paper;
					// Each stored path is looked up in db_papers; paths not found still appear,
					// built from the path alone and marked as not registered.
					if ((paper = Preference.db_papers.Find(p => p.path == path)) != null)
					{
						AddListItem(paper);	// データベースに登録済み
					}
					else
					{
						AddListItem(path);	// データベースには未登録
					}
				}
			}
			listview2.EndUpdate();

			// A fresh dummy item never equals any real item or null, so the selection call below
			// always refreshes the preview, even for an empty group.
			selectedItem2 = new ListViewItem();
			bool result = SelectSingleListItemVisible2(listview2.Items.Count > 0 ? listview2.Items[0] : null);
			return result;
		}

		// リストビュー２に追加する
		private ListViewItem AddListItem(Paper paper)
		{
			return listview2.Items.Add(NewListItem(paper));
		}

		// データベース未登録のリストビュー２に追加する
		private ListViewItem AddListItem(string path)
		{
			return listview2.Items.Add(NewListItem(path));
		}

		// リストビュー２に追加するアイテムを作る
		private ListViewItem NewListItem(Paper paper)
		{
			// The icon and text color come from the database Paper; the second column shows the
			// parent folder name.
			ListViewItem item = new ListViewItem(new string[]{ Utility.FileName(paper.path) , Utility.ParentName(paper.path) }, paper.IconIndex);
			item.ForeColor = Utility.GetItemColor(paper);
			item.Tag = paper;
			return item;
		}

		// データベース未登録のリストビュー２に追加するアイテムを作る
		private ListViewItem NewListItem(string path)
		{
			Paper paper = new Paper(path);
			// Unregistered rows get only a name column, prefixed with NotEntryHeader, and a
			// separate color.
			ListViewItem item = new ListViewItem(NotEntryHeader + Utility.FileName(paper.path), paper.IconIndex);
			item.ForeColor = Preference.color_fg_notentry;
			item.Tag = paper;

			return item;
		}

		// リスト２で選択されている数は有るか
		private bool IsSelected2
		{
			get { return listview2.SelectedItems.Count > 0; }
		}

		// リスト２で最初に選択されているアイテムを得る
		private ListViewItem FirstSelectedItem2
		{
			// Throws when nothing is selected; callers check IsSelected2 or rely on commands being
			// disabled without a selection.
			get { return listview2.SelectedItems[0]; }
		}

		// １つだけリスト２から選択して可視状態にして、壁紙リストをリロードする
		public bool SelectSingleListItemVisible2(ListViewItem item)
		{
			listview2.MultiSelect = false;
			bool result = SelectListItemVisible2(item);
			listview2.MultiSelect = true;
			return result;
		}
		private bool SelectListItemVisible2(ListViewItem item)
		{
			if (item != null)
			{
				item.Selected = true;
				item.EnsureVisible();
				return SelectListItem2(item);
			}
			else
			{
				return SelectListItem2(null);
			}
		}

		// 選択アイテムを指定するか、無ければ単に壁紙リストをリロード
		private bool SelectListItem2()
		{
			return SelectListItem2(IsSelected2 ? FirstSelectedItem2 : null);
		}
		private bool SelectListItem2(ListViewItem item)
		{
			bool success = true;

			// 前と違うアイテムなら
			if (item != selectedItem2)
			{
				// プレビュー画像の説明をクリアする
				lblInfo.Text = string.Empty;
				// The previous preview image is disposed before a new one is loaded, so each image
				// is released when the selection moves.
				pictureBox.Image?.Dispose();
				if (item != null)
				{
					// チェックしておいたのにどうしてもアクセスできない、何らかの原因でエラー
					// 戻り値で制御是非を切り換えるようにしておく
					Paper paper = (Paper)item.Tag;
					string path = paper.path;
					if (File.Exists(path))
					{
						try
						{
							Image image = Utility.LoadImage(path);
							int w = image.Width, h = image.Height;
							// The original width and height are passed to the main window first,
							// then the shifted copy becomes the preview and the loaded image is
							// disposed by using.
							mWin.CalcPaperWxWy(paper, w, h);
							using (Image src = image) image = mWin.ShiftedImage(src, paper, false);
							pictureBox.Image = image;
							lblInfo.Text = Utility.PaperInfoText(w, h, paper, 0);
						}
						catch (Exception e)
						{
							pictureBox.Image = null;
							OnDispError(Utility.FileErrorMessage(Utility.FileName(path), "読み込めません " + e.Message));
							// A failure leaves the preview empty and returns false, so callers
							// keep this error in the status bar instead of showing their own
							// message.
							success = false;
						}
					}
					else
					{
						pictureBox.Image = null;
						OnDispError(Utility.FileErrorMessage(Utility.FileName(path), "存在しません"));
						success = false;
					}
				}
				else
				{
					// なければPreview画像をクリアするのみ
					pictureBox.Image = null;
				}
				// The item is remembered even after a failure, so the same item is not retried
				// until the selection changes.
				selectedItem2 = item;
				DispWindowTitle();
			}
			// The count and command states are updated on every call, even when the preview is not
			// reloaded.
			DispCount();
			EnableControls();
			return success;
		}

		// 外部から使用：プレビューの更新
		public void UpdatePreview(Paper target)
		{
			if (selectedItem2 != null && selectedItem2.Tag != null)
			{
				Paper paper = (Paper)(selectedItem2.Tag);
				if (paper == target)
				{
					// Clearing the remembered item forces SelectListItem2 to reload the preview
					// for the current selection.
					selectedItem2 = null;
					SelectListItem2();		// プレビューを更新する
				}
			}
		}

		// 壁紙グループリストを読み込んでリストビュー１に挿入する
		// 指定位置から壁紙グループリストを挿入して、追加したリスト１のアイテムを選択して表示する
		private bool LoadPaperGroups(string path, int begin)
		{
			List<PaperGroup> pgroups = path.EndsWith(".XML", StringComparison.OrdinalIgnoreCase) ? Preference.LoadPaperGroupsXml(path) : Preference.LoadPaperGroupsText(path);
			if (pgroups != null)
			{
				listview1.BeginUpdate();
				List<string> ids = new List<string>();
				// Groups whose id already exists in the left list are skipped; for existing ids a
				// and b and a file with b, c and d, inserting at 2 adds c and d at 2 and 3.
				foreach (ListViewItem item in listview1.Items) ids.Add(((PaperGroup)item.Tag).id);
				int end = begin;
				foreach (PaperGroup item in pgroups)
				{
					if (!ids.Contains(item.id))
					{
						ResetSort1();
						listview1.Items.Insert(end++, NewListItem(item));
					}
				}
				listview1.EndUpdate();

				// Returns false when no group was added, so importing a file that only repeats
				// existing ids is reported as an error.
				if (end > begin)
				{
					hasEdited1 = true;
					foreach (ListViewItem item in listview1.Items) item.Selected = item.Index >= begin && item.Index < end;
					ListViewItem theItem;
					// The first imported group is loaded; the status message only appears when its
					// preview loaded without error.
					if (SelectListItem1(theItem = listview1.Items[begin]))
					{
						theItem.EnsureVisible();
						OnDispMessage(string.Format("{0}件のグループを追加しました", end - begin));
					}
					return true;
				}
			}
			return false;
		}

		// メッセージ表示
		private void OnDispMessage(string msg)
		{
			MSG.Text = msg;
		}

		// エラーメッセージ表示
		private void OnDispError(string msg)
		{
			OnDispMessage(msg);
			// Errors use the same status label as normal messages, plus the system beep.
			System.Media.SystemSounds.Beep.Play();
		}

		// 件数表示
		private void DispCount()
		{
			// Shows selected and total counts for the wallpaper list only.
			COUNT.Text = string.Format("{0} / {1}", listview2.SelectedItems.Count, listview2.Items.Count);
		}

		// タイトルバーの表示
		private void DispWindowTitle()
		{
			// The title shows the first selected group and wallpaper, or the not-selected text for
			// each list with nothing selected.
			Text = Constants.GetWindowTitle("壁紙グループ編集　" + (IsSelected1 ? FirstSelectedItem1.Text : "未選択") + " :: " + (IsSelected2 ? FirstSelectedItem2.Text : "未選択"));
		}
	}
}
