/*
 * Edits a selected image's record through the UI and checks each change in the Paper object and in
 * the list's subitems. These edits are the layout and resize combos, the origin and count editors
 * with their resets, and the time stamp. A real Ctrl+click on the original preview, sent with
 * xdotool, sets the origin by the point's position, wrapped around the image size.
 */
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace WPS.Tests
{
	public class EditTests
	{
		// 5: レイアウト・リサイズのコンボ，原点・回数の編集とリセット，現在日時
		[Fact]
		public void EditLayoutResizeOriginAndCount()
		{
			using (var app = new App("a.png", "b.png")) {
				app.Select("a.png");
				Paper p = app.Paper("a.png");
				// Layout index 2 shows 拡大表示 in column 2; resize index 2 shows 横1/2長 in column 3.
				app.Do(() => app.Win.LayoutCombo.SelectedIndex = 2);
				app.Settle();
				Assert.Equal(2, p.layout);
				Assert.Equal("拡大表示", app.Get(() => app.Win.LV.selectedItem.SubItems[2].Text));
				app.Do(() => app.Win.ResizeCombo.SelectedIndex = 2);
				app.Settle();
				Assert.Equal(2, p.resize);
				Assert.Equal("横1/2長", app.Get(() => app.Win.LV.selectedItem.SubItems[3].Text));

				app.Edit(CommandType.EditOrigin, "5, 6");
				Assert.Equal(new[] { 5, 6 }, new[] { p.ox, p.oy });
				Assert.Equal("5, 6", app.Get(() => app.Win.LV.selectedItem.SubItems[4].Text));
				app.Command(CommandType.ResetOrigin);
				Assert.Equal(new[] { 0, 0 }, new[] { p.ox, p.oy });

				app.Edit(CommandType.EditCount, "7");
				Assert.Equal(7, p.count);
				// StampNow adds one to the count (7 to 8) and sets the display time; ResetCount
				// clears both.
				app.Command(CommandType.StampNow);
				Assert.Equal(8, p.count);
				Assert.NotEqual("", p.display);
				app.Command(CommandType.ResetCount);
				Assert.Equal(0, p.count);
				Assert.Equal("", p.display);

				// 誤った入力は受け付けない
				app.Edit(CommandType.EditOrigin, "1");
				Assert.Equal("２つの数値ではありません", app.Status);
			}
		}

		// 5: Ctrl+左クリックした元画像の点が原点になる（xdotool で実際にクリック）
		[Fact]
		public void CtrlClickOnOriginalPreviewSetsOrigin()
		{
			using (var app = new App("a.png")) {
				app.Select("a.png");
				Paper p = app.Paper("a.png");
				var pb = app.Get(() => App.Field<PictureBox>(app.Win, "PB_ORIGINAL"));
				// 画像の右下寄り 3/4 の点
				Point pt = app.Get(() => {
					Size cs = pb.ClientSize, zs = pb.Image.Size;
					// The preview is scaled to fit and centred. Example: client 200x150 with image
					// 64x48 gives r = 3.125, so the point is (150,112), which is image pixel
					// (48,36), or 3/4 of each side.
					double r = System.Math.Min((double)cs.Width / zs.Width, (double)cs.Height / zs.Height);
					return pb.PointToScreen(new Point(cs.Width / 2 + (int)(zs.Width * r / 4), cs.Height / 2 + (int)(zs.Height * r / 4)));
				});
				int w = app.Get(() => pb.Image.Width), h = app.Get(() => pb.Image.Height);
				app.Do(() => app.Win.Activate());
				// Ctrl is held only around the click; Until then waits for the asynchronous origin
				// change.
				Process.Start("xdotool", $"mousemove {pt.X} {pt.Y} keydown ctrl click 1 keyup ctrl").WaitForExit();
				app.Until(() => p.ox != 0);
				// 原点 0 - 3/4 は画像幅で折り返して +1/4
				Assert.InRange(p.ox, w / 4 - 2, w / 4 + 2);
				Assert.InRange(p.oy, h / 4 - 2, h / 4 + 2);
				Assert.Equal($"{p.ox}, {p.oy}", app.Get(() => app.Win.LV.selectedItem.SubItems[4].Text));
			}
		}
	}
}
