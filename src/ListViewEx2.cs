/*
 * A ListView changed only to double-buffer its drawing, which cuts flicker.
 */
using System.Windows.Forms;

namespace WPS
{
	/// <summary>コントロールウィンドウのリストビュー</summary>
	public class ListViewEx2 : ListView
	{
		public ListViewEx2()
		{
			DoubleBuffered = true;
		}
	}
}
