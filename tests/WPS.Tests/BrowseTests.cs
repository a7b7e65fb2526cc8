/*
 * Drives the real window to check folder browsing through the tree, through Enter on a list folder
 * and through the parent command. It also checks refresh and DB cleanup, the preview of a newly
 * selected image, and wallpaper display, along with its count, time stamp and registry layout.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace WPS.Tests
{
	public class BrowseTests
	{
		// 2: ツリーのノード，リストのフォルダ（Enter），親フォルダへ，再表示
		[Fact]
		public void BrowseFoldersByTreeListAndParent()
		{
			using (var app = new App("y.png", "sub/x.png", "sub/deep/z.png")) {
				// Folders are listed before files; deep and x.png appear only inside sub.
				Assert.Equal(new[] { "sub", "y.png" }, app.Names);
				string sub = Path.Combine(app.Root, "sub");
				// Nodes[0] is the root and its first child is sub; the click lands 5 px inside the
				// label.
				app.ClickAt(app.Win.TV, app.Get(() => app.Win.TV.Nodes[0].Nodes[0].Bounds.Location + new System.Drawing.Size(5, 5)));
				app.Until(() => app.Win.LV.items.Count == 2 && Preference.nowBrowseData.arg == sub);
				Assert.Equal(new[] { "deep", "x.png" }, app.Names);

				app.Select("deep");
				app.Raise(app.Win.LV, "OnKeyDown", new KeyEventArgs(Keys.Return));
				app.Until(() => Preference.nowBrowseData.arg == Path.Combine(sub, "deep"));
				Assert.Equal(new[] { "z.png" }, app.Names);

				app.Do(() => app.Win.TV.Focus());
				app.Command(CommandType.MoveToParent);
				app.Until(() => Preference.nowBrowseData.arg == sub);
				// After moving to the parent, the folder just left stays selected.
				Assert.Equal(new[] { Path.Combine(sub, "deep") }, app.Get(() => app.Win.LV.SelectedPaths));

				// 外で増えた画像は再表示で現れ，消えた画像は DB の整理で消える
				App.MakeImage(Path.Combine(sub, "w.png"), 8, 8);
				app.Command(CommandType.RefreshOnly);
				// w.png, made outside the app, appears after RefreshOnly; once its file is
				// deleted, CleanUpDB drops its one record and RefreshAll shows two items again.
				Assert.Equal(new[] { "deep", "w.png", "x.png" }, app.Names);
				File.Delete(Path.Combine(sub, "w.png"));
				app.Command(CommandType.CleanUpDB);
				Assert.Equal("データベースから1項目を削除しました", app.Status);
				app.Command(CommandType.RefreshAll);
				app.Until(() => app.Win.LV.items.Count == 2);

				app.Command(CommandType.CollapseOtherTree);
				// Collapsing the other branches keeps the current folder.
				Assert.Equal(sub, Preference.nowBrowseData.arg);
				app.Command(CommandType.ExpandAllTree);
				Assert.True(app.Get(() => app.Win.TV.Nodes[0].Nodes[0].IsExpanded));
			}
		}

		// 3: 選択した新しい画像はプレビューされ，自動サイズが決まる
		[Fact]
		public void PreviewChoosesLayoutForNewPaper()
		{
			using (var app = new App("a.png")) {
				// A new Paper starts with resize 999, the value that the Pending list treats as
				// undecided; selecting the image must replace it.
				Assert.Equal(999, new Paper("x").resize);
				app.Select("a.png");
				// 64 x 48 is the size given to MakeImage.
				Assert.StartsWith("[元画像] 64 x 48", app.Get(() => App.Field<Label>(app.Win, "LBL_ORIGINAL").Text));
				Assert.StartsWith("[ディスプレイ] ", app.Get(() => App.Field<Label>(app.Win, "LBL_DISPLAY").Text));
				Assert.NotEqual(999, app.Paper("a.png").resize);
				Assert.NotNull(app.Get(() => App.Field<PictureBox>(app.Win, "PB_DISPLAY").Image));
			}
		}

		// 4: 壁紙表示で BMP を書き，レジストリにレイアウト，回数+1，表示日時
		[Fact]
		public void ShowPaperWritesWallpaperAndStamps()
		{
			using (var app = new App("a.png")) {
				app.Select("a.png");
				app.Raise(app.Win.LV, "OnKeyDown", new KeyEventArgs(Keys.Return));
				// The expected message is built with the platform's separator.
				Assert.Equal("「Papers/a.png」を壁紙表示しました".Replace('/', Path.DirectorySeparatorChar), app.Status);
				Assert.True(File.Exists(Preference.imgPath));
				Paper p = app.Paper("a.png");
				Assert.Equal(1, p.count);
				Assert.NotEqual("", p.display);
				using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop"))
					Assert.Equal(p.layout == 1 ? "1" : "0", key.GetValue("TileWallpaper"));
				using (var img = System.Drawing.Image.FromFile(Preference.imgPath)) Assert.Equal(p.wx, img.Width);
			}
		}
	}
}
