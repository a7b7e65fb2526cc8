/*
 * Checks file operations against the real file system and the DB. It covers a new folder and
 * renames from the list, the tree and F2, as well as copying a name. Deletion must move items to
 * an XDG trash placed inside the test folder by App. Moves and copies by direct call and by a real
 * drag must carry the records and group paths along. Each choice of the name-conflict dialog is
 * tested. The checks look at files, the records from app.Paper, and the status text.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace WPS.Tests
{
	public class FileTests
	{
		/// <summary>
		/// Example: Dir/share/Trash/files/a.png.
		/// </summary>
		static string Trash(App app, string name) { return Path.Combine(app.Dir, "share", "Trash", "files", name); }

		// 6: 新しいフォルダ，名前の変更（リスト・ツリー），パスのコピー
		[Fact]
		public void NewFolderRenameAndCopy()
		{
			using (var app = new App("a.png")) {
				// NewFolder creates 新しいフォルダ and opens the rename box, taken from the list's rtb
				// field.
				app.Command(CommandType.NewFolder);
				Assert.True(Directory.Exists(Path.Combine(app.Root, "新しいフォルダ")));
				var rtb = app.Get(() => App.Field<RenameTextBox>(app.Win.LV, "rtb"));
				app.Do(() => rtb.Text = "fold");
				app.Raise(rtb, "OnKeyDown", new KeyEventArgs(Keys.Enter));
				Assert.True(Directory.Exists(Path.Combine(app.Root, "fold")));
				// The tree follows the rename.
				Assert.Equal("fold", app.Get(() => app.Win.TV.Nodes[0].Nodes[0].Text));

				app.Select("a.png");
				// The count is set so the test can check that the record follows the rename.
				app.Paper("a.png").count = 3;
				// F2 で名前の上に編集ボックスが見え（黒い文字），名前が選ばれ，入力と Enter で変わる
				app.Do(() => app.Win.LV.Focus());
				// A real click 40 px into the selected row gives the list focus before F2 is sent
				// with xdotool.
				app.ClickAt(app.Win.LV, app.Get(() => app.Win.LV.selectedItem.Bounds.Location + new System.Drawing.Size(40, 5)));
				app.Xdo("key F2");
				var rtb2 = app.Get(() => App.Field<RenameTextBox>(app.Win.LV, "rtb"));
				// Only the base name is preselected, not the extension.
				Assert.Equal("a", app.Get(() => rtb2.SelectedText));
				var r = app.Get(() => rtb2.RectangleToScreen(rtb2.ClientRectangle));
				using (var shot = new System.Drawing.Bitmap(r.Width, r.Height)) {
					using (var g = System.Drawing.Graphics.FromImage(shot)) g.CopyFromScreen(r.Location, System.Drawing.Point.Empty, r.Size);
					int dark = 0;
					// Counts pixels whose channels are all below 60; more than 10 means visible
					// text was drawn in the box.
					for (int x = 0; x < r.Width; x++) for (int y = 0; y < r.Height; y++) { var c = shot.GetPixel(x, y); if (System.Math.Max(c.R, System.Math.Max(c.G, c.B)) < 60) dark++; }
					Assert.True(dark > 10, "編集ボックスが見えない");
				}
				app.Xdo("type b");
				app.Xdo("key Return");
				Assert.True(File.Exists(Path.Combine(app.Root, "b.png")));
				// The renamed file keeps its record, with count 3.
				Assert.Equal(3, app.Paper("b.png").count);
				Assert.Equal(new[] { "fold", "b.png" }, app.Names);

				app.Command(CommandType.CopyTitle);
				// CopyTitle copies the name without its extension.
				Assert.Equal("b", app.Get(() => Clipboard.GetText()));

				// ツリーで F2：ノードの名前の変更
				var node = app.Get(() => app.Win.TV.Nodes[0].Nodes[0]);
				app.Do(() => { app.Win.TV.SelectedNode = node; app.Win.TV.Focus(); });
				app.Settle();
				app.Command(CommandType.Rename);
				// Calls the handler directly with the new label, as if the edit had finished; the
				// node's Tag holds the full path and must follow.
				app.Raise(app.Win.TV, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, "fold2"));
				Assert.True(Directory.Exists(Path.Combine(app.Root, "fold2")));
				Assert.Equal(Path.Combine(app.Root, "fold2"), app.Get(() => (string)node.Tag));

				// 外で消されたフォルダの名前の変更：エラーを表示し，何も書き換えない
				string arg = app.Get(() => Preference.nowBrowseData.arg);
				// With the folder removed outside the app, the next rename must fail and leave
				// both the view and the Tag unchanged.
				Directory.Delete(Path.Combine(app.Root, "fold2"));
				app.Raise(app.Win.TV, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, "fold3"));
				Assert.Contains("リネームできません", app.Status);
				Assert.Equal(arg, app.Get(() => Preference.nowBrowseData.arg));
				Assert.Equal(Path.Combine(app.Root, "fold2"), app.Get(() => (string)node.Tag));
			}
		}

		// 6: 削除はゴミ箱へ（リストの2項目，ツリーのフォルダ，ルートは不可）
		[Fact]
		public void DeleteMovesToTrash()
		{
			using (var app = new App("a.png", "b.png", "c.png", "sub/d.png")) {
				// Index 0 is sub, so indices 1 and 2 are a.png and b.png; SelectListItem applies
				// the selection.
				app.Do(() => { app.Win.LV.Focus(); app.Win.LV.SelectedIndices.Clear(); app.Win.LV.SelectedIndices.Add(1); app.Win.LV.SelectedIndices.Add(2); app.Win.LV.SelectListItem(); });
				app.Command(CommandType.Delete);
				Assert.Equal(new[] { "sub", "c.png" }, app.Names);
				Assert.False(File.Exists(Path.Combine(app.Root, "a.png")));
				Assert.True(File.Exists(Trash(app, "a.png")) && File.Exists(Trash(app, "b.png")));
				// The record of the deleted image is removed.
				Assert.Null(app.Paper("a.png"));

				var sub = app.Get(() => app.Win.TV.Nodes[0].Nodes[0]);
				app.Do(() => { app.Win.TV.SelectedNode = sub; app.Win.TV.Focus(); });
				app.Settle();
				app.Command(CommandType.Delete);
				Assert.False(Directory.Exists(Path.Combine(app.Root, "sub")));
				// The folder goes to the trash with its contents, and the root loses its only
				// child node.
				Assert.True(File.Exists(Path.Combine(Trash(app, "sub"), "d.png")));
				Assert.Equal(0, app.Get(() => app.Win.TV.Nodes[0].Nodes.Count));

				app.Do(() => { app.Win.TV.SelectedNode = app.Win.TV.Nodes[0]; app.Win.TV.Focus(); });
				app.Settle();
				app.Command(CommandType.Delete);
				// The root node refuses deletion.
				Assert.Equal("ルートフォルダは削除できません", app.Status);
				Assert.True(Directory.Exists(app.Root));
			}
		}

		// 6: ドロップでの移動とコピー（DB・グループ・履歴が新しいパスに従う）
		[Fact]
		public void MoveAndCopyFilesAndFolders()
		{
			using (var app = new App("a.png", "b.png", "dst/x.png", "src/y.png")) {
				string a = Path.Combine(app.Root, "a.png"), dst = Path.Combine(app.Root, "dst");
				// The group holds a's path, which the move must rewrite.
				app.Do(() => Preference.pgroups.Add(new PaperGroup("g", "g1") { paths = { a } }));
				app.Paper("a.png").count = 5;
				app.Do(() => app.Win.LV.MoveCopyFiles(dst, new[] { a }, DragDropEffects.Move));
				// The move completes asynchronously: Until waits for the file, then Settle waits
				// for the DB and group updates.
				app.Until(() => File.Exists(Path.Combine(dst, "a.png")));
				app.Settle();
				Assert.False(File.Exists(a));
				Assert.Equal(Path.Combine(dst, "a.png"), app.Paper("a.png").path);
				// The record keeps its count of 5 under the new path.
				Assert.Equal(5, app.Paper("a.png").count);
				Assert.Equal(Path.Combine(dst, "a.png"), app.Get(() => Preference.pgroups[0].paths[0]));
				Assert.Equal("1項目を移動しました", app.Status);

				string b = Path.Combine(app.Root, "b.png");
				app.Do(() => app.Win.LV.MoveCopyFiles(dst, new[] { b }, DragDropEffects.Copy));
				app.Until(() => File.Exists(Path.Combine(dst, "b.png")));
				// A copy leaves the source in place.
				Assert.True(File.Exists(b));

				// ツリーのフォルダのドラッグ：フォルダごと移動
				string src = Path.Combine(app.Root, "src");
				// dst has no src yet, so the folder moves whole.
				app.Do(() => app.Win.LV.MoveCopyFiles(dst, new[] { src }, DragDropEffects.Move));
				app.Until(() => File.Exists(Path.Combine(dst, "src", "y.png")));
				Assert.False(Directory.Exists(src));
			}
		}

		// 6: Ctrl+クリックで選んだ2項目の一方をツリーのフォルダへ実際にドラッグすると，両方が移動する
		[Fact]
		public void DragOfSelectedItemsMovesAll()
		{
			using (var app = new App("a.png", "b.png", "c.png", "dst/x.png")) {
				var lv = app.Win.LV;
				// Row gives a point 20,5 into an item's row in the list's client coordinates;
				// ClickAt converts it to screen coordinates.
				System.Drawing.Point Row(string n) => app.Get(() => lv.GetItemRect(lv.items.FindIndex(i => i.Text == n)).Location + new System.Drawing.Size(20, 5));
				app.ClickAt(lv, Row("a.png"));
				// Holding Ctrl over the second click adds b.png to the selection.
				app.Xdo("keydown ctrl");
				app.ClickAt(lv, Row("b.png"));
				app.Xdo("keyup ctrl");
				var f = app.Get(() => lv.PointToScreen(Row("b.png")));
				var t = app.Get(() => app.Win.TV.PointToScreen(app.Win.TV.Nodes[0].Nodes[0].Bounds.Location + new System.Drawing.Size(5, 5)));
				// Presses on b.png, moves a little to start the drag, crosses to the first child
				// node dst with pauses so the drag events fire, and releases there.
				app.Xdo($"mousemove {f.X} {f.Y} mousedown 1 sleep 0.3 mousemove {f.X - 30} {f.Y} sleep 0.2 mousemove {t.X + 30} {t.Y} sleep 0.2 mousemove {t.X} {t.Y} sleep 0.5 mouseup 1");
				string dst = Path.Combine(app.Root, "dst");
				app.Until(() => File.Exists(Path.Combine(dst, "b.png")));
				app.Settle();
				Assert.True(File.Exists(Path.Combine(dst, "a.png")), "選んだもう一方が移動しない");
				Assert.Equal(Path.Combine(dst, "a.png"), app.Paper("a.png").path);
				// The unselected c.png stays where it is.
				Assert.True(File.Exists(Path.Combine(app.Root, "c.png")));
			}
		}

		// 6: 同じ名前があるときの確認：上書き・名前を変更・スキップ・中止
		[Fact]
		public void ConflictDialogChoices()
		{
			// dst holds a file of each source name, so every transfer opens ConfirmWindow.
			using (var app = new App("a.png", "b.png", "c.png", "dst/a.png", "dst/b.png", "dst/c.png")) {
				string dst = Path.Combine(app.Root, "dst");
				string Src(string n) => Path.Combine(app.Root, n);
				// Later is used because the dialog is modal and would block Invoke; Click waits
				// for the dialog, and B4 aborts without copying.
				app.Later(() => app.Win.LV.MoveCopyFiles(dst, new[] { Src("a.png") }, DragDropEffects.Copy));
				app.Click<ConfirmWindow>("B4");	// 中止
				Assert.True(File.Exists(Src("a.png")));

				// 上書き：上書きされた方の記録は消え，移動した画像は記録を保つ
				App.MakeImage(Src("b.png"), 10, 10);
				string db = Path.Combine(dst, "b.png");
				// Source record count 3; the existing destination record has count 7.
				app.Do(() => { Preference.db_papers.Find(p => p.path == Src("b.png")).count = 3; Preference.db_papers.Add(new Paper(db) { count = 7 }); });
				app.Later(() => app.Win.LV.MoveCopyFiles(dst, new[] { Src("b.png") }, DragDropEffects.Move));
				app.Click<ConfirmWindow>("B1");	// 上書き
				app.Until(() => !File.Exists(Src("b.png")));
				app.Settle();
				// Exactly one record remains for the destination, the moved one with count 3; the
				// overwritten file went to the trash.
				Assert.Equal(new[] { 3 }, app.Get(() => Preference.db_papers.FindAll(p => p.path == db).ConvertAll(p => p.count).ToArray()));
				using (var img = System.Drawing.Image.FromFile(Path.Combine(dst, "b.png"))) Assert.Equal(10, img.Width);
				Assert.True(File.Exists(Path.Combine(app.Dir, "share", "Trash", "files", "b.png")));

				app.Later(() => app.Win.LV.MoveCopyFiles(dst, new[] { Src("c.png") }, DragDropEffects.Move));
				app.Click<ConfirmWindow>("B3");	// スキップ
				// Skip leaves c.png in place.
				Assert.True(File.Exists(Src("c.png")));

				app.Later(() => app.Win.LV.MoveCopyFiles(dst, new[] { Src("a.png") }, DragDropEffects.Move));
				var win = app.Dialog<ConfirmWindow>();
				// The proposed name is a2.png; typing the still-taken a.png makes the dialog ask
				// again.
				Assert.Equal("a2.png", app.Get(() => App.Field<TextBox>(win, "T1").Text));
				app.Do(() => App.Field<TextBox>(win, "T1").Text = "a.png");	// まだ同じ名前：もう一度尋ねる
				app.Click<ConfirmWindow>("B2");
				var again = app.Dialog<ConfirmWindow>();
				app.Do(() => App.Field<TextBox>(again, "T1").Text = "renamed.png");
				app.Click<ConfirmWindow>("B2");
				app.Until(() => File.Exists(Path.Combine(dst, "renamed.png")));
				// Because this is a move, the source is gone once it lands as renamed.png.
				Assert.False(File.Exists(Src("a.png")));
			}
		}
	}
}
