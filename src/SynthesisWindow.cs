/*
 * Builds one composite image from a list of wallpaper files and plain filler blocks, previews it,
 * and saves it or shows it through the main window. Toolbar and context-menu items all route
 * through OnCommandClick into DoCommand, keyed by the CommandType stored in each item's Tag. Each
 * list row's Tag holds either a Paper or a SynthesisParameter. SelectListItem keeps the
 * single-image preview and selectedItem in step, and EnableControls recomputes which commands are
 * usable from the list and composite state. SynthesizeImage tiles the checked rows, in list order,
 * into columns on a Bitmap held by PB1, which SaveImage writes out. Option values live in
 * Preference fields, which the handlers update as controls change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Media;

namespace WPS
{
	//------------------------------------------------
	//
	//　画像合成ウィンドウ
	//
	//------------------------------------------------

	public class SynthesisWindow : Form
	{
		/// <summary>
		/// Highlights the row under the cursor while something is dragged over LV; the drag
		/// handlers start, move and stop its tracking.
		/// </summary>
		private DragListItemTracker tracker;

		/// <summary>
		/// LV's comparer; ResetSort clears it before rows are inserted or moved by position,
		/// because the list order is the order in which SynthesizeImage tiles the checked rows.
		/// </summary>
		private SimpleListViewItemComparer sorter;
		private MainWindow mWin;
		private ToolStripNumericUpDown NumCanvasX, NumCanvasY;
		private ToolStripTextBoxEx TitleBox;
		private ToolStripComboBox ExtBox;

		/// <summary>
		/// Row whose preview is in PB2. SelectListItem reloads only when the first selected row
		/// differs from it, so setting it to null forces a reload of the same row.
		/// </summary>
		private ListViewItem selectedItem;
		/// <summary>
		/// Click count of the last MouseDown; OnListMouseUp refreshes the preview only after a
		/// single click.
		/// </summary>
		private int clicks;
		/// <summary>
		/// Set during bulk list changes so OnItemChecked skips its per-row work while rows are
		/// inserted, moved or cleared.
		/// </summary>
		private bool block;

		/// <summary>
		/// Width and height pairs filled by CreateDefaultCanvasSizes; each click on the canvas
		/// label applies the pair at canvas_defaults_index and advances it.
		/// </summary>
		private List<int[]> canvas_defaults;
		private int canvas_defaults_index;
		/// <summary>
		/// Created in OnWindowLoad, so it is null until the window has loaded; several handlers
		/// check for that.
		/// </summary>
		public ToolTipEx tooltip;
		/// <summary>
		/// Row the tooltip was last shown for, so mouse moves within one row do not redisplay it.
		/// </summary>
		private ListViewItem prevItem;
		private System.Windows.Forms.ListView LV;
		private System.Windows.Forms.ColumnHeader C1;
		private System.Windows.Forms.SplitContainer SPX;
		private System.Windows.Forms.PictureBox PB1;
		private System.Windows.Forms.ToolStrip TS1;
		private System.Windows.Forms.StatusStrip SS;
		private System.Windows.Forms.SplitContainer SPY;
		private System.Windows.Forms.PictureBox PB2;
		private System.Windows.Forms.Panel PNL_PB2;
		private System.Windows.Forms.Label LBL_PB2;
		private System.Windows.Forms.ToolStripStatusLabel MSG;
		private System.Windows.Forms.ToolStripStatusLabel COUNT;
		private System.Windows.Forms.ToolStrip TS2;
		private System.Windows.Forms.ColumnHeader C2;
		private System.ComponentModel.IContainer components = null;

		//--------------

		public SynthesisWindow(MainWindow inWin)
		{
			// Must run first, because everything below uses LV, TS1, TS2 and the picture boxes
			// that it creates.
			InitializeComponent();

			tracker = new DragListItemTracker(LV, false);
			LV.ListViewItemSorter = sorter = new SimpleListViewItemComparer();

			mWin = inWin;

			//---------
			// ツールバー１

			EventHandler commandClick = new EventHandler(OnCommandClick);

			// Every item added with commandClick is dispatched by OnCommandClick from its Tag, and
			// items with a null Tag are ignored there.
			TS1.ImageScalingSize = mWin.IconList24.ImageSize;
			TS1.ImageList = mWin.IconList24;
			ToolStripTool.AddButton(TS1, CommandType.Down, IconType24.Down, commandClick);
			ToolStripTool.AddButton(TS1, CommandType.Up, IconType24.Up, commandClick);
			ToolStripTool.AddButton(TS1, CommandType.Remove, IconType24.Delete, commandClick);
			// EnableControls recurses into this drop-down, so its two menu items are enabled per
			// command like top-level items.
			ToolStripTool.AddDropDownButton(TS1, CommandType.Undo1, IconType24.Skip, "スキップブロックを作成/編集", new ToolStripItem[] {
				ToolStripTool.NewToolStripMenuItem(CommandType.InsertSkipBlock, commandClick),
				ToolStripTool.NewToolStripMenuItem(CommandType.EditSkipBlock, commandClick),
			});

			ToolStripTool.AddSeparator(TS1);
			// CreateDefaultCanvasSizes runs as an argument here, before the numeric boxes below
			// read Preference.swin_opt_canvasX and Y. A stored zero size is therefore replaced by
			// the primary screen size before it is shown, and canvas_defaults is filled before the
			// label can be clicked.
			ToolStripLabel theLabel1 = ToolStripTool.AddLabel(TS1, "キャンバス", this.CreateDefaultCanvasSizes());
			NumCanvasX = ToolStripTool.AddNumericUpDown(TS1, CommandType.CanvasX, 60, 9999, 1, 100, Preference.swin_opt_canvasX, commandClick);
			ToolStripTool.AddLabel(TS1, "x", String.Empty);
			NumCanvasY = ToolStripTool.AddNumericUpDown(TS1, CommandType.CanvasY, 60, 9999, 1, 100, Preference.swin_opt_canvasY, commandClick);
			theLabel1.Click += delegate {
				// Wraps around. With one screen there are four pairs, so clicks one to four apply
				// them in turn and the fifth applies the first again.
				if (canvas_defaults_index >= canvas_defaults.Count) canvas_defaults_index = 0;
				NumCanvasX.Value = (decimal)canvas_defaults[canvas_defaults_index][0];
				NumCanvasY.Value = (decimal)canvas_defaults[canvas_defaults_index][1];
				canvas_defaults_index++;
			};

			ToolStripTool.AddLabel(TS1, " 分割", "キャンバス横幅の分割数");
			// Divide is the number of equal columns; when it is 0, SynthesizeImage and
			// InsertSkipBlock size columns from the items themselves.
			ToolStripTool.AddNumericUpDown(TS1, CommandType.Divide, 40, 30, 0, 1, Preference.swin_opt_divide, commandClick);

			ToolStripTool.AddSeparator(TS1);
			ToolStripTool.AddButton(TS1, CommandType.Bampy, "デコボコ", Preference.swin_opt_bumpy, commandClick);
			ToolStripTool.AddButton(TS1, CommandType.Winding, "クネクネ", Preference.swin_opt_winding, commandClick);

			ToolStripTool.AddSeparator(TS1);
			ToolStripLabel theLabel2 = ToolStripTool.AddLabel(TS1, "明るさ", "明るさ (-255～255)\r\nここをクリックするとリセット");
			ToolStripNumericUpDown theNum1 = ToolStripTool.AddNumericUpDown(TS1, CommandType.Brightness, 50, 255, -255, 5, Preference.swin_opt_brightness, commandClick);
			// Clicking the label resets the value to zero; when both brightness and contrast are
			// zero, SynthesizeImage skips AdjustBrightness.
			theLabel2.Click += delegate { theNum1.Value = Decimal.Zero; };

			ToolStripLabel theLabel3 = ToolStripTool.AddLabel(TS1, " コントラスト", "コントラスト (-100～100)\r\nここをクリックするとリセット");
			ToolStripNumericUpDown theNum2 = ToolStripTool.AddNumericUpDown(TS1, CommandType.Contrast, 50, 100, -100, 5, Preference.swin_opt_contrast, commandClick);
			theLabel3.Click += delegate { theNum2.Value = Decimal.Zero; };

			ToolStripTool.AddSeparator(TS1);

			ToolStripTool.AddButton(TS1, CommandType.Synthesis2, IconType24.Synthesis, commandClick);

			//---------
			// ツールバー２

			TS2.ImageScalingSize = mWin.IconList24.ImageSize;
			TS2.ImageList = mWin.IconList24;
			ToolStripTool.AddButton(TS2, CommandType.ShowPaper2, IconType24.Display, commandClick);

			ToolStripTool.AddSeparator(TS2);
			// Kept so the title box handler can switch automatic naming off through the same
			// command as this button.
			ToolStripButton btnA = ToolStripTool.AddButton(TS2, CommandType.EnableAutoName, "自動タイトル", Preference.swin_opt_autoname, commandClick);

			TitleBox = ToolStripTool.AddTextBoxEx(TS2, CommandType.FileTitle, 700, null);
			// Typing into the title while automatic naming is on turns it off, so later list
			// changes do not overwrite the typed title through UpdateAutoName.
			TitleBox.KeyPress += delegate {
				if (Preference.swin_opt_autoname) DoCommand(CommandType.EnableAutoName, btnA);
			};
			// Placeholder; LoadItems calls UpdateAutoName, which replaces it when automatic naming
			// is on.
			TitleBox.Text = "NewWallPaper";

			// The chosen text becomes the saved file's extension; SaveImage writes BMP or PNG for
			// those, and JPEG for anything else.
			ExtBox = ToolStripTool.AddComboBox(TS2, CommandType.FileExt, new string[] { "JPG", "PNG", "BMP" }, 60, null);
			ExtBox.SelectedIndex = 0;
			ToolStripTool.AddButton(TS2, CommandType.EnableOverwrite, "上書き", Preference.swin_opt_overwrite, commandClick);

			ToolStripTool.AddSeparator(TS2);
			ToolStripTool.AddLabel(TS2, "画質", "JPEG画質 (10～100)");
			// Read only when SaveImage takes the JPEG branch.
			ToolStripTool.AddNumericUpDown(TS2, CommandType.JpegQuality, 45, 100, 10, 5, Preference.swin_opt_quality, commandClick);

			ToolStripTool.AddSeparator(TS2);
			ToolStripTool.AddButton(TS2, CommandType.SaveAndShow, IconType24.Save, commandClick);

			//-----------------------------------
			// リストビュー

			LV.SmallImageList = mWin.IconList16B;
			LV.BackColor = Preference.color_bg_folder;

			//----------

			LV.ContextMenuStrip = new ContextMenuStrip();

			ToolStripMenuItem item5;
			// Only the shortcut text is shown; the Backspace key itself is handled in
			// OnListKeyDown.
			LV.ContextMenuStrip.Items.Add(item5 = ToolStripTool.NewToolStripMenuItem(CommandType.MoveToParent, commandClick));
			item5.ShortcutKeyDisplayString = Keys.Back.ToString();
			LV.ContextMenuStrip.Items.Add(ToolStripTool.NewToolStripSeparator());

			// The three Keys flags OR to the value of Keys.Down (8 | 32), so this shortcut is
			// Ctrl+Down; the next line's flags give Keys.Up (2 | 4 | 32), so that one is Ctrl+Up.
			LV.ContextMenuStrip.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Down, Keys.Back | Keys.Space | Keys.Control, commandClick));
			LV.ContextMenuStrip.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Up, Keys.RButton | Keys.MButton | Keys.Space | Keys.Control, commandClick));
			LV.ContextMenuStrip.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Remove, Keys.Delete, commandClick));
			LV.ContextMenuStrip.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertSkipBlock, Keys.I | Keys.Control, commandClick));
			LV.ContextMenuStrip.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.EditSkipBlock, Keys.E | Keys.Control, commandClick));
			LV.ContextMenuStrip.Items.Add(ToolStripTool.NewToolStripSeparator());
			LV.ContextMenuStrip.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.SelectAll, Keys.A | Keys.Control, commandClick));

			SetFont();
			PB1.BackColor = Preference.color_bg_display;
			PB2.BackColor = Preference.color_bg_original;
			this.Text = Constants.GetWindowTitle("画像合成");
			// Starts empty so the first SelectListItem call loads a preview.
			selectedItem = null;
		}

		public void SetFont()
		{
			// Creates a new Font from the current Preference values each time it is called.
			LV.Font = new Font(Preference.font_name, Preference.font_size1);
		}

		/// <summary>
		/// Runs one command. enable_msg decides whether the command's menu title is shown in the
		/// status bar at the end. Cases that show their own error or notice clear it, and cases
		/// that return early show nothing.
		/// </summary>
		private async void DoCommand(CommandType type, ToolStripItem item)
		{
			bool enable_msg = true;
			string path;

			switch (type) {
				//-----------
				// リストビュー

				case CommandType.MoveToParent:
					// Reached only with a selection, since EnableControls ties this command to
					// b[1]. Paths inside the root folder are opened in the main window, and other
					// paths go to Utility.OpenParent.
					if (this.selectedItem.Tag != null) {
						if (this.selectedItem.Tag.GetType() == typeof(Paper)) {
							path = ((Paper)this.selectedItem.Tag).path;
							if (Utility.InRootFolder(path)) {
								await mWin.GoToFolder(path);
							} else {
								Utility.OpenParent(path);
							}
							return;
						} else {
							enable_msg = false;
							OnDispError("スキップブロックに親はいません");
						}
					}
					break;

				case CommandType.Down:
					// The sort is reset first so the move is in visible list order. block keeps
					// ItemChecked quiet while rows shift. The title is rebuilt because it follows
					// the order of the checked rows.
					this.ResetSort();
					block = true;
					selectedItem = Utility.MoveListItems(LV, 1);
					block = false;
					UpdateAutoName();
					break;

				case CommandType.Up:
					this.ResetSort();
					block = true;
					selectedItem = Utility.MoveListItems(LV, -1);
					block = false;
					UpdateAutoName();
					break;

				case CommandType.Remove:
					LV.BeginUpdate();
					// SelectListItem then previews the new first selected row or clears the
					// preview. It returns false after showing its own error, which suppresses the
					// menu title.
					foreach (ListViewItem listItem in LV.SelectedItems) listItem.Remove();
					LV.EndUpdate();
					enable_msg = SelectListItem();
					this.UpdateAutoName();
					LV.Focus();
					break;

				case CommandType.InsertSkipBlock:
					int width;
					// With Divide set, the new block matches one column, e.g. a 1920 canvas split
					// 4 gives 480. Otherwise it takes the previewed image's width, else the
					// selected block's width, else a quarter of the canvas.
					if (Preference.swin_opt_divide > 0) {
						width = Preference.swin_opt_canvasX / Preference.swin_opt_divide;
					} else {
						if (this.selectedItem != null) {
							width = this.PB2.Image != null ? this.PB2.Image.Width : this.selectedItem.Tag is SynthesisParameter sp0 ? sp0.Width : Preference.swin_opt_canvasX / 4;
						} else {
							width = Preference.swin_opt_canvasX / 4;
						}
					}
					// The block is always the canvas height. The dialog gets the parameter object,
					// and after OK the list shows its Width and Height.
					SynthesisParameter sp1 = new SynthesisParameter(width, Preference.swin_opt_canvasY);
					EditSkipBlockWindow theWin1 = new EditSkipBlockWindow(sp1);
					theWin1.Owner = this;
					if (theWin1.ShowDialog() == DialogResult.OK) {
						// Inserted before the selected row, or at the end when nothing is
						// selected.
						ListViewItem litem = this.InsertListItem(sp1, selectedItem != null ? selectedItem.Index : LV.Items.Count);
						// MultiSelect is off while the flag is set, so the new row becomes the
						// only selection; multi-selection is then restored.
						LV.MultiSelect = false;
						litem.Selected = true;
						litem.EnsureVisible();
						LV.MultiSelect = true;
						this.SelectListItem();
					}
					theWin1.Dispose();
					LV.Focus();
					break;

				case CommandType.EditSkipBlock:
					if (this.selectedItem.Tag != null && this.selectedItem.Tag.GetType() == typeof(SynthesisParameter)) {
						SynthesisParameter sp2 = (SynthesisParameter)this.selectedItem.Tag;
						EditSkipBlockWindow theWin2 = new EditSkipBlockWindow(sp2);
						theWin2.Owner = this;
						if (theWin2.ShowDialog() == DialogResult.OK) {
							this.selectedItem.Text = String.Format("スキップブロック {0} x {1}", sp2.Width, sp2.Height);
							// Cleared so SelectListItem refreshes the label even though the same
							// row stays selected.
							this.selectedItem = null;
							this.SelectListItem();
						}
						theWin2.Dispose();
					} else {
						enable_msg = false;
						OnDispError("選択項目はスキップブロックではありません");
					}
					LV.Focus();
					break;

				//--------------------
				// ツールバー１

				case CommandType.CanvasX:
					// Numeric option changes only store the value and return, so no status message
					// is shown.
					Preference.swin_opt_canvasX = (int)((ToolStripNumericUpDown)item).Value;
					return;

				case CommandType.CanvasY:
					Preference.swin_opt_canvasY = (int)((ToolStripNumericUpDown)item).Value;
					return;

				case CommandType.Divide:
					Preference.swin_opt_divide = (int)((ToolStripNumericUpDown)item).Value;
					return;

				case CommandType.Bampy:
					Preference.swin_opt_bumpy = !Preference.swin_opt_bumpy;
					this.SetCheckState((ToolStripButton)item, Preference.swin_opt_bumpy);
					break;

				case CommandType.Winding:
					Preference.swin_opt_winding = !Preference.swin_opt_winding;
					this.SetCheckState((ToolStripButton)item, Preference.swin_opt_winding);
					break;

				case CommandType.Brightness:
					Preference.swin_opt_brightness = (int)((ToolStripNumericUpDown)item).Value;
					return;

				case CommandType.Contrast:
					Preference.swin_opt_contrast = (int)((ToolStripNumericUpDown)item).Value;
					return;

				case CommandType.Synthesis2:
					// SynthesizeImage returns false after showing its own error when no image
					// could be used. EnableControls then enables showing and saving once PB1 holds
					// a composite.
					enable_msg = await SynthesizeImage();
					this.EnableControls();
					break;

				//--------------------
				// ツールバー２

				case CommandType.ShowPaper2:
					// The composite is written as BMP to Preference.imgPath, and the main window
					// shows that file.
					PB1.Image.Save(Preference.imgPath, ImageFormat.Bmp);
					mWin.SetPaperLayout(0, 1);
					mWin.ShowWallPaper(Preference.imgPath);
					break;

				case CommandType.EnableAutoName:
					Preference.swin_opt_autoname = !Preference.swin_opt_autoname;
					this.SetCheckState((ToolStripButton)item, Preference.swin_opt_autoname);
					if (Preference.swin_opt_autoname) this.UpdateAutoName();
					break;

				case CommandType.EnableOverwrite:
					Preference.swin_opt_overwrite = !Preference.swin_opt_overwrite;
					this.SetCheckState((ToolStripButton)item, Preference.swin_opt_overwrite);
					break;

				case CommandType.JpegQuality:
					Preference.swin_opt_quality = (int)((ToolStripNumericUpDown)item).Value;
					// Unlike the other numeric options this uses break, so the menu title is
					// shown.
					break;

				case CommandType.SaveAndShow:
					// The target folder comes from GetParentPath, and the file name is the title
					// box text plus the chosen extension.
					string parent = this.GetParentPath();
					string name = TitleBox.Text + "." + ExtBox.Text;
					path = Path.Combine(parent, name);
					bool overwrite = false;
					if (File.Exists(path)) {
						if (Preference.swin_opt_overwrite) {
							// The path is passed with two trailing null characters, the
							// double-null-terminated list form.
							Utility.MoveFilesToTrash(path + "\0\0");
							OnDispError("既存の同名ファイルをごみ箱に捨ててから保存しました");
							overwrite = true;
						} else {
							// Finds the first free numbered name: if NewWallPaper.JPG exists, it
							// tries NewWallPaper(1).JPG, then (2), and so on, leaving path on the
							// first one that does not exist.
							for (int n = 1; File.Exists(path = Path.Combine(parent, String.Format("{0}({1}).{2}", TitleBox.Text, n, ExtBox.Text))); n++) ;
							OnDispError("「" + Path.GetFileName(path) + "」にリネームして保存しました");
						}
						// Keeps the trash or rename notice visible instead of the menu title.
						enable_msg = false;
					}
					await this.SaveImage(path);
					// Only an overwritten path already has a thumbnail in the main list that needs
					// refreshing.
					if (overwrite) mWin.LV.UpdateThumbnail(path);
					// Selects the tree node for the target folder when it is not the folder being
					// browsed.
					if (parent != Preference.nowBrowseData.arg) mWin.TV.SelectTreeWithout(parent);
					// In folder mode the new file is merged into the current listing; otherwise
					// the main list switches to the target folder.
					if (Preference.nowBrowseData.mode == DispMode.フォルダ) {
						await mWin.LV.UpdateFolder(parent, new string[] { path }, true);
					} else {
						await mWin.LV.DisplayFolder(parent, path);
					}
					mWin.DoCommand(CommandType.ShowPaper);
					this.Focus();
					break;

				case CommandType.SelectAll:
					LV.BeginUpdate();
					foreach (ListViewItem listitem in LV.Items) listitem.Selected = true;
					LV.EndUpdate();
					enable_msg = SelectListItem();
					LV.Focus();
					break;

				case CommandType.FileTitle:
				case CommandType.FileExt:
					break;
			}
			if (enable_msg) OnDispMessage(Constants.GetMenuTitle(type));
		}

		/// <summary>
		/// Builds a title like "_sky+sea+1files" from the distinct file names, without extensions,
		/// of the checked Paper rows in list order. Skip blocks are ignored. It stops once the
		/// running name length would pass swin_opt_maxlength. Example with a limit of 10 and the
		/// names sky, sea, forest: 3 fits, then 6 fits, 12 does not, so one name is counted as
		/// "+1files". With no names the title becomes empty.
		/// </summary>
		private void UpdateAutoName()
		{
			if (Preference.swin_opt_autoname == false) return;

			List<string> names = new List<string>();
			string name;
			foreach (ListViewItem item in LV.CheckedItems) {
				if (item.Tag != null && item.Tag.GetType() == typeof(Paper)) {
					name = Path.GetFileNameWithoutExtension(((Paper)item.Tag).path);
					if (!names.Contains(name)) names.Add(name);
				}
			}
			StringBuilder sb = new StringBuilder();
			if (names.Count > 0) {
				sb.Append("_");
				int len;
				int track = 0;
				int exists = 0;
				foreach (string theName in names) {
					len = theName.Length;
					if (track + len > Preference.swin_opt_maxlength) {
						sb.Append(string.Format("+{0}files", names.Count - exists));
						break;
					}
					// The buffer holds only "_" before the first name, so that name gets no "+" in
					// front of it.
					if (sb.Length > 1) sb.Append("+");
					sb.Append(theName);
					track += len;
					exists++;
				}
			}
			TitleBox.Text = sb.ToString();
		}

		/// <summary>
		/// In folder mode this is the browsed folder. Otherwise it is the folder of the first
		/// checked Paper that lies inside the root folder, falling back to the root itself.
		/// </summary>
		private string GetParentPath()
		{
			if (Preference.nowBrowseData.mode == DispMode.フォルダ) {
				return Preference.nowBrowseData.arg;
			} else {
				string path;
				foreach (ListViewItem item in LV.CheckedItems) {
					if (item.Tag != null && item.Tag.GetType() == typeof(Paper)) {
						path = ((Paper)item.Tag).path;
						if (Utility.InRootFolder(path)) return Path.GetDirectoryName(path);
					}
				}
				return Preference.path_root;
			}
		}

		//-----------------------------------------------

		private void OnWindowLoad(object sender, EventArgs e)
		{
			Size = Preference.swin_size;
			// Centers the window over the main window, e.g. a main window at X 100 and 1200 wide
			// with this window 900 wide gives X 250.
			Location = new Point(mWin.Bounds.X + (mWin.Bounds.Width - this.Width) / 2, mWin.Bounds.Y + (mWin.Bounds.Height - this.Height) / 2);

			SPX.SplitterDistance = Preference.swin_spdx;
			SPY.SplitterDistance = Preference.swin_spdy;

			// Preference.swin_col_width is indexed like LV.Columns, and OnWindowClosing writes it
			// back the same way.
			for (int n = 0; n < LV.Columns.Count; n++) LV.Columns[n].Width = Preference.swin_col_width[n];

			tooltip = new ToolTipEx(LV);
			prevItem = null;

			// Fills the list from the main window's selection, then sets the initial command
			// states.
			this.LoadItems();
			this.EnableControls();

			WinAPI.SetForegroundWindow(this.Handle);
		}

		private void OnWindowClosing(object sender, FormClosingEventArgs e)
		{
			// Both picture boxes own their images, so they are released here.
			if (PB1.Image != null) PB1.Image.Dispose();
			if (PB2.Image != null) PB2.Image.Dispose();

			for (int n = 0; n < LV.Columns.Count; n++) Preference.swin_col_width[n] = LV.Columns[n].Width;

			// Size and splitter positions are saved only in the normal window state, so a
			// maximized or minimized size is not remembered.
			if ((this.WindowState == FormWindowState.Normal)) {
				Preference.swin_size = this.Size;
				Preference.swin_spdx = this.SPX.SplitterDistance;
				Preference.swin_spdy = this.SPY.SplitterDistance;
			}
		}

		private void OnWindowActivated(object sender, EventArgs e)
		{
			Preference.autoFocus = false;
		}

		//--------------------------

		private void OnListItemDrag(object sender, ItemDragEventArgs e)
		{
			// A negative X from CreateDragListImage, or a failed BeginDrag, means no drag.
			// Otherwise the selected rows themselves are carried in the data object, so
			// OnListDragDrop can move them. DoDragDrop returns only when the drag ends.
			if (LV.SelectedItems.Count > 0) {
				Point pos = DragTool.CreateDragListImage(LV);
				if (pos.X >= 0 && DragTool.ImageList_BeginDrag(DragTool.DragImageList.Handle, 0, pos.X, pos.Y)) {
					List<ListViewItem> items = new List<ListViewItem>();
					foreach (ListViewItem item in LV.SelectedItems) items.Add(item);
					DataObject theData = new DataObject();
					theData.SetData(typeof(ListViewItem[]), items.ToArray());
					this.DoDragDrop(theData, DragDropEffects.Move);
					DragTool.ImageList_EndDrag();
				} else {
					OnDispError("ドラッグを開始できません");
				}
			}
		}

		private void OnListDragEnter(object sender, DragEventArgs e)
		{
			DragTool.ImageDragEnter();
			// Accepts files dropped from outside and rows dragged within this list; anything else
			// is refused.
			e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(typeof(ListViewItem[]))) ?
				e.AllowedEffect : DragDropEffects.None;
		}

		private void OnListDragOver(object sender, DragEventArgs e)
		{
			DragTool.ImageDragMove();
			if (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(typeof(ListViewItem[]))) {
				Point target;
				// A null item means the cursor is not over a row, so the highlight is cleared.
				ListViewItem item = tracker.GetTargetListItem(e, out target);

				if (item == null) {
					tracker.DoResetTracking();
					tracker.InitPrevItem();
				} else if (tracker.IsOtherListItem(item, target)) {
					tracker.UpdateTracking(item);
				}
				if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
					e.Effect = e.AllowedEffect;
				} else {
					// Rows dropped onto one of the selected rows being dragged are refused.
					e.Effect = (item != null && item.Selected) ? DragDropEffects.None : e.AllowedEffect;
				}
			}
		}

		private void OnListDragLeave(object sender, EventArgs e)
		{
			tracker.StopTracking();
		}

		private void OnListQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			DragTool.ImageDragMove();
		}

		private void OnListGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
		}

		private void OnListDragDrop(object sender, DragEventArgs e)
		{
			tracker.StopTracking();
			DragTool.ImageDragLeave();

			// A file drop inserts before the row under the cursor, or at the end; a row drop moves
			// the carried rows there. Either way the title is rebuilt afterwards.
			ListViewItem dst = tracker.GetTargetListItem(e);

			if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
				int index = (dst != null) ? dst.Index : LV.Items.Count;
				AddFiles((string[])e.Data.GetData(DataFormats.FileDrop, false), index);
			} else if (e.Data.GetDataPresent(typeof(ListViewItem[]))) {
				MoveListItems((ListViewItem[])e.Data.GetData(typeof(ListViewItem[])), dst);
			}
			UpdateAutoName();

			WinAPI.SetForegroundWindow(this.Handle);
		}

		/// <summary>
		/// Removes the dragged rows first, then takes dst's index in the shortened list, so they
		/// land just before dst. Example: A,B,C,D with A and B dropped on D gives C,D, D at index
		/// 1, then C,A,B,D. A null dst appends them.
		/// </summary>
		private void MoveListItems(ListViewItem[] srcs, ListViewItem dst)
		{
			block = true;
			LV.BeginUpdate();
			foreach (ListViewItem item in srcs) item.Remove();
			int index = (dst != null) ? dst.Index : LV.Items.Count;
			int back, begin;
			back = begin = index;
			foreach (ListViewItem item in srcs) LV.Items.Insert(back++, item);
			LV.EndUpdate();
			this.EnableControls();
			block = false;
		}

		/// <summary>
		/// The recursive overload advances end once per inserted row. Afterwards exactly the new
		/// range is selected and previewed, e.g. begin 3 and end 7 select rows 3 to 6 and report 4
		/// added.
		/// </summary>
		private void AddFiles(string[] paths, int begin)
		{
			block = true;
			int end = begin;
			LV.BeginUpdate();
			foreach (string path in paths) this.AddFiles(path, ref end);
			LV.EndUpdate();

			if (end > begin) {
				foreach (ListViewItem item in LV.Items) item.Selected = (item.Index >= begin && item.Index < end);
				LV.Items[begin].EnsureVisible();
				if (SelectListItem()) OnDispMessage(string.Format("壁紙を{0}枚追加しました", end - begin));
			}
			block = false;
		}

		/// <summary>
		/// Folders are expanded recursively through all entries, and invisible paths are skipped. A
		/// path already in Preference.db_papers reuses that Paper and is coloured as registered. A
		/// new file with a wallpaper extension gets a fresh Paper, coloured as registered only
		/// under the root path. Other files are reported one by one.
		/// </summary>
		private void AddFiles(string path, ref int end)
		{
			if (Utility.IsFolder(path)) {
				foreach (string subPath in Directory.GetFileSystemEntries(path)) this.AddFiles(subPath, ref end);
			} else if (!Utility.IsInvisible(path)) {
				Paper item;
				if ((item = Preference.db_papers.Find(p => p.path == path)) != null) {
					this.InsertListItem(end++, item, true);
				} else if (Utility.HasPaperExt(path)) {
					this.InsertListItem(end++, new Paper(path), path.StartsWith(Preference.path_root));
				} else {
					OnDispError(Utility.FileName(path) + "は登録できません");
				}
			}
		}

		//---------
		// ツールバー

		private void OnCommandClick(object sender, EventArgs e)
		{
			ToolStripItem item = (ToolStripItem)sender;
			if (item.Tag != null) DoCommand((CommandType)item.Tag, item);
		}

		//--------------------------

		private async void OnListKeyDown(object sender, KeyEventArgs e)
		{
			Keys key = e.KeyCode;
			if (key == Keys.Back) {
				// Backspace goes straight to the first selected Paper's folder in the main window,
				// without the root-folder check that MoveToParent makes.
				if (LV.SelectedItems.Count > 0 && LV.SelectedItems[0].Tag.GetType() == typeof(Paper)) await mWin.GoToFolder(((Paper)LV.SelectedItems[0].Tag).path);
			}
		}

		private void OnListKeyUp(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode) {
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Home:
				case Keys.End:
					// Keys that move the selection refresh the preview. The status text is cleared
					// only when no load error was just shown.
					if (this.SelectListItem()) OnDispMessage(string.Empty);
					break;
			}
		}

		//---------

		private void OnListMouseDown(object sender, MouseEventArgs e)
		{
			clicks = e.Clicks;
		}

		private void OnListMouseUp(object sender, MouseEventArgs e)
		{
			// The second release of a double-click has a click count of 2, so the preview is not
			// reloaded again.
			if (clicks == 1 && SelectListItem()) OnDispMessage(string.Empty);
			if (Preference.tooltip_enables[3] && tooltip != null) tooltip.HideToolTip();
		}

		//-----------

		private void OnListMouseEnter(object sender, EventArgs e)
		{
			// Focuses the list on hover, so keys reach it without a click.
			LV.Focus();
		}

		private void OnListMouseMove(object sender, MouseEventArgs e)
		{
			if (Preference.tooltip_enables[3]) {
				ListViewItem item = LV.GetItemAt(e.Location.X, e.Location.Y);
				if (item != null) {
					if (item != prevItem) {
						// Paper rows get file details in the tooltip, and skip blocks get their
						// row text.
						tooltip.ShowToolTip(e.Location, item.Tag != null && item.Tag.GetType() == typeof(Paper) ? Utility.GetToolTipExContents((Paper)item.Tag, true) : Utility.GetToolTipExContents(item.Text));
						prevItem = item;
					}
				} else if (item == null && prevItem != null) {
					if (tooltip != null) tooltip.HideToolTip();
					prevItem = item;
				}
			}
		}

		private void OnListMouseLeave(object sender, EventArgs e)
		{
			if (Preference.tooltip_enables[3]) {
				if (tooltip != null) tooltip.HideToolTip();
				prevItem = null;
			}
		}

		//---------

		private void OnListColumnClick(object sender, ColumnClickEventArgs e)
		{
			int column = e.Column;
			int lastcolumn = sorter.Column;
			// Only the column index is set here; the comparer decides the order, and the header
			// icons are updated from its state afterwards.
			sorter.Column = column;
			LV.Sort();
			WinAPI.SetSortIcons(lastcolumn, sorter.Column, sorter.Order, LV);
			this.EnableControls();
		}

		public void ResetSort()
		{
			// Removes the sort icon and resets the comparer, so later positional inserts and moves
			// stay where they are put.
			WinAPI.SetSortIcons(sorter.Column, -1, SortOrder.None, LV);
			sorter.Reset();
		}

		//--------------------------

		private void OnItemChecked(object sender, ItemCheckedEventArgs e)
		{
			// Checking a row changes the auto title, whether synthesis is possible and the counts.
			if (block) return;
			UpdateAutoName();
			this.EnableControls();
			this.DispCount();
		}

		//--------------------------

		private void OnDispMessage(string msg)
		{
			MSG.Text = msg;
		}

		private void OnDispError(string msg)
		{
			this.OnDispMessage(msg);
			SystemSounds.Beep.Play();
		}

		//--------------------------
		// コントロールの認可

		private void EnableControls()
		{
			// Flags by index: 0 the list has rows, 1 something is selected, 2 something is
			// checked, 3 a composite exists and something is checked. All three strips are updated
			// from them.
			bool[] b = new bool[10] {
				(LV.Items.Count > 0),
				(LV.SelectedItems.Count > 0),
				(LV.CheckedItems.Count > 0),
				(PB1.Image != null && LV.CheckedItems.Count > 0),
				false, false, false, false, false, false,
			};

			EnableControls(this.TS1.Items, b);
			EnableControls(this.TS2.Items, b);
			EnableControls(this.LV.ContextMenuStrip.Items, b);
		}

		/// <summary>
		/// Recurses into drop-downs before handling the item itself. Items whose command is not
		/// listed keep their current state.
		/// </summary>
		private void EnableControls(ToolStripItemCollection items, bool[] b)
		{
			foreach (ToolStripItem item in items) {
				if (item is ToolStripDropDownButton) {
					EnableControls(((ToolStripDropDownButton)item).DropDownItems, b);
				} else if (item is ToolStripMenuItem && ((ToolStripMenuItem)item).HasDropDownItems) {
					EnableControls(((ToolStripMenuItem)item).DropDownItems, b);
				}

				if (item.Tag != null && item.Tag.GetType() == typeof(CommandType)) {
					switch ((CommandType)item.Tag) {
						case CommandType.MoveToParent:
						case CommandType.Down:
						case CommandType.Up:
						case CommandType.Remove:
						case CommandType.EditSkipBlock:
							item.Enabled = b[1];
							break;
						case CommandType.SelectAll:
							item.Enabled = b[0];
							break;
						case CommandType.Synthesis2:
							item.Enabled = b[2];
							break;
						case CommandType.ShowPaper2:
						case CommandType.SaveAndShow:
							item.Enabled = b[3];
							break;
					}
				}
			}
		}

		//--------------------------
		// リストビューの操作

		//  親ウィンドウから要素を取り込む
		public void LoadItems()
		{
			// The list is rebuilt from the main window's selection. Holding exactly Shift alone
			// while loading starts with an empty list. A selected entry that is not a Paper pulls
			// in every database Paper under its path.
			block = true;
			LV.BeginUpdate();
			LV.Items.Clear();

			if (ModifierKeys != Keys.Shift) {
				Paper paper;
				ListViewItem item;
				foreach (int index in mWin.LV.SelectedIndices) {
					item = mWin.LV.items[index];
					paper = mWin.LV.Item2Paper(item);
					if (paper.isPaper) {
						this.AddListItem(paper, true);
					} else {
						foreach (Paper child in Preference.db_papers.FindAll(p => Utility.IsUnder(p.path, paper.path))) this.AddListItem(child, true);
					}
				}
			}
			LV.EndUpdate();
			if (LV.Items.Count > 0) LV.Items[0].Selected = true;
			// The load message appears only when the first row previewed without error and there
			// is at least one row.
			if (SelectListItem() && LV.Items.Count > 0) OnDispMessage("メインウィンドウの選択項目を読み込みました");
			UpdateAutoName();
			block = false;
		}

		//-----------

		private ListViewItem AddListItem(Paper paper, bool inner)
		{
			// Appends without resetting the sort; only LoadItems uses it, on a cleared list.
			return LV.Items.Add(this.NewListItem(paper, inner));
		}

		private ListViewItem InsertListItem(int index, Paper paper, bool inner)
		{
			// The sort is reset so the row really ends up at index.
			this.ResetSort();
			return LV.Items.Insert(index, this.NewListItem(paper, inner));
		}

		private ListViewItem InsertListItem(SynthesisParameter sp, int index)
		{
			this.ResetSort();
			return LV.Items.Insert(index, this.NewListItem(sp));
		}

		private ListViewItem NewListItem(Paper paper, bool inner)
		{
			ListViewItem viewItem = new ListViewItem(new string[] { Utility.FileName(paper.path),
				Utility.ParentName(paper.path) }, paper.IconIndex);
			// Registered papers get their own item colour; unregistered files get the not-entry
			// colour.
			viewItem.ForeColor = (inner ? Utility.GetItemColor(paper) : Preference.color_fg_notentry);
			viewItem.Tag = paper;
			// New rows start checked, so they join the next synthesis.
			viewItem.Checked = true;
			return viewItem;
		}

		private ListViewItem NewListItem(SynthesisParameter sp)
		{
			ListViewItem viewItem = new ListViewItem(new string[] {
			String.Format("スキップブロック {0} x {1}", sp.Width, sp.Height), String.Empty }, 12);
			viewItem.Tag = sp;
			viewItem.Checked = true;
			return viewItem;
		}

		//-----------
		// プレビュー処理

		private bool SelectListItem()
		{
			// Previews the first selected row only when it differs from selectedItem. For a Paper,
			// the file is loaded, its size is passed to CalcPaperWxWy, and the shifted copy
			// replaces it. A missing or unreadable file clears the preview, shows an error and
			// returns false, so callers skip their own message. A skip block shows its text.
			// Command states and counts are refreshed every time.
			bool rv = true;
			ListViewItem litem = (LV.SelectedItems.Count > 0) ? LV.SelectedItems[0] : null;
			if (litem != selectedItem) {
				PB2.Image?.Dispose();
				LBL_PB2.Text = String.Empty;
				if (litem != null) {
					if (litem.Tag != null && litem.Tag.GetType() == typeof(Paper)) {
						Paper paper = (Paper)litem.Tag;
						string path = paper.path;
						if (File.Exists(path)) {
							try {
								Image img = Utility.LoadImage(path);
								// The original size is read before img is replaced by the shifted
								// copy, because the label reports the file's own size.
								int wx = img.Width;
								int wy = img.Height;
								mWin.CalcPaperWxWy(paper, wx, wy);
								// The using block disposes the loaded image once the shifted copy
								// exists.
								using (Image src = img) img = mWin.ShiftedImage(src, paper, false);
								PB2.Image = img;
								LBL_PB2.Text = Utility.PaperInfoText(wx, wy, paper, 2);
							} catch (Exception ex) {
								PB2.Image = null;
								OnDispError(Utility.FileErrorMessage(Utility.FileName(path), "読み込めません " + ex.Message));
								rv = false;
							}
						} else {
							PB2.Image = null;
							OnDispError(Utility.FileErrorMessage(Utility.FileName(path), "存在しません"));
							rv = false;
						}
					} else {
						PB2.Image = null;
						LBL_PB2.Text = litem.Text;
					}
				} else {
					PB2.Image = null;
				}
				selectedItem = litem;
			}
			this.EnableControls();
			this.DispCount();
			return rv;
		}

		public void UpdatePreview(Paper target)
		{
			if (selectedItem != null && selectedItem.Tag != null && selectedItem.Tag.GetType() == typeof(Paper)) {
				Paper item = (Paper)selectedItem.Tag;
				// Compares references; it reloads only when the previewed row holds this exact
				// Paper object.
				if (item == target) {
					this.selectedItem = null;
					this.SelectListItem();
				}
			}
		}

		private void SetCheckState(ToolStripButton inButton, bool b)
		{
			// Toggle state is shown only by the button's background colour.
			inButton.BackColor = ToolStripTool.ToggleButtonColor(b);
		}

		private void DispCount()
		{
			// Selected / checked / total, matching COUNT's tooltip.
			COUNT.Text = string.Format("{0} / {1} / {2}", LV.SelectedItems.Count, LV.CheckedItems.Count, LV.Items.Count);
		}

		//-----------
		// 合成処理

		private string CreateDefaultCanvasSizes()
		{
			// A zero canvas size is replaced by the primary screen size.
			if (Preference.swin_opt_canvasX == 0 || Preference.swin_opt_canvasY == 0) {
				Preference.swin_opt_canvasX = Screen.PrimaryScreen.Bounds.Width;
				Preference.swin_opt_canvasY = Screen.PrimaryScreen.Bounds.Height;
			}

			StringBuilder theSB = new StringBuilder();
			theSB.AppendLine("例：");
			canvas_defaults = new List<int[]>();
			// With several screens, the union of their bounds comes first, as a spanning size.
			if (System.Windows.Forms.Screen.AllScreens.Length > 1) {
				Rectangle theR = new Rectangle();
				foreach (Screen screen in Screen.AllScreens) theR = Rectangle.Union(theR, screen.Bounds);
				theSB.AppendLine(string.Format("{0} x {1}　(マルチ)", theR.Width, theR.Height));
				canvas_defaults.Add(new int[] { theR.Width, theR.Height });
			}

			Action<int, int> DisplaySize = ((a, b) => {
				// Primary width times a/b at full height, multiplied before dividing. A 1920x1080
				// screen gives widths 1920, 960, 1280 and 1440.
				int wx = Screen.PrimaryScreen.Bounds.Width * a / b;
				int wy = Screen.PrimaryScreen.Bounds.Height;
				theSB.AppendLine(String.Format("{0} x {1}　({2}/{3})", wx, wy, a, b));
				canvas_defaults.Add(new int[] { wx, wy });
			});
			DisplaySize(1, 1);
			DisplaySize(1, 2);
			DisplaySize(2, 3);
			DisplaySize(3, 4);
			canvas_defaults_index = 0;
			return theSB.ToString();
		}

		private async Task<bool> SynthesizeImage()
		{
			List<SynthesisParameter> sps = new List<SynthesisParameter>();
			SynthesisParameter sp;

			// スキップブロック以外が１つでもあるかどうか
			bool empty = true;
			// Checked rows are taken in list order. A Paper gets a fresh parameter with its image,
			// and is dropped when that image is null. Skip blocks are used by reference, so empty
			// stays true when no image made it in.
			foreach (ListViewItem theItem in LV.CheckedItems) {
				if (theItem.Tag != null) {
					if (theItem.Tag.GetType() == typeof(Paper)) {
						sp = new SynthesisParameter((Paper)theItem.Tag);
						if (sp.image != null) {
							this.mWin.CalcPaperWxWy(sp.paper, sp.image.Width, sp.image.Height);
							sps.Add(sp);
							empty = false;
						}
					} else {
						sps.Add((SynthesisParameter)theItem.Tag);
					}
				}
			}
			if (empty) {
				OnDispError("スキップブロックだけの画像合成は無意味です");
				return false;
			};

			List<int> px = new List<int>();		// 各カラムへのx座標
			List<int> wx = new List<int>();		// 各カラム幅
			// 横幅を分配する
			int p, index, w;
			// Lays out columns from x = 0 until the running x reaches canvasX - 1. With Divide 4
			// on 1920, columns start at 0, 480, 960 and 1440. With Divide 7, 274 each, seven
			// columns reach 1918, so an eighth starts at 1918 and runs past the edge.
			for (p = index = 0; p < Preference.swin_opt_canvasX - 1; ) {
				px.Add(p);
				if (Preference.swin_opt_divide > 0) {
					w = Preference.swin_opt_canvasX / Preference.swin_opt_divide;
				} else {
					// Without Divide, widths come from the items in turn, wrapping around. resize
					// 0 or 999 keeps the image width, a positive resize divides the canvas width,
					// and a negative one derives the width through CalcFraction from canvasY /
					// -resize. A skip block uses its own Width.
					sp = sps[index++ % sps.Count];
					if (sp.isPaper) {
						if (sp.paper.resize == 0) {
							w = sp.image.Width;
						} else if (sp.paper.resize == 999) {
							w = sp.image.Width;
						} else if (sp.paper.resize > 0) {
							w = Preference.swin_opt_canvasX / sp.paper.resize;
						} else {
							w = mWin.CalcFraction(-Preference.swin_opt_canvasY / sp.paper.resize, sp.image.Width, sp.image.Height);
						}
					} else {
						w = sp.Width;
					}
				}
				wx.Add(w);
				p += w;
			}

			int nmax = px.Count;
			// Per-column filled height, used only in bumpy mode.
			int[] wysums = new int[nmax];
			for (int n = 0; n < nmax; n++) wysums[n] = 0;
			Bitmap canvas = new Bitmap(Preference.swin_opt_canvasX, Preference.swin_opt_canvasY);
			Graphics g = Graphics.FromImage(canvas);
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;

			int wymin;
			int wysum;
			Image img;
			// Drawing runs on a worker thread. Each pass fills one row across all columns, taking
			// the next item cyclically. With winding on, even passes go right to left, so the item
			// sequence snakes.
			await Task.Run(() => {
				for (wysum = index = p = 0; ; p++) {
					if (wysum >= Preference.swin_opt_canvasY) break;
					wymin = int.MaxValue;
					for (int n = 0; n < nmax; ++n) {
						sp = sps[index++ % sps.Count];
						int m = (Preference.swin_opt_winding && p % 2 == 0) ? nmax - 1 - n : n;
						// Tile height comes from CalcFraction with the column width and the item's
						// height and width.
						w = mWin.CalcFraction(wx[m], sp.Height, sp.Width);
						if (Preference.swin_opt_bumpy) {
							// In bumpy mode each column stacks on its own until it reaches the
							// canvas height. wymin tracks the shortest column drawn this pass. A
							// pass that draws nothing leaves int.MaxValue, which ends the loop.
							if (wysums[m] < Preference.swin_opt_canvasY) {
								if (sp.isPaper) {
									img = (sp.paper.layout == 2 || (sp.paper.ox == 0 && sp.paper.oy == 0)) ? sp.image :
									mWin.ShiftedImage(sp.image, sp.paper.layout, sp.paper.ox * wx[m] / sp.paper.wx, sp.paper.oy * w / sp.paper.wy, wx[m], w, true);
									g.DrawImage(img, px[m], wysums[m], wx[m], w);
									if (img != sp.image) img.Dispose();
								} else {
									g.FillRectangle(SystemBrushes.Desktop, px[m], wysums[m], wx[m], w);
								}
								wysums[m] += w;
								wymin = Math.Min(wymin, wysums[m]);
							}
						} else {
							if (sp.isPaper) {
								g.DrawImage(sp.image, px[m], wysum, wx[m], w);
							} else {
								g.FillRectangle(SystemBrushes.Desktop, px[m], wysum, wx[m], w);
							}
							// In normal mode every tile in a row starts at the same y, and the
							// next row starts after the shortest one. Heights 270 and 300 advance
							// by 270, so the next row covers the lower 30 of the taller tile.
							wymin = Math.Min(wymin, w);
						}
					}
					wysum = Preference.swin_opt_bumpy ? wymin : wysum + wymin;
				}
			});
			g.Dispose();

			foreach (SynthesisParameter theSp in sps) {
				// Only Paper parameters were created in this method; skip-block parameters still
				// belong to their rows and are kept.
				if (theSp.isPaper) theSp.image.Dispose();
			}
			if (PB1.Image != null) PB1.Image.Dispose();

			// The adjusted copy replaces the canvas, which is then disposed.
			if (Preference.swin_opt_brightness != 0 || Preference.swin_opt_contrast != 0) {
				PB1.Image = this.AdjustBrightness(canvas, Preference.swin_opt_brightness, Preference.swin_opt_contrast);
				canvas.Dispose();
			} else {
				PB1.Image = canvas;
			}

			return true;
		}

		private Bitmap AdjustBrightness(Bitmap img, int brightness, int contrast)
		{
			Bitmap resImg = new Bitmap(img.Width, img.Height);
			Graphics g = Graphics.FromImage(resImg);

			// RGB are scaled by c = ((100 + contrast) / 100)^2 and offset by b + 0.5(1 - c), so
			// contrast pivots on mid grey. Contrast 50 gives c 2.25 and an offset of -0.625,
			// leaving 0.5 at 0.5. Brightness 51 adds 0.2. Contrast -100 turns everything grey.
			// Alpha is unchanged.
			float b = brightness / 255.0f;
			float c = (100.0f + (float)contrast) / 100.0f;
			c *= c;
			float ce = 0.5f * (1.0f - c);
			ColorMatrix matrix = new ColorMatrix(new float[][] {
				new float[] {c, 0, 0, 0, 0},
				new float[] {0, c, 0, 0, 0},
				new float[] {0, 0, c, 0, 0},
				new float[] {0, 0, 0, 1, 0},
				new float[] {b + ce, b + ce, b + ce, 0, 1}
			});
			ImageAttributes ia = new ImageAttributes();
			ia.SetColorMatrix(matrix);
			g.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia);
			g.Dispose();

			return resImg;
		}

		//--------------
		//　ファイル保存する

		private async Task SaveImage(string path)
		{
			await Task.Run(() => {
				// The format follows the extension in any letter case. When no JPEG encoder is
				// found, the JPEG branch writes nothing.
				switch (Path.GetExtension(path).ToLower()) {
					case ".bmp":
						PB1.Image.Save(path, ImageFormat.Bmp);
						return;

					case ".png":
						PB1.Image.Save(path, ImageFormat.Png);
						return;

					default:
						//JPEGの場合
						ImageCodecInfo myImageCodecInfo = null;
						foreach (ImageCodecInfo CodecInfo in ImageCodecInfo.GetImageEncoders()) {
							if (CodecInfo.FormatID == ImageFormat.Jpeg.Guid) {
								myImageCodecInfo = CodecInfo;
								break;
							}
						}

						if (myImageCodecInfo != null) {
							//JPEG変換可能な状態

							EncoderParameters myEncoderParameters = new EncoderParameters(1);
							myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)Preference.swin_opt_quality);
							PB1.Image.Save(path, myImageCodecInfo, myEncoderParameters);
						}
						return;
				}
			});
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out SPX with SPY on the left, the list above the single preview, and the composite
		/// over TS2 on the right. SPX keeps Panel1 fixed, so resizing the window resizes the
		/// composite area. The code also wires LV's drag, key and mouse events and the window's
		/// load, activate and close events.
		/// </summary>
		void InitializeComponent()
		{
			this.LV = new System.Windows.Forms.ListView();
			this.C1 = new System.Windows.Forms.ColumnHeader();
			this.C2 = new System.Windows.Forms.ColumnHeader();
			this.SPX = new System.Windows.Forms.SplitContainer();
			this.SPY = new System.Windows.Forms.SplitContainer();
			this.PB2 = new System.Windows.Forms.PictureBox();
			this.PNL_PB2 = new System.Windows.Forms.Panel();
			this.LBL_PB2 = new System.Windows.Forms.Label();
			this.PB1 = new System.Windows.Forms.PictureBox();
			this.TS2 = new System.Windows.Forms.ToolStrip();
			this.TS1 = new System.Windows.Forms.ToolStrip();
			this.SS = new System.Windows.Forms.StatusStrip();
			this.COUNT = new System.Windows.Forms.ToolStripStatusLabel();
			this.MSG = new System.Windows.Forms.ToolStripStatusLabel();
			((System.ComponentModel.ISupportInitialize)(this.SPX)).BeginInit();
			this.SPX.Panel1.SuspendLayout();
			this.SPX.Panel2.SuspendLayout();
			this.SPX.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.SPY)).BeginInit();
			this.SPY.Panel1.SuspendLayout();
			this.SPY.Panel2.SuspendLayout();
			this.SPY.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.PB2)).BeginInit();
			this.PNL_PB2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.PB1)).BeginInit();
			this.SS.SuspendLayout();
			this.SuspendLayout();
			// 
			// LV
			// 
			this.LV.AllowDrop = true;
			this.LV.AutoArrange = false;
			this.LV.CheckBoxes = true;
			this.LV.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.C1,
            this.C2});
			this.LV.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LV.FullRowSelect = true;
			this.LV.GridLines = true;
			this.LV.HideSelection = false;
			this.LV.Location = new System.Drawing.Point(0, 0);
			this.LV.Name = "LV";
			this.LV.ShowGroups = false;
			this.LV.Size = new System.Drawing.Size(350, 128);
			this.LV.TabIndex = 0;
			this.LV.UseCompatibleStateImageBehavior = false;
			this.LV.View = System.Windows.Forms.View.Details;
			this.LV.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListColumnClick);
			this.LV.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.OnItemChecked);
			this.LV.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnListItemDrag);
			this.LV.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnListDragDrop);
			this.LV.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnListDragEnter);
			this.LV.DragOver += new System.Windows.Forms.DragEventHandler(this.OnListDragOver);
			this.LV.DragLeave += new System.EventHandler(this.OnListDragLeave);
			this.LV.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.OnListGiveFeedback);
			this.LV.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.OnListQueryContinueDrag);
			this.LV.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnListKeyDown);
			this.LV.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnListKeyUp);
			this.LV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnListMouseDown);
			this.LV.MouseEnter += new System.EventHandler(this.OnListMouseEnter);
			this.LV.MouseLeave += new System.EventHandler(this.OnListMouseLeave);
			this.LV.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnListMouseMove);
			this.LV.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnListMouseUp);
			// 
			// C1
			// 
			this.C1.Text = "なまえ";
			this.C1.Width = 200;
			// 
			// C2
			// 
			this.C2.Text = "親フォルダ";
			this.C2.Width = 150;
			// 
			// SPX
			// 
			this.SPX.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SPX.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.SPX.Location = new System.Drawing.Point(0, 25);
			this.SPX.Name = "SPX";
			// 
			// SPX.Panel1
			// 
			this.SPX.Panel1.Controls.Add(this.SPY);
			// 
			// SPX.Panel2
			// 
			this.SPX.Panel2.Controls.Add(this.PB1);
			this.SPX.Panel2.Controls.Add(this.TS2);
			this.SPX.Size = new System.Drawing.Size(884, 364);
			this.SPX.SplitterDistance = 350;
			this.SPX.TabIndex = 0;
			// 
			// SPY
			// 
			this.SPY.Dock = System.Windows.Forms.DockStyle.Fill;
			this.SPY.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.SPY.Location = new System.Drawing.Point(0, 0);
			this.SPY.Name = "SPY";
			this.SPY.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// SPY.Panel1
			// 
			this.SPY.Panel1.Controls.Add(this.LV);
			// 
			// SPY.Panel2
			// 
			this.SPY.Panel2.Controls.Add(this.PB2);
			this.SPY.Panel2.Controls.Add(this.PNL_PB2);
			this.SPY.Size = new System.Drawing.Size(350, 364);
			this.SPY.SplitterDistance = 128;
			this.SPY.TabIndex = 0;
			// 
			// PB2
			// 
			this.PB2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PB2.Location = new System.Drawing.Point(0, 35);
			this.PB2.Name = "PB2";
			this.PB2.Size = new System.Drawing.Size(350, 197);
			this.PB2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.PB2.TabIndex = 0;
			this.PB2.TabStop = false;
			// 
			// PNL_PB2
			// 
			this.PNL_PB2.Controls.Add(this.LBL_PB2);
			this.PNL_PB2.Dock = System.Windows.Forms.DockStyle.Top;
			this.PNL_PB2.Location = new System.Drawing.Point(0, 0);
			this.PNL_PB2.Name = "PNL_PB2";
			this.PNL_PB2.Size = new System.Drawing.Size(350, 35);
			this.PNL_PB2.TabIndex = 1;
			// 
			// LBL_PB2
			// 
			this.LBL_PB2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.LBL_PB2.Font = new System.Drawing.Font("Meiryo UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
        ((byte)(128)));
			this.LBL_PB2.Location = new System.Drawing.Point(5, 1);
			this.LBL_PB2.Name = "LBL_PB2";
			this.LBL_PB2.Size = new System.Drawing.Size(340, 25);
			this.LBL_PB2.TabIndex = 0;
			this.LBL_PB2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// PB1
			// 
			this.PB1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PB1.Location = new System.Drawing.Point(0, 0);
			this.PB1.Name = "PB1";
			this.PB1.Size = new System.Drawing.Size(530, 339);
			this.PB1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.PB1.TabIndex = 0;
			this.PB1.TabStop = false;
			// 
			// TS2
			// 
			this.TS2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.TS2.Font = new System.Drawing.Font("Meiryo UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
        ((byte)(128)));
			this.TS2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.TS2.Location = new System.Drawing.Point(0, 339);
			this.TS2.Name = "TS2";
			this.TS2.Padding = new System.Windows.Forms.Padding(5, 5, 20, 5);
			this.TS2.Size = new System.Drawing.Size(530, 25);
			this.TS2.TabIndex = 1;
			// 
			// TS1
			// 
			this.TS1.Font = new System.Drawing.Font("Meiryo UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
        ((byte)(128)));
			this.TS1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.TS1.Location = new System.Drawing.Point(0, 0);
			this.TS1.Name = "TS1";
			this.TS1.Padding = new System.Windows.Forms.Padding(5, 5, 20, 5);
			this.TS1.Size = new System.Drawing.Size(884, 25);
			this.TS1.Stretch = true;
			this.TS1.TabIndex = 1;
			// 
			// SS
			// 
			this.SS.Font = new System.Drawing.Font("Meiryo UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
        ((byte)(128)));
			this.SS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.COUNT,
            this.MSG});
			this.SS.Location = new System.Drawing.Point(0, 389);
			this.SS.Name = "SS";
			this.SS.ShowItemToolTips = true;
			this.SS.Size = new System.Drawing.Size(884, 22);
			this.SS.TabIndex = 2;
			// 
			// COUNT
			// 
			this.COUNT.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)(System.Windows.Forms.ToolStripStatusLabelBorderSides.Right));
			this.COUNT.Name = "COUNT";
			this.COUNT.Size = new System.Drawing.Size(4, 17);
			this.COUNT.ToolTipText = "選択 / チェック / 総数";
			// 
			// MSG
			// 
			this.MSG.Name = "MSG";
			this.MSG.Size = new System.Drawing.Size(0, 17);
			this.MSG.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// SynthesisWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(884, 411);
			this.Controls.Add(this.SPX);
			this.Controls.Add(this.SS);
			this.Controls.Add(this.TS1);
			this.MinimumSize = new System.Drawing.Size(900, 450);
			this.Name = "SynthesisWindow";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Activated += new System.EventHandler(this.OnWindowActivated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnWindowClosing);
			this.Load += new System.EventHandler(this.OnWindowLoad);
			this.SPX.Panel1.ResumeLayout(false);
			this.SPX.Panel2.ResumeLayout(false);
			this.SPX.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.SPX)).EndInit();
			this.SPX.ResumeLayout(false);
			this.SPY.Panel1.ResumeLayout(false);
			this.SPY.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.SPY)).EndInit();
			this.SPY.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.PB2)).EndInit();
			this.PNL_PB2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.PB1)).EndInit();
			this.SS.ResumeLayout(false);
			this.SS.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
