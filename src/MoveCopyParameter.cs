/*
 * Carries one move or copy: source path, destination folder and target name; NewPath, Exists and
 * the other properties recompute on each read, so changing Name after a rename redirects NewPath
 * and Exists.
 */
using System.IO;

namespace WPS {
	/// <summary>移動/コピーする項目ひとつとその行き先</summary>
	public class MoveCopyParameter {
		public string oldPath;
		public string Name;	// 行き先での名前（名前の変更で書き換える）
		public MoveCopyOption Option;
		private string dst;

		public MoveCopyParameter(string inDst, string inSrc) {
			dst = inDst;
			oldPath = inSrc;
			Name = Path.GetFileName(inSrc);
			Option = MoveCopyOption.None;
		}

		public string NewPath { get { return Path.Combine(dst, Name); } }
		public bool Exists { get { return Utility.Exists(NewPath); } }
		public bool IsFolder { get { return Utility.IsFolder(oldPath); } }
		public bool InRoot { get { return Utility.InRootFolder(oldPath); } }
	}
}
