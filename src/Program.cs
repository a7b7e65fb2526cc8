/*
 * Sets the user path from the arguments, then either messages an already running instance or loads
 * settings and runs MainWindow, showing an error box when loading fails.
 */
using System;
using System.Windows.Forms;

using SpiMngx;

namespace WPS
{
	internal static class Program
	{
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// ユーザーパスの設定
			Preference.SetupUserPath(args);

			// 二重起動の確認
			IntPtr ptr = WinAPI.FindProcess();
			if (ptr != IntPtr.Zero)
			{
				// This process then ends without opening a window of its own.
				WinAPI.SendMessage(ptr, 32768, 0, 0);
			}
			else
			{
				// 設定ファイルの読み込み
				if (Preference.Setup())
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new MainWindow());
				}
				else
				{
					Preference.DispErrorMessageBox("設定ファイルが見つかりません");
				}
			}
		}
	}
}
