/*
 * Checks rules in the main program that do not depend on timing: how resize combo indices map to
 * resize values, which layout and resize automatic sizing picks against the primary screen, how
 * the list comparer orders items, and how history and stored paper info follow a folder rename or
 * delete. Tests that need the window build an App over the listed image paths inside a using
 * block, so it is disposed after the assertions.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WPS.Tests
{
	public class RuleTests
	{
		// リサイズの番号と値（横 1..X，縦 -1..-Y，最後は自動サイズ 999）
		[Fact]
		public void ResizeIndexMapping()
		{
			using (var app = new App("a.png")) {
				// Index 0 maps to 0, indices 1..4 map to 1..4, indices 5..8 map to -1..-4, and
				// index 9 maps to 999; for example, index 8 gives -4.
				Assert.Equal(new[] { 0, 1, 4, -1, -4, 999 }, new[] { 0, 1, 4, 5, 8, 9 }.Select(Utility.Index2Resize));
				// Resize2Index is the inverse for these values, so -1 goes back to index 5 and -4
				// to index 8.
				Assert.Equal(new[] { 0, 4, 5, 8 }, new[] { 0, 4, -1, -4 }.Select(Utility.Resize2Index));
				Assert.Equal(new[] { "原寸", "横全長", "横1/4長", "縦全長", "自動サイズ" },
					new[] { 0, 1, 4, 5, 9 }.Select(i => app.Get(() => (string)app.Win.ResizeCombo.Items[i])));
			}
		}

		// 自動サイズ：画面と同じ大きさなら中央・原寸，そうでなければ並べて表示
		[Fact]
		public void AutoResizeChoosesByScreen()
		{
			var screen = Screen.PrimaryScreen.Bounds;
			using (var app = new App("small.png")) {
				// full.png is created after the App has started, so a RefreshOnly command is
				// needed before the list can show it.
				App.MakeImage(Path.Combine(app.Root, "full.png"), screen.Width, screen.Height);
				app.Command(CommandType.RefreshOnly);
				app.Select("full.png");
				Assert.Equal(new[] { 0, 0 }, new[] { app.Paper("full.png").layout, app.Paper("full.png").resize });
				app.Select("small.png");
				// 64x48 を 1280x800 に：どの分割も誤差が縮まらないので原寸のまま並べる
				Assert.Equal(new[] { 1, 0 }, new[] { app.Paper("small.png").layout, app.Paper("small.png").resize });
			}
		}

		// 並べ替えの規則：フォルダは逆順でも先頭，同じ列の2度目で逆順，None はそのまま
		[Fact]
		public void ComparerKeepsFoldersFirst()
		{
			ListViewItem Item(string name, bool paper, int count) => new ListViewItem(name) { Tag = new Paper("/r/" + name, paper) { count = count } };
			var folder = Item("z", false, 0);
			var p1 = Item("a", true, 1);
			var p2 = Item("b", true, 2);
			var c = new ListViewItemComparer();
			Assert.Equal(0, c.Compare(p1, p2));
			c.Column = (int)ColumnType.Count;
			Assert.True(c.Compare(p1, p2) < 0);
			Assert.True(c.Compare(folder, p1) < 0);
			c.Column = (int)ColumnType.Count;
			Assert.Equal(SortOrder.Descending, c.Order);
			Assert.True(c.Compare(p1, p2) > 0);
			Assert.True(c.Compare(folder, p1) < 0 && c.Compare(p2, folder) > 0);
			c.Column = -1;
			// With Column -1, repeated calls must agree, and swapping the arguments must negate
			// the result.
			Assert.Equal(c.Compare(p1, p2), c.Compare(p1, p2));
			Assert.Equal(-c.Compare(p1, p2), c.Compare(p2, p1));
		}

		// 名前の変更・削除に履歴が従う（名前の先頭が同じ隣のフォルダはそのまま）
		[Fact]
		public void HistoryFollowsRenameAndDelete()
		{
			using (var app = new App("one/a.png", "two/b.png", "onefold/c.png", "twofold/d.png")) {
				string one = Path.Combine(app.Root, "one");
				app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0].Nodes[0]);
				app.Until(() => Preference.nowBrowseData.arg == one);
				app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0].Nodes[2]);
				// Leaving "one" puts it in the back history, so GoBack after the rename is
				// expected to land on the renamed folder "uno".
				app.Until(() => Preference.nowBrowseData.arg != one);
				var node = app.Get(() => app.Win.TV.Nodes[0].Nodes[0]);
				app.Do(() => { app.Win.TV.SelectedNode = node; app.Win.TV.Focus(); });
				app.Settle();
				app.Command(CommandType.Rename);
				app.Raise(app.Win.TV, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, "uno"));
				app.Command(CommandType.GoBack);
				Assert.Equal(Path.Combine(app.Root, "uno"), app.Get(() => Preference.nowBrowseData.arg));
				Assert.Equal(new[] { "a.png" }, app.Names);
				Assert.Equal(Path.Combine(app.Root, "onefold", "c.png"), app.Paper("c.png").path);

				string two = Path.Combine(app.Root, "two");
				Assert.Contains(app.Get(() => app.Win.bHistory.hList), d => d.arg == two);
				app.Do(() => Utility.RemoveAllPapersInfo(two));
				// "one" must also be gone from the history, because it was renamed away; d.png
				// under "twofold" keeps its info even though that name begins with "two".
				Assert.DoesNotContain(app.Get(() => app.Win.bHistory.hList), d => d.arg == two || d.arg == one);
				Assert.NotNull(app.Paper("d.png"));
			}
		}
	}
}
