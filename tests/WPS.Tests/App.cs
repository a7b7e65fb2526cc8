/*
 * Starts WPS for each test with its own settings folder and its own PNG files under Papers. The
 * MainWindow is created on a single STA thread, which runs the message loop for the whole test
 * run. Because of that shared thread and the static Preference, test parallelization is disabled.
 * Tests act through Do and Get, which are synchronous Invoke calls, and through Later, which uses
 * BeginInvoke for calls that open modal dialogs. Reflection helpers reach private fields and
 * protected handlers, and xdotool sends real input. Most actions end with Settle, so exceptions
 * caught on the UI thread resurface in the test. Dispose closes the window and deletes the folder
 * unless Keep is set.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WPS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPS.Tests
{
	/// <summary>
	/// Program.Main と同じ順で WPS を起動する（新しいプロファイル＝新しい設定フォルダ）。
	/// UI はテスト全体で一つの STA スレッドが動かす。
	/// </summary>
	public sealed class App : IDisposable
	{
		/// <summary>
		/// A hidden control whose handle binds Invoke to the UI thread; it is static so that every
		/// App shares one thread.
		/// </summary>
		static Control ui;
		/// <summary>
		/// The last exception reported by Application.ThreadException; Until clears it and rethrows
		/// it.
		/// </summary>
		static Exception error;
		public MainWindow Win;
		public string Dir, Root;

		static void StartUI()
		{
			if (ui != null) return;
			var ready = new ManualResetEvent(false);
			var t = new Thread(() => {
				ui = new Control();
				ui.CreateControl();
				// Reading Handle creates the handle on this thread, which Invoke from other
				// threads needs.
				var h = ui.Handle;
				Application.ThreadException += (s, e) => error = e.Exception;
				// The constructor blocks on ready until ui can accept Invoke calls.
				ready.Set();
				Application.Run();
			});
			t.IsBackground = true;
			// STA is required for the WinForms clipboard and drag-and-drop, which the tests use.
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			ready.WaitOne();
		}

		public bool Keep;	// 設定フォルダを残す（次の起動で読む）

		/// <summary>
		/// Example profile name: "test" plus 8 hex digits, such as test3f2a9c1b.
		/// </summary>
		public App(params string[] images) : this("test" + Guid.NewGuid().ToString("N").Substring(0, 8), images) { }

		public App(string name, string[] images)
		{
			StartUI();
			Preference.SetupUserPath(new[] { name });
			Dir = Preference.userDirPath;
			Root = Path.Combine(Dir, "Papers");
			// The images are written before the window opens, so the first listing shows them.
			foreach (string image in images) MakeImage(Path.Combine(Root, image), 64, 48);
			// Sends the trash under Dir/share, where FileTests look for deleted files.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Dir, "share"));
			Do(() => {
				Assert.True(Preference.Setup());
				Win = new MainWindow();
				Win.Show();
			});
			// Waits up to 15 s for the startup status text.
			Until(() => Status.StartsWith("起動完了"));
		}

		public static void MakeImage(string path, int w, int h)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var b = new Bitmap(w, h)) {
				using (var g = Graphics.FromImage(b)) {
					g.Clear(Color.SteelBlue);
					// The top-left quarter is orange; for a 64x48 image that is 32x24.
					g.FillRectangle(Brushes.Orange, 0, 0, w / 2, h / 2);
				}
				b.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
		}

		// xdotool で実際にクリック・キー入力する
		public void Xdo(string args)
		{
			System.Diagnostics.Process.Start("xdotool", args).WaitForExit();
			Settle();
		}

		public void ClickAt(Control c, Point p, string button = "1")
		{
			// The form is activated first so that the real click reaches this window.
			Point s = Get(() => { c.FindForm().Activate(); return c.PointToScreen(p); });
			Xdo($"mousemove {s.X} {s.Y} click {button}");
		}

		/// <summary>
		/// Both calls block until the delegate has run on the UI thread; an exception thrown inside
		/// it comes back out of Invoke.
		/// </summary>
		public void Do(Action a) { ui.Invoke(a); }
		public T Get<T>(Func<T> f) { return (T)ui.Invoke(f); }

		// UI スレッドが動く間，条件が成り立つまで待つ
		public void Until(Func<bool> cond, int ms = 15000)
		{
			var limit = DateTime.Now.AddMilliseconds(ms);
			while (true) {
				bool done = Get(cond);
				// The captured exception is checked after each poll, so failures from async UI
				// code fail the test with the original as the inner exception.
				if (error != null) { var e = error; error = null; throw new Exception("UI スレッドの例外", e); }
				if (done) break;
				if (DateTime.Now > limit) throw new TimeoutException("状態: " + Get(() => Status));
				Thread.Sleep(50);
			}
		}

		// コマンドを実行し，非同期の処理が落ち着くまで待つ
		public void Command(CommandType type) { Do(() => Win.DoCommand(type)); Settle(); }

		public void Settle()
		{
			// The 200 ms pause lets posted work start; Until then makes one UI round trip and
			// rethrows any captured exception.
			Thread.Sleep(200);
			Until(() => true);
		}

		public void Select(string name)
		{
			Do(() => Win.LV.SelectSingleListItemVisible(Win.LV.items.FindIndex(i => i.Text == name)));
			Settle();
		}

		// フォームのイベント処理 (sender, e) を呼ぶ（ドロップなど）
		public void Handle(object form, string method, object sender, EventArgs e)
		{
			Do(() => form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new[] { sender, e }));
			Settle();
		}

		// ファイルのドロップ
		public static DragEventArgs Drop(params string[] paths)
		{
			var data = new DataObject();
			data.SetData(DataFormats.FileDrop, paths);
			// The drop data carries a FileDrop of the paths, with Copy as both the allowed and the
			// current effect.
			return new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
		}

		// 開いたモーダルダイアログを待って，そのボタンを押す（ShowDialog は BeginInvoke から）
		public void Later(Action a) { ui.BeginInvoke(a); }

		public T Dialog<T>() where T : Form
		{
			T form = null;
			// Returns the first open form of type T once it is visible.
			Until(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault()) != null && form.Visible);
			return form;
		}

		public void Click<T>(string button) where T : Form
		{
			T form = Dialog<T>();
			Do(() => Field<Button>(form, button).PerformClick());
			Settle();
		}

		// リストの項目を編集（名前・原点・回数）して Enter で確定
		public void Edit(CommandType type, string text)
		{
			Do(() => Win.LV.Focus());
			Command(type);
			var rtb = Get(() => Field<RenameTextBox>(Win.LV, "rtb"));
			Do(() => rtb.Text = text);
			Raise(rtb, "OnKeyDown", new KeyEventArgs(Keys.Enter));
		}

		/// <summary>
		/// Matches by file name only, giving the first such record or null.
		/// </summary>
		public Paper Paper(string name) { return Get(() => Preference.db_papers.Find(p => System.IO.Path.GetFileName(p.path) == name)); }

		// 保護されたイベント処理（キー・マウス）を呼ぶ
		public void Raise(object c, string method, EventArgs e)
		{
			// The exact type of e selects the overload.
			Do(() => c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e }));
			Settle();
		}

		public static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
		}

		public string Status { get { return Field<ToolStripStatusLabel>(Win, "MSG").Text; } }

		public string[] Names { get { return Get(() => Win.LV.items.ConvertAll(i => i.Text).ToArray()); } }

		public void Dispose()
		{
			Do(() => { if (!Win.IsDisposed) Win.Close(); });
			Settle();
			if (!Keep) try { Directory.Delete(Dir, true); } catch { }
		}
	}
}
