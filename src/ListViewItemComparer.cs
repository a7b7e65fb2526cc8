/*
 * Sorts wallpaper list items by the column set on Column, always keeping folders ahead of
 * wallpapers and ordering folders by name whatever the column. Column -1 shuffles: each item gets
 * a random key on first use, kept until the column is set to -1 again, so one sort sees consistent
 * comparisons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace WPS
{
	/// <summary>
	/// ListViewItem（Tag に Paper）の列ごとの比較アルゴリズム。列 -1 はシャッフル。
	/// </summary>
	public class ListViewItemComparer : SimpleListViewItemComparer, IComparer
	{
		private static Random random = new Random();
		// シャッフル時の各項目の乱数キー（1回の並べ替えの間は変えない）
		private Dictionary<object, int> keys = new Dictionary<object, int>();

		// 同一カラムならオーダーをトグル（SimpleListViewItemComparer と同じ）。-1 は乱数キーを作り直す
		public new int Column
		{
			get { return base.Column; }
			// Column and Compare hide the base members, so the key reset and shuffle run only
			// through this class or its IComparer implementation.
			set {
				base.Column = value;
				if (value == -1) keys.Clear();
			}
		}

		// 列の並び順に要求される比較を実行し、比較した結果の値を返します。
		public new int Compare(object x, object y)
		{
			if (Order == SortOrder.None) return 0;
			Paper p1 = (Paper)((ListViewItem)x).Tag;
			Paper p2 = (Paper)((ListViewItem)y).Tag;
			// フォルダは常に壁紙より前
			if (p1.isPaper != p2.isPaper) return p1.isPaper ? 1 : -1;

			int ret;
			if (Column == -1) {
				ret = Key(x).CompareTo(Key(y));
			} else {
				// フォルダどうしは名前順
				switch (p1.isPaper ? (ColumnType)Column : ColumnType.Name)
				{
				case ColumnType.Name:
					// Logical comparison puts numbered names like a2 before a10.
					ret = WinAPI.StrCmpLogicalW(Utility.FileName(p1.path), Utility.FileName(p2.path));
					break;
				case ColumnType.Parent:
					ret = Utility.ComparePath(Path.GetDirectoryName(p1.path), Path.GetDirectoryName(p2.path));
					break;
				case ColumnType.Layout:
					ret = p1.layout.CompareTo(p2.layout);
					break;
				case ColumnType.Resize:
					ret = p1.resize.CompareTo(p2.resize);
					break;
				case ColumnType.Origin:
					// Origins compare by vector length, so points at equal distance tie.
					ret = Utility.VectorLength(p1).CompareTo(Utility.VectorLength(p2));
					break;
				case ColumnType.Count:
					ret = p1.count.CompareTo(p2.count);
					break;
				case ColumnType.Display:
					ret = string.CompareOrdinal(p1.display, p2.display);
					break;
				default:
					ret = 0;
					break;
				}
			}
			// Descending flips the sign of the result, the shuffle included.
			return (Order == SortOrder.Descending) ? -ret : ret;
		}

		private int Key(object item)
		{
			int key;
			lock (keys) {
				if (!keys.TryGetValue(item, out key)) keys[item] = key = random.Next();
			}
			return key;
		}
	}
}
