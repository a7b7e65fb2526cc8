/*
 * Sorts list view items for column sorting. Setting Column on the same column toggles the order,
 * and a new column starts ascending: column 2 ascending, set 2 gives descending, set 3 gives
 * ascending. AbsColumn and Order set these values without toggling. Compare compares Paper-tagged
 * items by file name or parent folder, and other items by subitem text. Under None every pair
 * compares equal.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;

namespace WPS
{
	/// <summary>
	/// ListViewItemの文字列比較アルゴリズム。
	/// </summary>
	public class SimpleListViewItemComparer : IComparer
	{
		public SimpleListViewItemComparer()
		{
			Reset();
		}

		public void Reset()
		{
			column = 0;
			order  = SortOrder.None;
		}

		private int column = 0;
		public int Column
		{
			get { return column; }
			set {
				if (column == value) {
					// 同一カラムの場合は、オーダー状態をトグルする。
					order = (order == SortOrder.Ascending) ? SortOrder.Descending : SortOrder.Ascending;
				} else {
					// 異なるカラムの場合は、昇順からを指定する。
					order = SortOrder.Ascending;
				}
				column = value;
			}
		}

		// ソートに使用する列を取得または、設定する（desc/ascを無視）
		// SortCtlから使用するための公開インターフェイス
		public int AbsColumn
		{
			get { return column; }
			set { column = value; }
		}

		// ソート順を取得または、設定する
		// SortCtlから使用するための公開インターフェイス
		private SortOrder order = SortOrder.None;
		public SortOrder Order
		{
			get { return order; }
			set { order = value; }
		}

		// 列の並び順に要求される比較を実行し、比較した結果の値を返します。
		public int Compare(object x, object y)
		{
			int ret = 0;
			if (order != SortOrder.None)
			{
				ListViewItem item1 = (ListViewItem)x;
				ListViewItem item2 = (ListViewItem)y;

				Type type1 = item1.Tag.GetType();
				Type type2 = item2.Tag.GetType();
				if (type1 == type2)
				{
					if (type2 == typeof(Paper))
					{
						Paper p1 = (Paper)item1.Tag;
						Paper p2 = (Paper)item2.Tag;
						switch (column)
						{
						case (int)ColumnType.Name:
							// StrCmpLogicalW compares digit runs as numbers, so "img2" sorts
							// before "img10".
							ret = WinAPI.StrCmpLogicalW(Utility.FileName(p1.path), Utility.FileName(p2.path));
							break;
						case (int)ColumnType.Parent:
							ret = Utility.ComparePath(Path.GetDirectoryName(p1.path), Path.GetDirectoryName(p2.path));
							break;
						// Paper items compare equal on any other column.
						default:
							ret = 0;
							break;
						}
					}
					else
					{
						ret = WinAPI.StrCmpLogicalW(item1.SubItems[column].Text, item2.SubItems[column].Text);
					}
				}
				else
				{
					// When only one tag is a Paper, the non-Paper item comes first in ascending
					// order.
					ret = (type2 == typeof(Paper)) ? -1 : 1;
				}

				// Descending only negates the result, so equal items stay equal.
				if ((order == SortOrder.Descending) && (ret != 0))
				{
					ret = -ret;
				}
			}
			return ret;
		}
	}
}
