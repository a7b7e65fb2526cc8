/*
 * Keeps the owner control passed to the constructor and does nothing else.
 */
using System.Windows.Forms;

namespace WPS
{
	/// <summary>リスト・ツリーのツールチップ補助（持ち主のコントロールを覚えておく）</summary>
	public class ListViewToolTipHelper
	{
		private Control owner;

		public ListViewToolTipHelper(Control inOwner)
		{
			owner = inOwner;
		}
	}
}
