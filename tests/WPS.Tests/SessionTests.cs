/*
 * Exercises timed and session behaviour of the main window: the wallpaper timer and the syntax of
 * its period, back and forward browsing with the history drop-down, and saving on exit then
 * restoring on the next start. Private members are reached through App.Field and reflection.
 * FindItem locates toolbar items by the CommandType stored in their Tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace WPS.Tests
{
	public class SessionTests
	{
		// 8: タイマーで周期ごとに次の壁紙を表示，止めると手動
		[Fact]
		public void TimerShowsNextPaperEachPeriod()
		{
			using (var app = new App("a.png", "b.png")) {
				app.Select("a.png");
				var box = app.Get(() => App.Field<ToolStripTextBox>(app.Win, "PeriodBox"));
				// 周期の欄をクリックして入力する
				app.ClickAt(box.Control, app.Get(() => new System.Drawing.Point(box.Control.Width / 2, box.Control.Height / 2)));
				app.Xdo("key ctrl+a");
				app.Xdo("type 5s");
				Assert.Equal("5s", app.Get(() => box.Text));
				app.Command(CommandType.ToggleTimer);
				Assert.Equal("タイマー表示", app.Get(() => App.Field<ToolStripStatusLabel>(app.Win, "STAT").Text));
				Assert.Equal(1, app.Paper("a.png").count);
				// The 8000 ms limit covers one 5 s period plus some margin before b.png must have
				// been shown.
				app.Until(() => app.Paper("b.png").count == 1, 8000);
				Assert.Equal("b.png", app.Get(() => app.Win.LV.selectedItem.Text));
				app.Command(CommandType.ToggleTimer);
				Assert.Equal("手動表示", app.Get(() => App.Field<ToolStripStatusLabel>(app.Win, "STAT").Text));
			}
		}

		// 8: 周期の書式（d/h/m/s の和，小数，空は 1h，最短 5 秒）
		[Fact]
		public void TimerPeriodSyntax()
		{
			using (var app = new App("a.png")) {
				var box = app.Get(() => App.Field<ToolStripTextBox>(app.Win, "PeriodBox"));
				var calc = typeof(MainWindow).GetMethod("CalcTimerSpan", BindingFlags.Instance | BindingFlags.NonPublic);
				// Span sets the box text on the UI thread, calls the private CalcTimerSpan, and
				// reads the private timer_span field, which holds milliseconds.
				double Span(string text) => app.Get(() => { box.Text = text; calc.Invoke(app.Win, null); return App.Field<double>(app.Win, "timer_span"); });
				Assert.Equal(5400000, Span("1h30m"));
				// Units are matched case-insensitively here: 1.5M gives 1.5 × 60000 = 90000 ms.
				Assert.Equal(90000, Span("1.5M"));
				Assert.Equal(86400000 + 10000, Span("1d 10s"));
				Assert.Equal(3600000, Span(""));
				// 1s is below the 5 second minimum, so it is raised to 5000.
				Assert.Equal(5000, Span("1s"));
				// 1 枚では始めない
				app.Command(CommandType.ToggleTimer);
				Assert.Equal("壁紙項目数が1以下なのでタイマー表示することはできません", app.Status);
			}
		}

		// 9: 戻る・進む・履歴ドロップダウン（選択も戻る），両端では無効
		[Fact]
		public void BrowseHistoryBackForwardAndMenu()
		{
			using (var app = new App("one/a.png", "one/b.png", "two/c.png", "d.png")) {
				var h = app.Win.bHistory;
				// Only the start folder has been browsed at this point, so there is nothing to go
				// back to.
				Assert.False(app.Get(() => h.CanGoBack));
				string one = Path.Combine(app.Root, "one"), two = Path.Combine(app.Root, "two");
				app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0].Nodes[0]);
				app.Until(() => Preference.nowBrowseData.arg == one);
				app.Select("b.png");
				app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0].Nodes[1]);
				app.Until(() => Preference.nowBrowseData.arg == two);
				app.Do(() => app.Win.LV.DisplaySearch("d.png"));
				app.Until(() => Preference.nowBrowseData.mode == DispMode.検索);

				app.Command(CommandType.GoBack);
				Assert.Equal(two, app.Get(() => Preference.nowBrowseData.arg));
				app.Command(CommandType.GoBack);
				Assert.Equal(one, app.Get(() => Preference.nowBrowseData.arg));
				// Going back also restores the item that was selected in that folder, here b.png.
				Assert.Equal("b.png", app.Get(() => app.Win.LV.selectedItem.Text));
				app.Command(CommandType.GoForward);
				Assert.Equal(two, app.Get(() => Preference.nowBrowseData.arg));
				app.Command(CommandType.GoForward);
				Assert.Equal(DispMode.検索, app.Get(() => Preference.nowBrowseData.mode));
				Assert.False(app.Get(() => h.CanGoForward));
				Assert.False(app.Get(() => FindItem(app.Win, CommandType.GoForward).Enabled));
				Assert.True(app.Get(() => FindItem(app.Win, CommandType.GoBack).Enabled));

				// ドロップダウンから最初のフォルダ（ルート）へ
				var menu = app.Get(() => (ToolStripDropDownButton)FindItem(app.Win, CommandType.BrowseHistory));
				app.Do(() => menu.ShowDropDown());
				app.Settle();
				var items = app.Get(() => menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
				Assert.Equal(4, items.Length);
				// The drop-down holds one entry per browse, four in all, and the root start folder
				// is the last of them.
				Assert.Equal("フォルダ|Papers", items[3]);
				app.Do(() => { menu.DropDownItems[3].PerformClick(); menu.HideDropDown(); });
				app.Settle();
				Assert.Equal(app.Root, app.Get(() => Preference.nowBrowseData.arg));
				// Picking the oldest entry moves the history position there rather than adding a
				// new entry, so GoBack afterwards leaves the root unchanged.
				Assert.False(app.Get(() => h.CanGoBack));
				app.Command(CommandType.GoBack);
				Assert.Equal(app.Root, app.Get(() => Preference.nowBrowseData.arg));
			}
		}

		static ToolStripItem FindItem(MainWindow win, CommandType type)
		{
			// Searches every toolbar in the private ToolBars array; First throws if no item's Tag
			// holds the command.
			return App.Field<ToolStrip[]>(win, "ToolBars").SelectMany(t => t.Items.Cast<ToolStripItem>()).First(i => i.Tag is CommandType c && c == type);
		}

		// 17: 終了で WPS.XML・papers.TXT・groups.TXT を保存し（2度目からは .bak も），次の起動で読む
		[Fact]
		public void ExitSavesAndNextStartRestores()
		{
			// A unique settings name keeps this test's data apart from other tests. Keep is set on
			// both Apps, and the folder is deleted by hand at the end.
			string name = "test" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string dir;
			// The file name with a comma and a semicolon checks that such names survive
			// papers.TXT, where the assertion below shows ';' follows each name.
			using (var app = new App(name, new[] { "sub/a.png", "b.png", "c, d;e.png" }) { Keep = true }) {
				dir = app.Dir;
				app.Do(() => app.Win.TV.SelectedNode = app.Win.TV.Nodes[0].Nodes[0]);
				app.Until(() => app.Win.LV.items.Count == 1);
				app.Select("a.png");
				app.Command(CommandType.ShowPaper);
				app.Paper("c, d;e.png").count = 2;
				app.Do(() => Preference.pgroups.Add(new PaperGroup("g1", "") { paths = { Path.Combine(app.Root, "sub", "a.png") } }));
				app.Do(() => Preference.edit_pgroups = true);
				app.Command(CommandType.ExitApp);
				// The files are checked only after the window has been disposed, that is, once the
				// exit has finished saving.
				app.Until(() => app.Win.IsDisposed);
			}
			Assert.True(File.Exists(Path.Combine(dir, "WPS.XML")));
			Assert.Contains("a.png;", File.ReadAllText(Path.Combine(dir, "papers.TXT")));
			Assert.Contains("g1", File.ReadAllText(Path.Combine(dir, "groups.TXT")));
			// The second start is given no images and must restore the browsed folder, the
			// selection, the counts and the group purely from the saved files.
			using (var app = new App(name, new string[0])) {
				Assert.Equal(Path.Combine(app.Root, "sub"), app.Get(() => Preference.nowBrowseData.arg));
				Assert.Equal("a.png", app.Get(() => app.Win.LV.selectedItem.Text));
				Assert.Equal(1, app.Paper("a.png").count);
				Assert.Equal(2, app.Paper("c, d;e.png").count);
				Assert.Equal("g1", app.Get(() => Preference.pgroups[0].title));
				app.Keep = true;
			}
			Assert.True(File.Exists(Path.Combine(dir, "papers.bak")));
			Assert.True(File.Exists(Path.Combine(dir, "groups.bak")));
			Directory.Delete(dir, true);
		}
	}
}
