/*
 * Static helpers shared across the program: image-extension matching, resize index conversion,
 * status and tooltip text, path rewriting and pruning of the paper database, file checks,
 * drag-and-drop effects, unique names, trash and explorer calls, and image loading. Setup must run
 * first, because it stores the main window that the history, trash and plugin calls use and builds
 * the extension regex that HasPaperExt relies on. The path helpers are all built on IsUnder and
 * ReplacePath, so a rename or deletion is applied the same way to Preference.db_papers, every
 * group's path list, the browse history and the home browse data.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace WPS
{
    public class Utility
    {
        /// <summary>
        /// Main window set by Setup; it stays null until then, so the helpers that use it need
        /// Setup to have run.
        /// </summary>
        static MainWindow mWin;
        /// <summary>
        /// Display texts for the resize values, indexed through Resize2Index; Index2Resize uses its
        /// length as the upper bound.
        /// </summary>
        public static string[] resizes;
        public static Regex rex_exts;

        public static void Setup(MainWindow inWin)
        {
            mWin = inWin;
            SetupRegexExts();
        }

        public static void SetupRegexExts()
        {
            // Cleared first so that, if the pattern fails to build, rex_exts stays null and
            // HasPaperExt rejects every path instead of keeping the previous pattern.
            rex_exts = null;
            try
            {
                string exts = Preference.consts_exts1;
                if (Preference.consts_exts2.Length > 0) exts += "|" + Preference.consts_exts2;
                // For example, extension lists jpg|png and webp would give \.(jpg|png|webp)$,
                // matched case-insensitively at the end of the path.
                rex_exts = new Regex(@"\.(" + exts + ")$", RegexOptions.IgnoreCase);
            }
            catch { }
        }

        public static Font GetFont9(Font font)
        {
            // The new font keeps only the family of the given font, not its style, and belongs to
            // the caller.
            return ( new Font(font.FontFamily, 9f) );
        }

        public static void RemoveNotAcceptedPapers()
        {
            // Drops database entries and group paths whose extension the current pattern does not
            // accept, so it depends on the pattern SetupRegexExts built last.
            Preference.db_papers.RemoveAll(p => !HasPaperExt(p.path));
            foreach (PaperGroup pg in Preference.pgroups) pg.paths.RemoveAll(s => !HasPaperExt(s));
        }

        public static bool HasPaperExt(string path)
        {
            return (rex_exts != null && rex_exts.IsMatch(path));
        }

        public static int Resize2Index(int r)
        {
            // Non-negative resizes map to themselves and negative ones are placed after them: with
            // consts_resize_X_max at 4, resize -2 gives index 6.
            return ( r >= 0 ? r : -r + Preference.consts_resize_X_max );
        }

        public static int Index2Resize(int i)
        {
            if (i < resizes.Length) {
                // This is the inverse of Resize2Index: with a maximum of 4, index 6 gives -2.
                // Indices past the resizes table give 999, the value GetItemColor treats as
                // pending.
                return ( i <= Preference.consts_resize_X_max ? i : -i + Preference.consts_resize_X_max );
            } else {
                return 999;
            }
        }

        public static string GetResizeText(int resize)
        {
            // 999 shows as empty text instead of indexing the table.
            return ( resize != 999 ? resizes[Resize2Index(resize)] : string.Empty );
        }

        public static int VectorLength(Paper paper)
        {
            // Gives the distance of the origin offset from (0, 0), truncated: an offset of (3, 4)
            // gives 5.
            return ( (int)(Math.Sqrt((Double)(paper.ox * paper.ox + paper.oy * paper.oy))) );
        }

        public static string PointText(Paper paper)
        {
            return ( string.Format("{0}, {1}", paper.ox, paper.oy) );
        }

        public static string PaperInfoText(int imgX, int imgY, Paper paper, int mode)
        {
            string t1, t2, t3;
            // Mode 0 uses full labels and other modes single letters; mode 2 also drops file size
            // and layout, so only modes 0 and 1 read the file on disk.
            if (mode != 0) {
                t1 = "L"; t2 = "R"; t3 = "O";
            } else {
                t1 = "レイアウト"; t2 = "リサイズ"; t3 = "原点";
            }
            return ( mode != 2
                   ? string.Format("{0} x {1}  {2}  {3}：{4}  {5}：{6}  {7}({8})", imgX, imgY, GetFileLengthText(Microsoft.VisualBasic.FileIO.FileSystem.GetFileInfo(paper.path).Length), t1, Constants.LAYOUTS[paper.layout], t2, GetResizeText(paper.resize), t3, PointText(paper))
                   : string.Format("{0} x {1}  {2}：{3}  {4}({5})", imgX, imgY, t2, GetResizeText(paper.resize), t3, PointText(paper))
                   );
        }

        public static ToolTipExContent[] GetToolTipExContents(Paper paper, bool iconMode)
        {
            var sb = new StringBuilder();
            sb.AppendLine(Preference.GetDisplayRelativePath(paper.path));
            // Layout, resize and origin appear only for papers in icon mode, and the display line
            // also needs a recorded display time.
            if (paper.isPaper & iconMode) {
                sb.AppendLine(string.Format("レイアウト：{0},　リサイズ：{1},　原点：({2}, {3})", Constants.LAYOUTS[paper.layout], GetResizeText(paper.resize), paper.ox, paper.oy));
                if (paper.display.Length > 0) sb.Append(string.Format("表示回数：{0},　表示日時：{1}", paper.count, paper.display));
            }
            // Trim removes the newline that AppendLine leaves at the end when no display line
            // follows.
            return ( GetToolTipExContents(sb.ToString().Trim()) );
        }

        public static ToolTipExContent[] GetToolTipExContents(string text)
        {
            return ( new[] { new ToolTipExContent(ToolTipExContentType.Text, text) } );
        }

        public static ListViewItem MoveListItems(ListView lv, int direction)
        {
            var selItems = new int[lv.SelectedIndices.Count];
            lv.SelectedIndices.CopyTo(selItems, 0);
            // Moving down handles the lowest selection first, so each item swaps into a slot its
            // selected neighbour has already left; moving up uses ascending order for the same
            // reason.
            if (direction > 0) Array.Reverse(selItems);
            int newIndex;
            // At least one item must be selected, because selItems[0] is read here.
            int first = selItems[0], last = lv.Items.Count - 1;
            lv.BeginUpdate();
            ListViewItem item;
            foreach (int index in selItems) {
                newIndex = index + direction;
                // The first item that would leave the list stops the rest of the move, so a block
                // already at the edge stays where it is.
                if (newIndex >= 0 && newIndex <= last) {
                    // Items are swapped as clones because a ListViewItem cannot sit in two places
                    // of one list at once.
                    item = (ListViewItem)(lv.Items[index].Clone());
                    lv.Items[index] = (ListViewItem)(lv.Items[newIndex].Clone());
                    lv.Items[newIndex] = item;
                    lv.Items[newIndex].Selected = true;
                    // Scrolls to the item handled first, the one nearest the edge it is moving
                    // toward.
                    if (index == first) lv.Items[newIndex].EnsureVisible();
                } else {
                    break;
                }
            }
            lv.EndUpdate();
            lv.Focus();
            return ( lv.SelectedItems.Count > 0 ? lv.SelectedItems[0] : null );
        }

        public static Color GetItemColor(Paper paper)
        {
            // Checks run in this order: missing path, folder, pending resize 999, never shown
            // (count 0); the first match picks the colour.
            if (Exists(paper.path)) {
                if (paper.isPaper) {
                    if (paper.resize == 999) {
                        return ( Preference.color_fg_pending );
                    } else if (paper.count == 0) {
                        return ( Preference.color_fg_notdisp );
                    } else {
                        return ( Preference.color_fg_normal );
                    }
                } else {
                    return ( Preference.color_fg_folder );
                }
            } else {
                return ( Preference.color_fg_notexists );
            }
        }

        public static void ReplacePapersInfo(string oldPath, string newPath)
        {
            ReplacePaperPaths(oldPath, newPath);
            ReplaceBrowsePaths(oldPath, newPath);
        }

        public static void ReplacePaperPaths(string oldPath, string newPath)
        {
            // Every stored path equal to or under oldPath has that prefix replaced with newPath;
            // all other paths stay as they are.
            Preference.db_papers.ForEach(p => p.path = ReplacePath(p.path, oldPath, newPath));
            foreach (PaperGroup pg in Preference.pgroups) {
                for (int i = 0; i < pg.paths.Count; i++) pg.paths[i] = ReplacePath(pg.paths[i], oldPath, newPath);
            }
        }

        public static void ReplaceBrowsePaths(string oldPath, string newPath)
        {
            mWin.bHistory.ReplaceBrowseData(oldPath, newPath);
            if (Preference.homeBrowseData != null) {
                // Only a フォルダ-mode home entry keeps a path in arg, so only that mode's arg is
                // rewritten; the selected paths are rewritten in place in every mode.
                if (Preference.homeBrowseData.mode == DispMode.フォルダ) Preference.homeBrowseData.arg = ReplacePath(Preference.homeBrowseData.arg, oldPath, newPath);
                if (Preference.homeBrowseData.selects != null && Preference.homeBrowseData.selects.Length > 0) ReplaceStringArray(Preference.homeBrowseData.selects, oldPath, newPath);
            }
        }

        public static void RemoveAllPapersInfo(string path)
        {
            // Removes the path itself and everything below it from the database, the groups and
            // the history.
            Preference.db_papers.RemoveAll(p => IsUnder(p.path, path));
            foreach (PaperGroup pg in Preference.pgroups) pg.paths.RemoveAll(p => IsUnder(p, path));
            mWin.bHistory.RemoveAllBrowseData(path);
            // The home entry is dropped only when its first selected path lies under the removed
            // path.
            if (Preference.homeBrowseData != null && Preference.homeBrowseData.selects != null && Preference.homeBrowseData.selects.Length > 0 && IsUnder(Preference.homeBrowseData.selects[0], path)) Preference.homeBrowseData = null;
        }

        public static void ReplaceStringArray(string[] p, string oldPath, string newPath)
        {
            for (int i = 0; i < p.Length; i++) p[i] = ReplacePath(p[i], oldPath, newPath);
        }

        // path が dir そのものか，その下にあるか
        public static bool IsUnder(string path, string dir)
        {
            // The added separator keeps sibling names apart: C:\a\x is under C:\a, but C:\ab is
            // not. The prefix test is case-sensitive.
            return ( path == dir || path.StartsWith(dir + Path.DirectorySeparatorChar) );
        }

        // dir の下にある path の先頭の dir を neo に替える
        public static string ReplacePath(string path, string dir, string neo)
        {
            // Example: path C:\a\x.jpg, dir C:\a and neo D:\b give D:\b\x.jpg.
            return ( IsUnder(path, dir) ? neo + path.Substring(dir.Length) : path );
        }

        public static string FileErrorMessage(string path, string verb)
        {
            return ( "「" + Preference.GetDisplayRelativePath(path) + "」は" + verb );
        }

        public static int ComparePath(string x, string y)
        {
            string[] px = x.Split(Constants.PATHDELIMS), py = y.Split(Constants.PATHDELIMS);
            int lx = px.Length, ly = py.Length, min = Math.Min(lx, ly);
            bool bx, by;
            int i;
            for (int c = 0; c < min; c++) {
                bx = (c < lx - 1);
                by = (c < ly - 1);
                // When a segment is a folder in one path but the last segment of the other, the
                // folder side comes first, so a\b\c.jpg sorts before a\d.jpg.
                if (bx != by) {
                    return ( bx ? -1 : 1 );
                }
                // Otherwise segments compare in the shell's logical order, where runs of digits
                // count as numbers, so 2.jpg sorts before 10.jpg.
                i = WinAPI.StrCmpLogicalW(px[c], py[c]);
                if (i != 0) return i;
            }
            // Reached only when all compared segments match; the path with fewer segments comes
            // first.
            return ( lx.CompareTo(ly) );
        }

        public static string GetFileLengthText(long length)
        {
            if (length > 0L) {
                string[] sizeSuffix = new string[7] { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
                // The unit is the largest whole power of 1024 not above the length: 1536 bytes
                // gives i = 1 and 1.5 KB.
                int i = Convert.ToInt32(Math.Floor(Math.Log((double)length, 1024d)));
                double d = Math.Round(length / Math.Pow(1024d, i), 1);
                return string.Format("{0} {1}", d, sizeSuffix[i]);
            } else if (length == 0L) {
                return "0 B";
            } else {
                return "-";
            }
        }

        public static bool IsFolder(string path)
        {
            // GetAttributes throws when the path does not exist, so IsFolder and IsInvisible
            // expect an existing path.
            return ((File.GetAttributes(path) & FileAttributes.Directory) != 0);
        }

        public static bool IsInvisible(string path)
        {
            return ((File.GetAttributes(path) & FileAttributes.Hidden) != 0);
        }

        public static bool Exists(string path)
        {
            return ( Directory.Exists(path) || File.Exists(path) );
        }

        public static string ConvertSafeFileName(string path)
        {
            // Replaces the characters Windows forbids in file names, plus comma and semicolon,
            // with underscores, then trims and cuts the result to 64 characters.
            var s = Regex.Replace(path, @"[\\/:,;*?""<>|]", "_").Trim();
            return ( s.Length > 64 ? s.Substring(0, 64) : s );
        }

        public static bool InRootFolder(string path)
        {
            return (path.StartsWith(Preference.path_root));
        }

        public static bool StrEqu(string a, string b)
        {
            return ( string.Equals(a, b, StringComparison.CurrentCultureIgnoreCase) );
        }

        public static void EnableMoveCopy(string dst, string[] srcs, DragEventArgs e)
        {
            bool isValid = false;
            // The drop is valid when at least one source is neither directly inside dst already
            // nor a prefix of dst.
            foreach (var src in srcs) isValid |= (!StrEqu(Path.GetDirectoryName(src), dst) && !dst.StartsWith(src));
            if (isValid) {
                // Mouse buttons other than left, right and middle leave e.Effect as it was.
                switch (Control.MouseButtons) {
                case MouseButtons.Left:
                    // Only the first source decides whether the drag comes from inside the root
                    // folder; drags from inside always move.
                    if (InRootFolder(srcs[0])) {
                        e.Effect = DragDropEffects.Move;
                    } else {
                        switch (Preference.consts_drag_from_outside) {
                        case 0:
                            e.Effect = DragDropEffects.Move;
                            break;
                        case 1:
                            e.Effect = DragDropEffects.Copy;
                            break;
                        default:
                            e.Effect = DragDropEffects.All;
                            break;
                        }
                    }
                    break;
                case MouseButtons.Right:
                    e.Effect = DragDropEffects.All;  // オプション付きで
                    break;
                case MouseButtons.Middle:
                    goto case MouseButtons.Right;
                }
            } else {
                e.Effect = DragDropEffects.None;
            }
        }

        public static string FileName(string path)
        {
            return ( Path.GetFileName(path) );
        }

        public static string ParentName(string path)
        {
            return ( FileName(Path.GetDirectoryName(path)) );
        }

        public static string[] SeparatesNames(string path)
        {
            return ( new[] { Path.GetFileNameWithoutExtension(path), Path.GetExtension(path) } );
        }

        public static string CreateUniquePath(string parent, string name, string ext)
        {
            int index = 1;
            string path;
            // name is used as a format string. The first try uses index 1, and once a candidate
            // exists, {0} is appended if it is missing. Example: img and .jpg try img.jpg, then
            // img2.jpg, img3.jpg and so on.
            while (Exists(path = Path.Combine(parent, string.Format(name, index++) + ext))) {
                if (!name.Contains("{0}")) name += "{0}";
            }
            return ( path );
        }

        public static string CreateUniquePath(string parent, string name)
        {
            return ( CreateUniquePath(parent, name, string.Empty) );
        }

        public static void MoveFilesToTrash(string files)
        {
            var shf = new ShellFile.SHFILEOPSTRUCT();
            shf.hwnd = mWin.Handle;
            shf.wFunc = ShellFile.FOFunc.FO_DELETE;
            // SHFileOperation reads pFrom as null-separated paths ending in a double null, so one
            // call can take several files.
            shf.pFrom = files;
            shf.pTo = null;
            // FOF_ALLOWUNDO sends the items to the Recycle Bin instead of deleting them for good.
            shf.fFlags = ShellFile.FOFlags.FOF_ALLOWUNDO;
            shf.fAnyOperationsAborted = false;
            shf.hNameMappings = IntPtr.Zero;
            shf.lpszProgressTitle = "ファイルをゴミ箱へ移動中";
            ShellFile.SHFileOperation(ref shf);
        }

        public static void OpenFolder(string path)
        {
            try {
                System.Diagnostics.Process.Start(path);
            } catch {
                Preference.DispErrorMessageBox("「" + path + "」を開くことができません");
            }
        }

        public static void OpenParent(string path)
        {
            try {
                // explorer /select opens the parent folder with the item highlighted.
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
            } catch {
                Preference.DispErrorMessageBox("「" + path + "」の親フォルダを開くことができません");
            }
        }

        public static Image LoadImage(string path)
        {
            Image image = null;
            try {
                SpiMngx.ImagePlugin dllImage;
                // An image plugin that accepts the path takes precedence; otherwise the built-in
                // decoder is used.
                if ((dllImage = mWin.spiManager.QueryImagePlugin(path)) != null) {
                    image = dllImage.GetPicture(path);
                } else {
                    // The file is copied into memory and closed at once, so the loaded image does
                    // not keep the file open.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                        var ms = new MemoryStream(); // 画像が生きている間，ストリームも要る
                        fs.CopyTo(ms);
                        image = Image.FromStream(ms);
                    }
                }
            } catch {
                // Any failure, from the plugin or the decoder, gives the Failure resource bitmap
                // in place of the image.
                image = WPS.Properties.Resources.Failure;
            }
            return ( image );
        }

        public static string MyOpenFileDialog(string filter)
        {
            // Returns the chosen path, or null when the dialog is cancelled.
            using (var ofd = new OpenFileDialog() { Filter = filter })
                return ( ofd.ShowDialog() == DialogResult.OK ? ofd.FileName : null );
        }

        public static string MySaveFileDialog(string name, string directory, string filter)
        {
            using (var sfd = new SaveFileDialog() { FileName = name, InitialDirectory = directory, Filter = filter })
                return ( sfd.ShowDialog() == DialogResult.OK ? sfd.FileName : null );
        }
    }
}
