/*
 * Declares shell32's SHFileOperation with a Unicode-marshalled struct, defining only the delete
 * function and the allow-undo flag, which together send files to the Recycle Bin.
 */
using System;
using System.Runtime.InteropServices;

namespace WPS
{
	/// <summary>シェルのファイル操作（ゴミ箱への移動）</summary>
	public class ShellFile
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public FOFunc wFunc;
			/// <summary>
			/// The API reads pFrom as a list ended by two null characters.
			/// </summary>
			public string pFrom;
			public string pTo;
			public FOFlags fFlags;
			[MarshalAs(UnmanagedType.Bool)]
			public bool fAnyOperationsAborted;
			public IntPtr hNameMappings;
			public string lpszProgressTitle;
		}

		public enum FOFunc : uint
		{
			FO_DELETE = 0x0003
		}

		[Flags]
		public enum FOFlags : ushort
		{
			FOF_ALLOWUNDO = 0x0040
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
	}
}
