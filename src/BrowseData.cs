/*
 * Plain public fields with no logic or checks of their own.
 */
namespace WPS {
	/// <summary>リストの表示状態（モード・引数・選択項目）</summary>
	public class BrowseData {
		public DispMode mode;
		public string arg;
		public string[] selects;
	}
}
