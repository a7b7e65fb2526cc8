/*
 * Records the views the user leaves while moving between folders, groups and searches, and replays
 * them for back, forward and a drop-down list of past views. Push runs before a new view is shown.
 * It drops the forward entries and appends a copy of the view being left, so selected ends at
 * hList.Count, which means the current view is not saved. MoveTo first stores the current view
 * with its selected paths, then awaits Pop on the target entry with popping set, so any Push made
 * during the restore is ignored. The rename and delete handlers keep the stored paths and the
 * index in step with the file system.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WPS
{
	/// <summary>
	/// ブラウズ履歴（戻る・進む・履歴ドロップダウン）
	/// </summary>
	public class BrowseHistory
	{
		// 保存した表示状態（古い順）
		public List<BrowseData> hList = new List<BrowseData>();
		// 現在の表示の位置（hList.Count のときは現在の表示は未保存）
		public int selected = 0;
		// 履歴から復元中・リセット直後は記録しない
		private bool popping = false;
		/// <summary>
		/// Set by Reset so that the next Push stores nothing; that Push clears it again.
		/// </summary>
		private bool skip = false;

		/// <summary>
		/// Pop restores a stored view and is awaited; GetSelectedPaths supplies the selection that
		/// is saved with the view being left.
		/// </summary>
		public event RestoreBrowseDataEventHandler Pop;
		public event RetStringsEventHandler GetSelectedPaths;
		public event NoArgEventHandler EnableControls;
		public event NoArgEventHandler LoadListAndDisplayPaper;

		public bool CanGoBack { get { return selected > 0; } }
		/// <summary>
		/// Example: hList [A,B,C] with selected 3 allows only back; GoBack appends the leaving view
		/// D, so Count is 4, selected is 2, and forward to 3 becomes possible.
		/// </summary>
		public bool CanGoForward { get { return selected < hList.Count - 1; } }
		public bool EnableBrowseHistoryMenu { get { return hList.Count > 0; } }

		public void Reset()
		{
			hList.Clear();
			selected = 0;
			skip = true;
		}

		// 新しい表示の直前：進む側を切り捨てて，離れる表示を保存
		public void Push(BrowseData now, BrowseData next)
		{
			if (popping) return;
			if (skip || now == null) { skip = false; return; }
			// Removes the forward entries and the current view's older slot. For example,
			// [A,B,C,D] with selected 1 becomes [A], then [A,now] with selected 2.
			if (selected < hList.Count) hList.RemoveRange(selected, hList.Count - selected);
			hList.Add(Copy(now));
			selected = hList.Count;
		}

		public async Task<bool> GoBack()
		{
			return await MoveTo(selected - 1);
		}

		public async Task<bool> GoForward()
		{
			return await MoveTo(selected + 1);
		}

		private async Task<bool> MoveTo(int index)
		{
			// An out-of-range or unchanged index returns false and leaves the list untouched, so
			// GoBack at 0 does nothing.
			if (index < 0 || index >= hList.Count || index == selected) return false;
			// 離れる表示は現在の選択とともに保存しておく
			BrowseData now = Copy(Preference.nowBrowseData);
			now.selects = GetSelectedPaths();
			// selected equals Count only while the current view is unsaved, so it is appended;
			// otherwise its slot is overwritten with the fresh state.
			if (selected < hList.Count) hList[selected] = now; else hList.Add(now);
			selected = index;
			popping = true;
			try {
				// The finally block clears popping even if Pop throws, so later Pushes still
				// record.
				await Pop(hList[selected]);
			} finally {
				popping = false;
			}
			EnableControls();
			LoadListAndDisplayPaper();
			return true;
		}

		public ToolStripDropDownButton CreateBrowseHistoryButton()
		{
			ToolStripDropDownButton button = ToolStripTool.NewToolStripDropDownButton(CommandType.BrowseHistory);
			// The items are rebuilt at each opening, newest first; when selected equals Count, no
			// item is checked.
			button.DropDownOpening += (s, e) => {
				button.DropDownItems.Clear();
				for (int i = hList.Count - 1; i >= 0; i--) {
					// A per-iteration copy, so each click handler captures its own index.
					int index = i;
					ToolStripMenuItem item = ToolStripTool.NewToolStripMenuItem(Title(hList[i]));
					item.Checked = (i == selected);
					item.Click += async (s2, e2) => await MoveTo(index);
					button.DropDownItems.Add(item);
				}
			};
			return button;
		}

		// 名前の変更・移動に追従
		public void ReplaceBrowseData(string oldPath, string newPath)
		{
			// Only folder entries hold a path in arg.
			foreach (BrowseData d in hList) {
				if (d.mode == DispMode.フォルダ) d.arg = Utility.ReplacePath(d.arg, oldPath, newPath);
				if (d.selects != null) Utility.ReplaceStringArray(d.selects, oldPath, newPath);
			}
		}

		// 削除に追従
		public void RemoveAllBrowseData(string path)
		{
			// Runs backwards so that RemoveAt does not shift entries not yet visited.
			for (int i = hList.Count - 1; i >= 0; i--) {
				BrowseData d = hList[i];
				if (d.mode == DispMode.フォルダ && Utility.IsUnder(d.arg, path)) {
					hList.RemoveAt(i);
					// Example: [A,B,C] with selected 2 loses A, giving [B,C] with selected 1,
					// which still points at C.
					if (i < selected) selected--;
				} else if (d.selects != null) {
					d.selects = Array.FindAll(d.selects, s => !Utility.IsUnder(s, path));
				}
			}
			// Keeps selected within 0..Count, where Count stands for the unsaved current view.
			if (selected > hList.Count) selected = hList.Count;
		}

		private static BrowseData Copy(BrowseData d)
		{
			// Shallow copy: the new object shares the selects array with d.
			return new BrowseData { mode = d.mode, arg = d.arg, selects = d.selects };
		}

		private static string Title(BrowseData d)
		{
			string s;
			switch (d.mode) {
			case DispMode.フォルダ:
				s = Preference.GetDisplayRelativePath(d.arg);
				break;
			case DispMode.グループ:
				PaperGroup pg = Preference.pgroups.Find(g => g.id == d.arg);
				s = (pg == null) ? "行方不明" : pg.title;
				break;
			case DispMode.検索:
				s = d.arg;
				break;
			default:
				return d.mode.ToString();
			}
			// A group whose id is gone from pgroups shows the mode followed by the 行方不明
			// placeholder; unlisted modes return only the mode name.
			return d.mode + "|" + s;
		}
	}
}
