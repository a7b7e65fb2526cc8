/*
 * Checks the non-folder views. Home stores a view with its selection, and showing it later returns
 * there and displays the image. The history, never-shown and undecided-size lists are covered, as
 * is search from the box and through DisplaySearch, with its syntax, error messages and stored
 * keywords. The rest covers sorting by a column and reversing it, shuffling, the thumbnail style
 * with its item bounds and the cancelling of thumbnail work, and select-all. Search results come
 * in no fixed order, so they are sorted before comparison.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WPS.Tests
{
	public class ListTests
	{
		// 7: ホームに登録した表示状態へ戻る
		[Fact]
		public void HomePaperReturnsToTheStoredView()
		{
			using (var app = new App("a.png", "sub/x.png")) {
				app.Command(CommandType.ShowHomePaper);
				// Before SetHomePaper there is no home, only a message.
				Assert.Equal("まだ，ホーム情報が登録されていません", app.Status);
				app.Select("a.png");
				app.Command(CommandType.SetHomePaper);
				app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0].Nodes[0]);
				// Opening the subfolder leaves the home view; Until waits for its one item.
				app.Until(() => app.Win.LV.items.Count == 1);
				app.Command(CommandType.ShowHomePaper);
				Assert.Equal(app.Root, app.Get(() => Preference.nowBrowseData.arg));
				Assert.Equal("a.png", app.Get(() => app.Win.LV.selectedItem.Text));
				// Showing home displays the image again, so its count rises to 1.
				Assert.Equal(1, app.Paper("a.png").count);
				app.Command(CommandType.ResetHomePaper);
				Assert.Null(app.Get(() => Preference.homeBrowseData));
			}
		}

		// 10: 表示履歴・未表示・未確定の一覧
		[Fact]
		public void SpecialListsOfPapers()
		{
			using (var app = new App("a.png", "b.png", "c.png")) {
				app.Select("a.png");
				app.Command(CommandType.ShowPaper);
				// Only a.png was shown; b.png has resize 0 and c.png has 999, so NotDisp gives b
				// and c, and Pending gives c only.
				app.Paper("b.png").resize = 0;
				app.Paper("c.png").resize = 999;
				app.Command(CommandType.History);
				Assert.Equal(new[] { "a.png" }, app.Names);
				Assert.Equal(DispMode.履歴, app.Get(() => Preference.nowBrowseData.mode));
				// 履歴のファイルが消えていても，サムネイル表示で描ける
				File.Delete(Path.Combine(app.Root, "a.png"));
				app.Command(CommandType.ChangeListStyle);
				app.Do(() => app.Win.LV.Refresh());
				app.Command(CommandType.ChangeListStyle);
				app.Command(CommandType.NotDisp);
				Assert.Equal(new[] { "b.png", "c.png" }, app.Names);
				app.Command(CommandType.Pending);
				Assert.Equal(new[] { "c.png" }, app.Names);
			}
		}

		// 11: 検索ボックスで Enter（キーワードは WPS.XML に残る），検索の構文と誤り
		[Fact]
		public void SearchWithSyntaxAndKeywords()
		{
			using (var app = new App("apple.png", "banana.png", "sub/cherry.png")) {
				var box = app.Get(() => App.Field<ToolStripComboBoxEx>(app.Win, "SearchBox"));
				app.Do(() => box.Text = "an or pp");
				// KeyPress Return followed by KeyUp Return submits the box; the keyword is stored
				// first in search_keywords.
				app.Raise(box, "OnKeyPress", new KeyPressEventArgs('\r'));
				app.Raise(box, "OnKeyUp", new KeyEventArgs(Keys.Return));
				Assert.Equal(new[] { "apple.png", "banana.png" }, app.Names.OrderBy(s => s));
				Assert.Equal(DispMode.検索, app.Get(() => Preference.nowBrowseData.mode));
				Assert.Equal("an or pp", app.Get(() => Preference.search_keywords[0]));

				// Calls DisplaySearch directly and returns the sorted names.
				string[] Search(string text)
				{
					app.Do(() => app.Win.LV.DisplaySearch(text));
					app.Settle();
					return app.Names.OrderBy(s => s).ToArray();
				}
				// Example: banana has a and no pp, apple has pp, and cherry has no a.
				Assert.Equal(new[] { "banana.png" }, Search("名前 // a and not 名前 // pp"));
				Assert.Equal(new[] { "cherry.png" }, Search("親フォルダ // sub"));
				Assert.Equal(new[] { "apple.png", "banana.png", "cherry.png" }, Search("回数 = 0"));
				// @r is matched against a path written with '/', and @w is a wildcard pattern.
				Assert.Equal(new[] { "apple.png" }, Search("@r ^.*/a[p]+le"));
				Assert.Equal(new[] { "banana.png" }, Search("@w b*na.png"));

				// 誤り：一覧は変わらず，メッセージ
				Search("回数 = x");
				Assert.Equal("比較式の数値表現に誤りがあります", app.Status);
				Search("回数 // 1");
				Assert.Equal("回数/表示日時に対して文字列検索はできません", app.Status);
				Search("名前 = a");
				Assert.Equal("フルパス/なまえ/親フォルダに対して比較式は使えません", app.Status);
				Search("@r (");
				Assert.Equal("正規表現に誤りがあります", app.Status);
				Assert.Equal(new[] { "banana.png" }, Search("zzz"));
				Assert.Equal("検索一致する壁紙データが見つかりません", app.Status);

				// 右クリックメニュー：オプションの挿入，キーワードの削除
				app.Do(() => { box.Text = "abc"; box.ComboBox.SelectionStart = 0; });
				app.Command(CommandType.InsertOption_i);
				Assert.Equal("@i abc", app.Get(() => box.Text));
				app.Do(() => box.SelectedIndex = 0);
				app.Settle();
				app.Command(CommandType.RemoveKeyword);
				// The one stored keyword is removed, leaving the list empty.
				Assert.Empty(app.Get(() => Preference.search_keywords));
			}
		}

		// 12: 列での並べ替え（もう一度で逆順），シャッフル，表示スタイル，全選択
		[Fact]
		public void SortShuffleStyleAndSelectAll()
		{
			// The 30 images under sub/big are used later for the cancel check.
			using (var app = new App(new[] { "a10.png", "a9.png", "b.png", "sub/x.png" }.Concat(Enumerable.Range(0, 30).Select(i => $"sub/big/{i}.png")).ToArray())) {
				// a9 comes before a10 in name order, with the folder first.
				Assert.Equal(new[] { "sub", "a9.png", "a10.png", "b.png" }, app.Names);
				app.Paper("b.png").count = 5;
				app.Paper("a9.png").count = 2;
				app.Command(CommandType.SortByCount);
				// The first sort goes by count 0, 2, 5; the second reverses it; the folder stays
				// first.
				Assert.Equal(new[] { "sub", "a10.png", "a9.png", "b.png" }, app.Names);
				app.Command(CommandType.SortByCount);
				Assert.Equal(new[] { "sub", "b.png", "a9.png", "a10.png" }, app.Names);
				app.Raise(app.Win.LV, "OnColumnClick", new ColumnClickEventArgs((int)ColumnType.Name));
				Assert.Equal(new[] { "sub", "a9.png", "a10.png", "b.png" }, app.Names);

				app.Select("b.png");
				bool shuffled = false;
				// Up to 10 tries, because a shuffle may repeat the order; each try must keep the
				// folder first and keep b.png selected.
				for (int i = 0; i < 10 && !shuffled; i++) {
					app.Command(CommandType.Shuffle);
					shuffled = !app.Names.SequenceEqual(new[] { "sub", "a9.png", "a10.png", "b.png" });
					Assert.Equal("sub", app.Names[0]);
					Assert.Equal(new[] { Path.Combine(app.Root, "b.png") }, app.Get(() => app.Win.LV.SelectedPaths));
				}
				Assert.True(shuffled);

				app.Command(CommandType.ChangeListStyle);
				Assert.Equal(View.LargeIcon, app.Get(() => app.Win.LV.View));
				// 隣り合うサムネイルの枠は重ならず，描く画像と見出しが収まる
				var r0 = app.Get(() => app.Win.LV.Items[0].Bounds);
				var r1 = app.Get(() => app.Win.LV.Items[1].Bounds);
				Assert.False(r0.IntersectsWith(r1));
				Assert.True(r0.Width >= ListViewEx.OFFX + Preference.list_tb_image);
				Assert.True(r0.Height >= Preference.list_tb_image + 10 + ListViewEx.OFFC + Preference.list_tb_caption);
				// サムネイルを作る間に別のフォルダを開くと，作りかけは取りやめる
				for (int i = 0; i < 30; i++) App.MakeImage(Path.Combine(app.Root, "sub", "big", i + ".png"), 1600, 1200);
				app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0].Nodes[0].Nodes[0]);
				app.Settle();
				app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0]);
				app.Until(() => app.Win.LV.items.Count == 4);
				app.Command(CommandType.ChangeListStyle);
				Assert.Equal(View.Details, app.Get(() => app.Win.LV.View));
				app.Command(CommandType.SelectAll);
				// SelectAll includes the folder item, giving 4.
				Assert.Equal(4, app.Get(() => app.Win.LV.SelectedIndices.Count));
			}
		}
	}
}
