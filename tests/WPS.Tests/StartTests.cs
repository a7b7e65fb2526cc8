/*
 * Checks start-up. A first run shows the root node and the sorted paper names. When
 * data/default.XML is missing, Preference.Setup returns false and writes no WPS.XML.
 */
using System.IO;
using Xunit;

namespace WPS.Tests
{
	public class StartTests
	{
		// 1: 初回起動で設定フォルダを作り，ツリーとリストを表示する
		[Fact]
		public void FirstStartShowsTreeAndPapers()
		{
			using (var app = new App("b.png", "a.png")) {
				Assert.Equal("起動完了 （Susieプラグイン：0）", app.Status);
				Assert.True(Directory.Exists(Path.Combine(app.Dir, "plugins")));
				Assert.Equal("Papers", app.Get(() => app.Win.TV.Nodes[0].Text));
				Assert.Equal(new[] { "a.png", "b.png" }, app.Names);
				Assert.Contains("::" + Path.GetFileName(app.Dir), app.Get(() => app.Win.Text));
			}
		}

		// 初期設定ファイルがなければ起動しない
		[Fact]
		public void StartWithoutDefaultSettingsIsRefused()
		{
			string xml = Path.Combine(System.Windows.Forms.Application.StartupPath, "data", "default.XML");
			// default.XML is renamed away here and moved back in finally, together with deleting
			// the test's settings folder, so later tests can still start.
			File.Move(xml, xml + ".tmp");
			try {
				Preference.SetupUserPath(new[] { "nodefault" });
				Assert.False(Preference.Setup());
				Assert.False(File.Exists(Path.Combine(Preference.userDirPath, "WPS.XML")));
			} finally {
				File.Move(xml + ".tmp", xml);
				Directory.Delete(Preference.userDirPath, true);
			}
		}
	}
}
