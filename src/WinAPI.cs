/*
 * Wraps the Win32 calls the program needs: the shell's logical string comparison, header messages
 * that set sort arrows on a ListView, window properties, and finding and raising another running
 * instance. SetSortIcons reads a header item's format with HDM_GETITEM, changes only the
 * sort-arrow bits and writes it back with HDM_SETITEM. FindProcess walks the top-level windows and
 * picks one owned by another process of the same name that carries a window property named after
 * Preference.userDirPath; WakeupWindow then restores and raises that window.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WPS
{
    public class WinAPI
    {
        /// <summary>
        /// These are the leading fields of the Win32 HDITEM structure in native order, passed by
        /// reference to the header control; only mask and fmt are used here.
        /// </summary>
        public struct HDITEM
        {
            public Int32 mask;
            public Int32 cxy;
            [
            MarshalAs(UnmanagedType.LPTStr)
            ]
            public string pszText;
            public IntPtr hbm;
            public Int32 cchTextMax;
            public Int32 fmt;
            public Int32 lParam;
            public Int32 iImage;
            public Int32 iOrder;
        }

        /// <summary>
        /// With only this mask flag set, the header reads or writes just the fmt field.
        /// </summary>
        private const int HDI_FORMAT = 0x0004;
        private const int HDF_LEFT = 0x0000;
        private const int HDF_STRING = 0x4000;
        private const int HDF_SORTUP = 0x0400;
        private const int HDF_SORTDOWN = 0x0200;
        private const int LVM_GETHEADER = 0x1000 + 31;	/* LVM_FIRST = 0x1000 */
        private const int HDM_GETITEM = 0x1200 + 11;	/* HDM_FIRST = 0x1200 */
        private const int HDM_SETITEM = 0x1200 + 12;	/* HDM_FIRST = 0x1200 */

        // 文字列比較の呼び出し
        [DllImport("shlwapi.dll", CharSet=CharSet.Unicode, ExactSpelling=true, EntryPoint="StrCmpLogicalW")]
        public static extern int StrCmpLogicalW(string x, string y);

        [DllImport("user32.dll", CharSet=CharSet.Auto, EntryPoint="SystemParametersInfo")]
        public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        [DllImport("user32.dll", EntryPoint="SendMessage")]
        private static extern IntPtr SendMessage( IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam );

        [DllImport("user32.dll", CharSet=CharSet.Auto, EntryPoint="SendMessage")]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 msg, Int32 wParam, Int32 lParam);

        /// <summary>
        /// SendMessage overload that passes an HDITEM by reference, so the header control can fill
        /// it on HDM_GETITEM.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="SendMessage")]
        private static extern IntPtr SendMessageITEM(IntPtr Handle, Int32 msg, IntPtr wParam, ref HDITEM lParam);

        /// <summary>
        /// Returns the data stored with SetProp under that name, or 0 when none is set; FindProcess
        /// relies on that 0.
        /// </summary>
        [DllImport("user32", CharSet=CharSet.Auto, EntryPoint="GetProp")]
        public static extern int GetProp(IntPtr hwnd, string lpString);

        [DllImport("user32", CharSet=CharSet.Auto, EntryPoint="SetProp")]
        public static extern bool SetProp(IntPtr hwnd, string lpString, int hData);

        [DllImport("user32", CharSet=CharSet.Auto, EntryPoint="RemoveProp")]
        public static extern int RemoveProp(IntPtr hwnd, string lpString);

        [DllImport("user32.dll", EntryPoint="SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint="ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint="IsIconic")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint="EnumWindows")]
        private static extern int EnumWindows(EnumWindowsDelegate lpEnumFunc, int lParam);

        [DllImport("user32.dll", EntryPoint="GetWindowThreadProcessId")]
        private static extern UInt32 GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", EntryPoint="GetWindowThreadProcessId")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);


        // 列ヘッダにソート方向の三角マーク
        public static void SetSortIcons(int inPrev, int inNew, SortOrder inOrder, ListView inLV)
        {
            // Gets the ListView's header control; the messages below go to the header, not to the
            // list.
            var header = SendMessage(inLV.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            var colNo = new IntPtr(inNew);
            var prevNo = new IntPtr(inPrev);
            // -1 means no column. The old column's arrows are cleared only when sorting moves to a
            // different column, since the new column's arrow is rewritten below anyway.
            if (inPrev != -1 && inPrev != inNew) {
                var lvC = new HDITEM();
                lvC.mask = HDI_FORMAT;
                var result = SendMessageITEM(header, HDM_GETITEM, prevNo, ref lvC);
                // Clears both arrow bits and keeps the other format bits just read.
                lvC.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);
                result = SendMessageITEM(header, HDM_SETITEM, prevNo, ref lvC);
            }
            if (inNew != -1) {
                var lvC = new HDITEM();
                lvC.mask = HDI_FORMAT;
                var result = SendMessageITEM(header, HDM_GETITEM, colNo, ref lvC);
                // Ascending shows the up arrow and any other order the down arrow; the opposite
                // bit is cleared so only one arrow shows.
                if (inOrder == SortOrder.Ascending) {
                    lvC.fmt &= ~HDF_SORTDOWN;
                    lvC.fmt |= HDF_SORTUP;
                } else {
                    lvC.fmt &= ~HDF_SORTUP;
                    lvC.fmt |= HDF_SORTDOWN;
                }
                result = SendMessageITEM(header, HDM_SETITEM, colNo, ref lvC);
            }
        }

        // 実行中プロセスの検索
        public delegate int EnumWindowsDelegate(IntPtr hWnd, int lParam);

        public static IntPtr FindProcess()
        {
            var thePtr = IntPtr.Zero;
            var myProc = Process.GetCurrentProcess();
            // Called once for each top-level window; returning 0 stops the enumeration at the
            // first match, and 1 goes on to the next window.
            EnumWindows((hWnd, lParam) => {
                int i = 1;
                if (hWnd != IntPtr.Zero) {
                    int pID;
                    GetWindowThreadProcessId(hWnd, out pID);
                    try {
                        // Skips this process's own windows; a match needs the same process name
                        // and a nonzero property named by Preference.userDirPath.
                        if (pID != myProc.Id && Process.GetProcessById(pID).ProcessName.Equals(myProc.ProcessName) && GetProp(hWnd, Preference.userDirPath) != 0) {
                            thePtr = hWnd;
                            i = 0;
                        }
                    } catch (ArgumentException) {} // 調べる間に終わったプロセス
                }
                return ( i );
            }, 0);
            // IntPtr.Zero when no window of another instance was found.
            return ( thePtr );
        }

        /// <summary>
        /// Standard ShowWindow command that restores a minimized window to its earlier size and
        /// position.
        /// </summary>
        private const int SW_RESTORE = 9;

        // 実行中プロセスの最前面へ
        public static void WakeupWindow(IntPtr hWnd)
        {
            if (IsIconic(hWnd)) {  // 最小化してれば復元
                ShowWindowAsync(hWnd, SW_RESTORE);
            }
            SetForegroundWindow(hWnd);  // フォーカスを当てて最前面に
        }
    }
}
