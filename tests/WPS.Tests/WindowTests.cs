/*
 * Drives the secondary windows reached from the main window: the group editor, the synthesis
 * window, the option dialog and the control window that appears on minimizing. Event handlers are
 * called directly through app.Handle with made-up senders and event args. Actions that open a
 * modal dialog are queued with app.Later, so the test can answer the dialog through app.Dialog and
 * app.Click. Some steps send real keys with xdotool or start a window manager. OpenGroupWindow is
 * shared by three tests and leaves an unsaved group holding b.png and then a.png.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WPS.Tests
{
	public class WindowTests
	{
		static GroupWindow OpenGroupWindow(App app, string title)
		{
			app.Command(CommandType.GroupWindow);
			var win = app.Get(() => Application.OpenForms.OfType<GroupWindow>().First());
			var lv1 = app.Get(() => App.Field<ListView>(win, "listview1"));
			// NewGroup is raised through OnCommandClick with a menu item whose Tag carries the
			// command. The label edit on listview1's first selected index then gives the new group
			// its title.
			app.Handle(win, "OnCommandClick", new ToolStripMenuItem { Tag = CommandType.NewGroup }, System.EventArgs.Empty);
			app.Handle(win, "OnAfterLabelEdit", lv1, new LabelEditEventArgs(lv1.SelectedIndices[0], title));
			var lv2 = app.Get(() => App.Field<ListView>(win, "listview2"));
			// The drop order, b.png then a.png, is kept by the group, and the tests below check
			// for that order.
			app.Handle(win, "OnListDragDrop", lv2, App.Drop(Path.Combine(app.Root, "b.png"), Path.Combine(app.Root, "a.png")));
			return win;
		}

		// 13: グループを作って壁紙をドロップし，閉じるときの確認で保存，ツールバーのメニューから表示
		[Fact]
		public void GroupWindowCreatesGroupAndSavesOnYes()
		{
			using (var app = new App("a.png", "b.png", "c.png")) {
				var win = OpenGroupWindow(app, "お気に入り");
				Assert.Equal(new[] { "b.png", "a.png" }, app.Get(() => App.Field<ListView>(win, "listview2").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
				// Close is queued with Later so that the test can meanwhile wait for the
				// confirmation box and answer it.
				app.Later(() => win.Close());
				Assert.Equal("確認", app.Dialog<MyMessageBox>().Text);
				app.Click<MyMessageBox>("B1");	// はい
				app.Until(() => win.IsDisposed);
				PaperGroup g = app.Get(() => Preference.pgroups.Single());
				Assert.Equal("お気に入り", g.title);
				Assert.Equal(new[] { "b.png", "a.png" }, g.paths.Select(Path.GetFileName));

				// ツールバーのグループメニュー
				app.Do(() => app.Win.GroupButton.ShowDropDown());
				app.Settle();
				// The new group is expected at index 2 of the toolbar drop-down.
				var item = app.Get(() => app.Win.GroupButton.DropDownItems[2]);
				Assert.Equal("お気に入り", item.Text);
				app.Do(() => { item.PerformClick(); app.Win.GroupButton.HideDropDown(); });
				// Clicking the group switches the browse mode to グループ and lists its papers in
				// their stored order.
				app.Until(() => Preference.nowBrowseData.mode == DispMode.グループ);
				Assert.Equal(new[] { "b.png", "a.png" }, app.Names);
				Assert.Contains("グループ|お気に入り", app.Get(() => app.Win.Text));
			}
		}

		// 13: いいえは編集を捨て，キャンセルはウィンドウを開いたまま
		[Fact]
		public void GroupWindowNoDropsAndCancelKeepsOpen()
		{
			using (var app = new App("a.png", "b.png")) {
				var win = OpenGroupWindow(app, "x");
				app.Later(() => win.Close());
				app.Click<MyMessageBox>("B3");	// キャンセル
				// Cancel leaves both the window and the unsaved group as they were, so a second
				// Close asks the same question again.
				Assert.False(app.Get(() => win.IsDisposed));
				Assert.Empty(app.Get(() => Preference.pgroups));
				app.Later(() => win.Close());
				app.Click<MyMessageBox>("B2");	// いいえ
				app.Until(() => win.IsDisposed);
				Assert.Empty(app.Get(() => Preference.pgroups));
			}
		}

		// 13: 編集直後の複製は編集を含む．壁紙リストの Delete・Ctrl+Z はグループでなく壁紙に働く（xdotool でキー入力）
		[Fact]
		public void GroupWindowDuplicateAndPaperListKeys()
		{
			using (var app = new App("a.png", "b.png")) {
				var win = OpenGroupWindow(app, "x");
				var lv1 = app.Get(() => App.Field<ListView>(win, "listview1"));
				var lv2 = app.Get(() => App.Field<ListView>(win, "listview2"));
				app.Do(() => { win.Activate(); lv1.Focus(); });
				// ctrl+d in the focused listview1 duplicates the selected group, and the copy must
				// already contain the papers dropped just before.
				app.Xdo("key ctrl+d");
				Assert.Equal(2, app.Get(() => lv1.Items.Count));
				Assert.Equal(new[] { "b.png", "a.png" }, app.Get(() => ((PaperGroup)lv1.SelectedItems[0].Tag).paths.Select(Path.GetFileName).ToArray()));
				app.Do(() => { lv2.Focus(); foreach (ListViewItem i in lv2.Items) i.Selected = true; });
				// Delete in listview2 removes the selected papers from the group only, so
				// listview1 still holds two groups.
				app.Xdo("key Delete");
				Assert.Equal(0, app.Get(() => lv2.Items.Count));
				Assert.Equal(2, app.Get(() => lv1.Items.Count));
				// ctrl+z, with focus still on listview2, brings the two removed papers back.
				app.Xdo("key ctrl+z");
				Assert.Equal(2, app.Get(() => lv2.Items.Count));
				app.Do(() => lv1.Focus());
				// With listview1 focused, the same key deletes a group instead.
				app.Xdo("key Delete");
				Assert.Equal(1, app.Get(() => lv1.Items.Count));
			}
		}

		// 14: チェックした壁紙を合成して壁紙表示，フォルダに保存して表示
		[Fact]
		public void SynthesisComposesShowsAndSaves()
		{
			using (var app = new App("a.png", "b.png")) {
				app.Command(CommandType.Synthesis);
				var win = app.Get(() => Application.OpenForms.OfType<SynthesisWindow>().First());
				var lv = app.Get(() => App.Field<ListView>(win, "LV"));
				app.Handle(win, "OnListDragDrop", lv, App.Drop(Path.Combine(app.Root, "a.png"), Path.Combine(app.Root, "b.png")));
				Assert.Equal(3, app.Get(() => lv.CheckedItems.Count));	// 開いたときの選択項目＋ドロップした2枚
				// Do calls the private DoCommand(type, null) synchronously. InsertSkipBlock is
				// queued with Later instead, because it opens the modal EditSkipBlockWindow.
				void Do(CommandType t) => app.Do(() => win.GetType().GetMethod("DoCommand", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(win, new object[] { t, null }));
				// スキップブロックを挿入（EditSkipBlockWindow で幅を指定）
				app.Later(() => win.GetType().GetMethod("DoCommand", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(win, new object[] { CommandType.InsertSkipBlock, null }));
				var sb = app.Dialog<EditSkipBlockWindow>();
				// The width set in N1 is checked through the SynthesisParameter that is then added
				// to the list.
				app.Do(() => App.Field<NumericUpDown>(sb, "N1").Value = 300);
				app.Click<EditSkipBlockWindow>("B1");
				Assert.Contains(app.Get(() => lv.Items.Cast<ListViewItem>().Select(i => i.Tag).ToArray()), t => t is SynthesisParameter p && p.width == 300);
				Do(CommandType.Synthesis2);
				var pb1 = app.Get(() => App.Field<PictureBox>(win, "PB1"));
				app.Until(() => pb1.Image != null);
				// Synthesis2 renders into PB1, whose width must equal the canvas width option.
				Assert.Equal(Preference.swin_opt_canvasX, app.Get(() => pb1.Image.Width));
				Do(CommandType.ShowPaper2);
				app.Settle();
				// ShowPaper2 writes the composed image to Preference.imgPath. The file is opened
				// in a using block so it is released after the width check.
				using (var img = System.Drawing.Image.FromFile(Preference.imgPath)) Assert.Equal(Preference.swin_opt_canvasX, img.Width);
				Do(CommandType.SaveAndShow);
				// SaveAndShow is expected to save the result as _a+b.JPG in the root folder and
				// then show it, so its count becomes 1.
				string saved = Path.Combine(app.Root, "_a+b.JPG");
				app.Until(() => File.Exists(saved) && app.Win.LV.selectedItem.Text == "_a+b.JPG");
				Assert.Equal(1, app.Paper("_a+b.JPG").count);

				// 分割が 0 で，ファイルのない壁紙を選んでいるときのスキップブロックは，キャンバスの 1/4 の幅
				app.Do(() => Preference.swin_opt_divide = 0);
				File.Delete(Path.Combine(app.Root, "b.png"));
				// b.png is deleted first so the clicked item has no file. The click lands 30 by 5
				// pixels inside the item's bounds to select it.
				app.ClickAt(lv, app.Get(() => lv.Items.Cast<ListViewItem>().First(i => i.Tag is Paper p && p.path.EndsWith("b.png")).Bounds.Location + new System.Drawing.Size(30, 5)));
				app.Later(() => win.GetType().GetMethod("DoCommand", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(win, new object[] { CommandType.InsertSkipBlock, null }));
				app.Click<EditSkipBlockWindow>("B1");
				// The dialog is accepted without changes, so the width comes from the default:
				// canvasX / 4.
				Assert.Contains(app.Get(() => lv.Items.Cast<ListViewItem>().Select(i => i.Tag).ToArray()), t => t is SynthesisParameter p && p.width == Preference.swin_opt_canvasX / 4);
			}
		}

		// 15: オプションの設定をメインウィンドウが反映する（拡張子・リサイズの最大・フォント）
		[Fact]
		public void OptionWindowSettingsApply()
		{
			using (var app = new App("a.png", "b.jpg")) {
				int resizes = app.Get(() => app.Win.ResizeCombo.Items.Count);
				// Option opens a modal dialog, so it is queued with Later; after clicking GB1 the
				// main window must show the changes.
				app.Later(() => app.Win.DoCommand(CommandType.Option));
				var win = app.Dialog<OptionWindow>();
				app.Do(() => {
					App.Field<TextBox>(win, "E21").Text = "jpg";
					var n24 = App.Field<NumericUpDown>(win, "N24");
					n24.Value = n24.Value + 1;
					App.Field<NumericUpDown>(win, "N28").Value = 12;
				});
				app.Click<OptionWindow>("GB1");
				// Once only jpg is accepted, the list reloads to b.jpg alone and a.png has no
				// paper info left.
				app.Until(() => app.Win.LV.items.Count == 1);
				Assert.Equal(new[] { "b.jpg" }, app.Names);
				Assert.Null(app.Paper("a.png"));
				Assert.Equal(resizes + 1, app.Get(() => app.Win.ResizeCombo.Items.Count));
				Assert.Equal(12f, app.Get(() => app.Win.LV.Font.Size));
				Assert.Equal("jpg", Preference.consts_exts1);
			}
		}

		// 16: 最小化でコントロールウィンドウ：一覧の同期，次の壁紙，メインに戻る（ウィンドウマネージャが要る）
		[Fact]
		public void ControlWindowFollowsMainList()
		{
			// openbox is started so that minimizing works. The one second sleep gives it time to
			// start, and it is killed in finally.
			using (var wm = System.Diagnostics.Process.Start("openbox"))
			using (var app = new App("a.png", "b.png", "c.png", "sub/d.png", "subway/e.png")) {
				try {
					System.Threading.Thread.Sleep(1000);
					app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0].Nodes[0]);
					app.Until(() => app.Win.LV.items.Count == 1);
					// Browsing sub and then going back leaves sub as the forward entry that
					// GoForward uses below.
					app.Command(CommandType.GoBack);
					app.Select("a.png");
					app.Do(() => app.Win.WindowState = FormWindowState.Minimized);
					var cw = app.Get(() => Application.OpenForms.OfType<ControlWindow>().FirstOrDefault());
					// The control window may only be created after minimizing, so it is looked up
					// again until it exists and is visible.
					app.Until(() => (cw = Application.OpenForms.OfType<ControlWindow>().FirstOrDefault()) != null && cw.Visible);
					var lv = app.Get(() => App.Field<ListViewEx2>(cw, "LV"));
					// Folders come first, sub before subway, then the papers; a.png, at index 2,
					// stays selected.
					Assert.Equal(new[] { "sub", "subway", "a.png", "b.png", "c.png" }, app.Get(() => lv.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
					Assert.Equal(2, app.Get(() => lv.SelectedIndices[0]));

					// Down shows the next paper, b.png, which raises its count and puts its name
					// into the MSG status label.
					app.Handle(cw, "OnCommandClick", new ToolStripButton { Tag = CommandType.Down }, System.EventArgs.Empty);
					Assert.Equal("b.png", app.Get(() => app.Win.LV.selectedItem.Text));
					Assert.Equal(1, app.Paper("b.png").count);
					Assert.Contains("b.png", app.Get(() => App.Field<ToolStripStatusLabel>(cw, "MSG").Text));

					app.Handle(cw, "OnCommandClick", new ToolStripButton { Tag = CommandType.ReturnToOrigin }, System.EventArgs.Empty);
					// ReturnToOrigin goes back to a.png, the paper selected before Down.
					Assert.Equal("a.png", app.Get(() => app.Win.LV.selectedItem.Text));

					// 進む：コントロールウィンドウの一覧も従う
					app.Handle(cw, "OnCommandClick", new ToolStripButton { Tag = CommandType.GoForward }, System.EventArgs.Empty);
					app.Until(() => lv.Items.Count == 1 && lv.Items[0].Text == "d.png");

					// 隣のフォルダへの移動：フォルダ sub から上へは sub の壁紙（名前の先頭が同じ subway でなく）
					app.Handle(cw, "OnCommandClick", new ToolStripButton { Tag = CommandType.GoBack }, System.EventArgs.Empty);
					app.Until(() => lv.Items.Count == 5);
					// Item 0 is the folder sub. With cwin_move_neighbor set, Up from it is
					// expected to browse into sub.
					app.Do(() => { Preference.cwin_move_neighbor = true; cw.SelectListItem(0); });
					app.Handle(cw, "OnCommandClick", new ToolStripButton { Tag = CommandType.Up }, System.EventArgs.Empty);
					app.Until(() => Preference.nowBrowseData.arg != app.Root);
					Assert.Equal(Path.Combine(app.Root, "sub"), app.Get(() => Preference.nowBrowseData.arg));

					// ステータスバーのクリックでリストを隠し，もう一度で元の高さに戻る
					var ss = app.Get(() => App.Field<StatusStrip>(cw, "SS"));
					// The height is saved so the second click can be checked to restore it after
					// the first one shrinks the window to cwin_h2.
					int h = app.Get(() => cw.Height);
					app.ClickAt(ss, new System.Drawing.Point(20, 10));
					app.Until(() => cw.Height == Preference.cwin_h2);
					app.ClickAt(ss, new System.Drawing.Point(20, 10));
					app.Until(() => cw.Height == h);

					app.Handle(cw, "OnCommandClick", new ToolStripButton { Tag = CommandType.WakeupWindow }, System.EventArgs.Empty);
					app.Until(() => app.Win.WindowState == FormWindowState.Normal && app.Win.Visible);
					Assert.False(app.Get(() => cw.Visible));
					System.Threading.Thread.Sleep(Preference.timer_delay + 200);	// 前面に出す遅延タイマーを待つ
					app.Do(() => app.Win.WindowState = FormWindowState.Minimized);
					app.Until(() => cw.Visible);
					// This last wait lets the delay timer from the second minimize finish before
					// the window manager is killed and the App is disposed.
					System.Threading.Thread.Sleep(Preference.timer_delay + 200);
				} finally {
					wm.Kill();
				}
			}
		}
	}
}
