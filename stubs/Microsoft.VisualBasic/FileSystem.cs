// Stand-in for Microsoft.VisualBasic.FileIO.FileSystem: Debian's Mono has no runtime
// Microsoft.VisualBasic.dll. Only the members WPS calls, done with System.IO.
using System.IO;

namespace Microsoft.VisualBasic.FileIO
{
	public static class FileSystem
	{
		public static FileInfo GetFileInfo(string file)
		{
			return new FileInfo(file);
		}

		public static void MoveFile(string sourceFileName, string destinationFileName, bool overwrite)
		{
			if (overwrite && File.Exists(destinationFileName)) File.Delete(destinationFileName);
			File.Move(sourceFileName, destinationFileName);
		}

		public static void CopyFile(string sourceFileName, string destinationFileName, bool overwrite)
		{
			File.Copy(sourceFileName, destinationFileName, overwrite);
		}

		// 行き先に同じフォルダがあれば中身を合わせる
		public static void MoveDirectory(string sourceDirectoryName, string destinationDirectoryName, bool overwrite)
		{
			if (!Directory.Exists(destinationDirectoryName)) {
				Directory.Move(sourceDirectoryName, destinationDirectoryName);
				return;
			}
			foreach (string file in Directory.GetFiles(sourceDirectoryName))
				MoveFile(file, Path.Combine(destinationDirectoryName, Path.GetFileName(file)), overwrite);
			foreach (string dir in Directory.GetDirectories(sourceDirectoryName))
				MoveDirectory(dir, Path.Combine(destinationDirectoryName, Path.GetFileName(dir)), overwrite);
			Directory.Delete(sourceDirectoryName, false);
		}

		public static void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName, bool overwrite)
		{
			Directory.CreateDirectory(destinationDirectoryName);
			foreach (string file in Directory.GetFiles(sourceDirectoryName))
				CopyFile(file, Path.Combine(destinationDirectoryName, Path.GetFileName(file)), overwrite);
			foreach (string dir in Directory.GetDirectories(sourceDirectoryName))
				CopyDirectory(dir, Path.Combine(destinationDirectoryName, Path.GetFileName(dir)), overwrite);
		}
	}
}
