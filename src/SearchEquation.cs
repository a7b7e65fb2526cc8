/*
 * Holds one search condition, its operator, element, optional regex and value, with a result flag
 * that starts true.
 */
using System;

using System.Text.RegularExpressions;

namespace WPS
{
	/// <summary>
	/// 検索条件オブジェクト
	/// </summary>
	public class SearchEquation
	{
		public SearchOperator op;       // 演算子
		public SearchElement element;   // 要素
		public Regex rex;               // 正規表現
		public object val;			    // 値
		public bool result;             // 検索結果

		public SearchEquation()
		{
			element = SearchElement.None;
			rex = null;
			result = true;
		}

		public string StringValue { get { return (string)val; } }
		/// <summary>
		/// val must hold a boxed int, which is unboxed and then widened to Int64.
		/// </summary>
		public Int64 IntValue { get { return (int)val; } }
	}
}
