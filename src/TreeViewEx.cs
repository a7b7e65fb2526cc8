/*
 * A TreeView that mirrors the folder hierarchy under Preference.path_root. Each node's Name and
 * Tag hold its full path, so lookups by path go through Nodes.Find. LoadRoot rebuilds the tree on
 * a worker thread through AddTree, which marshals node creation back to the UI thread and
 * registers paper files in Preference.db_papers. Selecting a node raises DisplayFolder unless
 * Preference.block_event is set, and block_select or Preference.timerIsActive cancel the selection
 * outright. Drag-and-drop carries file-drop paths, draws its image through DragTool and highlights
 * targets through a DragTreeNodeTracker. Renames and inserts keep siblings in StrCmpLogicalW
 * natural order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace WPS
{
    public class TreeViewEx : TreeView
    {
        /// <summary>
        /// These events are invoked without a null check, so the owner must attach a handler before
        /// any action that raises one.
        /// </summary>
        public event StringEventHandler DispError;
        public event NoArgEventHandler DispTitle;
        public event NoArgEventHandler EnableControls;
        public event TaskStringEventHandler DisplayFolder;
        public event RestoreBrowseDataEventHandler Restore;
        public event String2EventHandler RenameTooltips;
        public event MoveCopyFilesEventHandler MoveCopyFiles;
        public event StringsEventHandler AfterMoveCopyFiles;
        public event NoArgEventHandler ResetBrowseHistory;
        /// <summary>
        /// WM_HSCROLL with SB_LEFT scrolls the horizontal scrollbar fully left;
        /// EnsureVisibleWithoutRightScrolling sends it.
        /// </summary>
        const int WM_HSCROLL = 0x0114;
        const int SB_LEFT = 6;
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// The popup shown when a drop allows every effect. Its Tag holds the pending DragEventArgs
        /// until an item is chosen.
        /// </summary>
        ContextMenuStrip dragMenu;
        DragTreeNodeTracker tracker;
        /// <summary>
        /// While true, OnBeforeSelect cancels every selection change, so removing a node cannot
        /// move the selection and trigger DisplayFolder.
        /// </summary>
        bool block_select;
        /// <summary>
        /// tooltip and helper stay null until Setup runs.
        /// </summary>
        public ToolTipEx tooltip;
        public ListViewToolTipHelper helper;

        public TreeViewEx()
        {
            Indent = Preference.tree_indent;

            dragMenu = ToolStripTool.CreateDragMenu(OnDragMenuClick);
            dragMenu.Closed += OnDragMenuClosed;

            tracker = new DragTreeNodeTracker(this);
            block_select = false;
        }

        public bool IsSelected
        {
            get { return SelectedNode != null; }
        }

        public void SetForeColor()
        {
            ForeColor = Preference.color_fg_folder;
        }
        public void SetBackColor()
        {
            BackColor = Preference.color_bg_tree;
        }

        public void SetFont()
        {
            Font = new System.Drawing.Font(Preference.font_name, Preference.font_size1);
        }

        public void SetupDragColor()
        {
            tracker.SetupBrush();
        }

        /// <summary>
        /// Must be called after the control has a Parent, because the tooltip is built on the
        /// parent control.
        /// </summary>
        public void Setup()
        {
            tooltip = new ToolTipEx(Parent);
            prevTree = null;
            helper = new ListViewToolTipHelper(this);
        }

        /// <summary>
        /// Drags the selected folder as a one-path FileDrop; the root folder is refused with an
        /// error. DoDragDrop blocks until the drop or cancel completes, so AfterMoveCopyFiles and
        /// ImageList_EndDrag run only after the whole drag is over.
        /// </summary>
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            /* 
             * ref. https://docs.microsoft.com/en-us/dotnet/desktop/winforms/controls/managing-complex-drag-and-drop-updates?view=netframeworkdesktop-4.8
             */
            if (IsSelected)
            {
                string path = Node2Path(SelectedNode);
                if (path != Preference.path_root)
                {
                    System.Drawing.Point pt = DragTool.CreateDragTreeImage(this);
                    if (DragTool.ImageList_BeginDrag(DragTool.DragImageList.Handle, 0, pt.X, pt.Y))
                    {
                        Preference.drop_done = false;

                        string[] srcs = new string[] { path };
                        DataObject dataobj = new();
                        dataobj.SetData(DataFormats.FileDrop, srcs);
                        DoDragDrop(dataobj,
                            DragDropEffects.Copy | DragDropEffects.Move);

                        AfterMoveCopyFiles(srcs);

                        DragTool.ImageList_EndDrag();
                    }
                    else
                    {
                        DispError("ドラッグを開始できません");
                    }
                }
                else
                {
                    DispError("ルートフォルダは移動できません");
                }
            }
        }

        /// <summary>
        /// Only file-drop data is accepted, and it is offered every effect the source allows.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            DragTool.ImageDragEnter();
            drgevent.Effect = drgevent.Data.GetDataPresent(DataFormats.FileDrop) ?
                drgevent.AllowedEffect : DragDropEffects.None;
        }

        /// <summary>
        /// When no node is under the cursor, the effect is cleared and the highlight reset. When
        /// tracker.IsOtherTree holds for the hovered node and point, Utility.EnableMoveCopy sets
        /// the effect from that folder and the dragged paths, and the tracker moves its highlight.
        /// Otherwise the effect set on an earlier pass stays in place.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            DragTool.ImageDragMove();

            if (drgevent.Data.GetDataPresent(DataFormats.FileDrop))
            {
                TreeNode theTree = tracker.GetTargetTree(drgevent, out System.Drawing.Point p);
                if (theTree == null)
                {
                    drgevent.Effect = DragDropEffects.None;
                    tracker.DoResetTracking();
                    tracker.InitPrevTree();
                }
                else if (tracker.IsOtherTree(theTree, p))
                {
                    Utility.EnableMoveCopy(Node2Path(theTree),
                        (string[])drgevent.Data.GetData(DataFormats.FileDrop, false),
                        drgevent);
                    tracker.UpdateTracking(theTree);
                }
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            tracker.StopTracking();
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
            DragTool.ImageDragMove();
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// The drop may come from another window, so the form is brought to the front first. An
        /// effect of All means the choice is ambiguous: the menu is shown at the drop point, and
        /// autoFocus is turned off so OnMouseHover does not pull focus from it. Any other effect
        /// copies or moves the dropped paths into the target folder.
        /// </summary>
        protected override async void OnDragDrop(DragEventArgs drgevent)
        {
            tracker.StopTracking();
            DragTool.ImageDragLeave();

            if (drgevent.Data.GetDataPresent(DataFormats.FileDrop))
            {
                _ = WinAPI.SetForegroundWindow(FindForm().Handle);
                TreeNode theTree = tracker.GetTargetTree(drgevent, out System.Drawing.Point p);
                if (drgevent.Effect == DragDropEffects.All)
                {
                    Preference.autoFocus = false;
                    dragMenu.Tag = drgevent;
                    dragMenu.Show(this, p);
                }
                else
                {
                    string dst = Node2Path(theTree);
                    string[] srcs = (string[])drgevent.Data.GetData(DataFormats.FileDrop, false);
                    if (srcs != null && srcs.Length > 0) await MoveCopyFiles(dst, srcs, drgevent.Effect);
                }
            }
        }

        /// <summary>
        /// A menu item with a Tag carries the chosen DragDropEffects. Setting it on the stored
        /// event and re-entering OnDragDrop takes the non-All branch, so the files are moved or
        /// copied. An item with no Tag acts as a cancel. OnDragDrop is async void, so dragMenu.Tag
        /// is cleared as soon as that call reaches its first await.
        /// </summary>
        private void OnDragMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menu_item = (ToolStripMenuItem)sender;
            if (menu_item.Tag != null)
            {
                DragEventArgs drgevent = (DragEventArgs)dragMenu.Tag;
                drgevent.Effect = (DragDropEffects)menu_item.Tag;
                OnDragDrop(drgevent);
                dragMenu.Tag = null;
            }
            else
            {
                tracker.StopTracking();
            }
        }

        /// <summary>
        /// Closing by Escape or by clicking elsewhere stops the highlight; an item click is handled
        /// in OnDragMenuClick instead.
        /// </summary>
        private void OnDragMenuClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked) tracker.StopTracking();
        }


        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            if (Preference.timerIsActive || block_select)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The node expands on selection. A folder that no longer exists on disk ends the
        /// application through Preference.ErrorExit.
        /// </summary>
        protected async override void OnAfterSelect(TreeViewEventArgs e)
        {
            if (e.Node != null && e.Node.Tag != null)
            {
                string path = Node2Path(e.Node);
                if (Directory.Exists(path))
                {
                    e.Node.Expand();
                    if(!Preference.block_event) await DisplayFolder(path);
                }
                else
                {
                    Preference.ErrorExit("該当するフォルダが見つからないので強制終了します");
                }
            }
        }

        /// <summary>
        /// Open and closed folder icons swap on expand and collapse, but the root keeps its own
        /// icon.
        /// </summary>
        protected override void OnAfterExpand(TreeViewEventArgs e)
        {
            if (e.Node.ImageIndex != (int)IconType16B.Root) e.Node.SelectedImageIndex = e.Node.ImageIndex = (int)IconType16B.FolderOpen;
        }

        protected override void OnAfterCollapse(TreeViewEventArgs e)
        {
            if (e.Node.ImageIndex != (int)IconType16B.Root) e.Node.SelectedImageIndex = e.Node.ImageIndex = (int)IconType16B.FolderClose;
        }

        /// <summary>
        /// CancelEdit is always set, so the control never applies the typed label itself. The text
        /// changes only after Directory.Move succeeds. A null or empty label means the edit was
        /// abandoned. For example, old C:\a\b with label c gives C:\a\c. The root path, the current
        /// browse arguments and selections, and the paper records are rewritten before the subtree
        /// is renamed and re-sorted.
        /// </summary>
        protected override void OnAfterLabelEdit(NodeLabelEditEventArgs e)
        {
            e.CancelEdit = true;
            LabelEdit = false;
            Preference.autoFocus = true;
            tooltip.Enable = true;
            if (e.Label != null && e.Label.Length > 0)
            {
                string old = Node2Path(e.Node);
                string neo = Path.Combine(Path.GetDirectoryName(old), e.Label);
                if (neo != old)
                {
                    if (Utility.Exists(neo))
                    {
                        DispError(Utility.FileErrorMessage(neo, "既に存在します"));
                    }
                    else
                    {
                        try { Directory.Move(old, neo); }
                        catch { DispError(Utility.FileErrorMessage(old, "リネームできません")); return; }
                        if (old == Preference.path_root) Preference.path_root = neo;
                        Preference.nowBrowseData.arg = Utility.ReplacePath(Preference.nowBrowseData.arg, old, neo);
                        Utility.ReplaceStringArray(Preference.nowBrowseData.selects, old, neo);
                        Utility.ReplacePapersInfo(old, neo);
                        e.Node.Text = e.Label;
                        RenameTree(e.Node, old, neo);
                        ReorderTree(e.Node);

                        RenameTooltips(old, neo);
                        DispTitle();
                        Focus();
                    }
                }
            }
        }

        /// <summary>
        /// The tooltip is hidden and disabled while editing; OnAfterLabelEdit enables it again.
        /// </summary>
        public void StartEdit()
        {
            if (IsSelected)
            {
                Preference.autoFocus = false;
                tooltip.HideToolTip();
                tooltip.Enable = false;
                LabelEdit = true;
                SelectedNode.BeginEdit();
            }
        }

        protected override void OnMouseHover(EventArgs e)
        {
            if (Preference.autoFocus) Focus();
        }

        /* ツールチップ */

        TreeNode prevTree;

        /// <summary>
        /// Entry 0 of tooltip_enables controls this tree's tooltip. The tip is redrawn only when
        /// the cursor reaches a different node, and moving onto empty space hides it.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (Preference.tooltip_enables[0])
            {
                TreeNode cursorTree = GetNodeAt(e.Location);

                if (cursorTree == prevTree) return;

                if (cursorTree != null && cursorTree != prevTree)
                {
                    tooltip.ShowToolTip(e.Location, Utility.GetToolTipExContents(
                        Preference.GetDisplayRelativePath(Node2Path(cursorTree))));
                }
                else
                {
                    tooltip.HideToolTip();
                }

                prevTree = cursorTree;
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (Preference.tooltip_enables[0])
            {
                tooltip.HideToolTip();
                prevTree = null;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (Preference.tooltip_enables[0]&&(tooltip != null)) tooltip.HideToolTip();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            EnableControls();
        }

        /* ツリー操作 */

        public void StoreExpandedTrees()
        {
            // Collects the paths of expanded nodes depth-first, so RestoreExpandedTrees can find
            // them again by path after LoadRoot rebuilds every node.
            Preference.folder_tree_expanded.Clear();
            StoreExpandedTrees(Nodes);
        }
        private void StoreExpandedTrees(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.IsExpanded) Preference.folder_tree_expanded.Add((string)node.Tag);
                StoreExpandedTrees(node.Nodes);
            }
        }

        public void RestoreExpandedTrees()
        {
            if (Preference.folder_tree_expanded.Count > 0)
            {
                TreeNode tree;
                // Paths that no longer exist are skipped. The list is cleared afterwards, so a
                // stored state is applied once.
                foreach (string path in Preference.folder_tree_expanded)
                if ((tree = FindTree(path)) != null) tree.Expand();
                Preference.folder_tree_expanded.Clear();
            }
        }

        /// <summary>
        /// Selection events are blocked during the rebuild so that DisplayFolder does not fire for
        /// a half-built tree. Records of paper files that are gone are dropped before the scan adds
        /// new ones. Nodes[0] is the root that AddTree always creates; it is expanded unless the
        /// browse mode is フォルダ, in which case Restore picks the folder. The result comes from
        /// Restore.
        /// </summary>
        public async Task<bool> LoadRoot()
        {
            Preference.block_event = true;

            /* 存在しないくなった論文ファイルはDBから削除 */
            Preference.db_papers.RemoveAll(p => !File.Exists(p.path));

            BeginUpdate();
            Nodes.Clear();
            await Task.Run(() => { AddTree(Nodes, Preference.path_root, false); });
            EndUpdate();

            Nodes[0].NodeFont = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold);
            Nodes[0].SelectedImageIndex = Nodes[0].ImageIndex = (int)IconType16B.Root;
            if (Preference.nowBrowseData.mode != DispMode.フォルダ) Nodes[0].Expand();

            Preference.block_event = false;

            ResetBrowseHistory();
            return await Restore(Preference.nowBrowseData);
        }

        /// <summary>
        /// Node creation is marshalled to the UI thread with Invoke, while directory listing runs
        /// on the calling thread. Only the first level uses insert; subfolders are appended because
        /// they are already sorted. Subfolder paths of 260 characters or more and invisible folders
        /// are skipped.
        /// </summary>
        public void AddTree(TreeNodeCollection nodes, string path, bool insert)
        {
            TreeNode theTree = null;
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    theTree = InsertOrAddTree(nodes, path, insert);
                }));
            }
            else
            {
                theTree = InsertOrAddTree(nodes, path, insert);
            }

            theTree.ToolTipText = Preference.GetDisplayRelativePath(path);

            /* 論文ファイルの登録 */
            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                if (Utility.HasPaperExt(file) && !Preference.db_papers.Exists(p => p.path == file)) Preference.db_papers.Add(new Paper(file));
            }

            /* サブフォルダ */
            string[] dirs = Directory.GetDirectories(path);
            // StrCmpLogicalW compares digit runs as numbers, so "2" sorts before "10".
            if (dirs.Length > 1) Array.Sort(dirs, (x, y) => WinAPI.StrCmpLogicalW(x, y));
            foreach (string dir in dirs)
            {
				if (dir.Length >= 260 || Utility.IsInvisible(dir)) {
					continue;
				}
                AddTree(theTree.Nodes, dir, false);
            }
        }

        /// <summary>
        /// The full path is used as the node key and tag, and the file name as its text. Image
        /// index 1 is the initial icon.
        /// </summary>
        private TreeNode InsertOrAddTree(TreeNodeCollection nodes, string path, bool insert)
        {
            TreeNode theTree;
            string name = Path.GetFileName(path);
            if (insert)
            {
                theTree = nodes.Insert(GetInsertIndex(nodes, name), path, name, 1);
            }
            else
            {
                theTree = nodes.Add(path, name, 1);
            }
            theTree.Tag = path;
            return theTree;
        }

        /// <summary>
        /// Returns the index of the first sibling whose text compares greater. For siblings "a1"
        /// and "a3", "a2" gives 1. If no sibling compares greater, the result is Count, which
        /// appends.
        /// </summary>
        private int GetInsertIndex(TreeNodeCollection nodes, string text)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (WinAPI.StrCmpLogicalW(text, nodes[i].Text) < 0) return i;
            }
            return nodes.Count;
        }

        /// <summary>
        /// Inserts a newly created folder under an existing node at its sorted position, then
        /// expands and reveals the parent. An unknown parent is ignored.
        /// </summary>
        public void AddTree(string parent, string path)
        {
            TreeNode node = FindTree(parent);
            if (node != null)
            {
                AddTree(node.Nodes, path, true);
                node.Expand();
                EnsureVisibleWithoutRightScrolling(node);
            }
        }

        /// <summary>
        /// Used when a folder disappears by other means; block_select keeps the removal from
        /// changing the displayed folder.
        /// </summary>
        public void RemoveTree(string path)
        {
            TreeNode node = FindTree(path);
            if (node != null)
            {
                block_select = true;
                node.Remove();
                block_select = false;
            }
        }

        /// <summary>
        /// Sends the selected folder, with a trailing NUL appended to its path, to the trash. It
        /// then drops the node and its paper records. The root and folders missing on disk are
        /// reported instead.
        /// </summary>
        public bool RemoveTree()
        {
            bool result = false;
            if (IsSelected)
            {
                string path = Node2Path(SelectedNode);
                if (path == Preference.path_root)
                {
                    DispError("ルートフォルダは削除できません");
                }
                else if (Directory.Exists(path))
                {
                    Utility.MoveFilesToTrash(path + '\0');
                    SelectedNode.Remove();
                    Utility.RemoveAllPapersInfo(path);
                    result = true;
                }
                else
                {
                    DispError(@"「" + path + "」の実体が見つかりません");
                }
            }
            return result;
        }

        /// <summary>
        /// CopyName copies the last path segment, CopyTitle copies it without its extension, and
        /// every other command copies the full path.
        /// </summary>
        public bool CopyTree(CommandType inType)
        {
            bool result = false;
            if (IsSelected)
            {
                string path = Node2Path(SelectedNode);
                switch (inType)
                {
                    case CommandType.CopyName:
                        Clipboard.SetDataObject(Path.GetFileName(path));
                        break;
                    case CommandType.CopyTitle:
                        Clipboard.SetDataObject(Path.GetFileNameWithoutExtension(path));
                        break;
                    default:
                        Clipboard.SetDataObject(path);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Applies a rename made elsewhere, such as a move, to the node found by its old path.
        /// </summary>
        public void RenameTree(string oldPath, string newPath)
        {
            TreeNode node = FindTree(oldPath);
            if (node != null)
            {
                node.Text = Utility.FileName(newPath);
                RenameTree(node, oldPath, newPath);
                ReorderTree(node);
            }
        }

        /// <summary>
        /// The old prefix is replaced in Name and Tag for the node and every descendant, so
        /// FindTree and Node2Path stay consistent. For example, renaming C:\x to C:\y turns child
        /// C:\x\z into C:\y\z.
        /// </summary>
        private void RenameTree(TreeNode node, string oldPath, string newPath)
        {
            node.Tag = node.Name = node.Name.Replace(oldPath, newPath);
            foreach (TreeNode child in node.Nodes) RenameTree(child, oldPath, newPath);
        }

        /// <summary>
        /// The node is removed before the index is computed, so it is never compared against
        /// itself.
        /// </summary>
        private void ReorderTree(TreeNode node)
        {
            string text = node.Text;
            TreeNodeCollection parentNodes = node.Parent != null ? node.Parent.Nodes : Nodes;
            node.Remove();
            int newIndex = GetInsertIndex(parentNodes, text);
            parentNodes.Insert(newIndex, node);
            EnsureVisibleWithoutRightScrolling(node);
        }

        /// <summary>
        /// Only the immediate children of the selected node are returned, and an empty list when
        /// nothing is selected.
        /// </summary>
        public List<string> GetSubFolderPaths()
        {
            List<string> folders = new();
            if (IsSelected)
            {
                foreach (TreeNode node in SelectedNode.Nodes)
                    folders.Add(Node2Path(node));
            }
            return folders;
        }

        /// <summary>
        /// Searches all levels by key, which is the full path, and returns the first match or null.
        /// </summary>
        private TreeNode FindTree(string path)
        {
            TreeNode[] nodes = Nodes.Find(path, true);
            return (nodes != null && nodes.Length > 0) ? nodes[0] : null;
        }

        public void BlockSelectTree(bool b)
        {
            block_select = b;
        }

        /// <summary>
        /// A null path clears the selection and counts as success. An empty or unknown path falls
        /// back to the root with a message and returns false. If the root itself is missing, the
        /// application exits, so the fallback recurses at most once.
        /// </summary>
        public bool SelectTree(string path)
        {
            bool result = true;
            if (path != null)
            {
                TreeNode node;
                if (path.Length > 0 && (node = FindTree(path)) != null)
                {
                    SelectedNode = node;
                    EnsureVisibleWithoutRightScrolling(SelectedNode);
                }
                else
                {
                    if (path != Preference.path_root)
                    {
                        SelectTree(Preference.path_root);
                        Preference.DispErrorMessageBox(@"「" + Preference.GetDisplayRelativePath(path)
                            + "」が存在しないのでルートフォルダに遷移します");
                    }
                    else
                    {
                        Preference.ErrorExit(@"ルートフォルダが見つからないので強制終了します");
                    }
                    result = false;
                }
            }
            else
            {
                SelectedNode = null;
            }

            return result;
        }

        /*
         * OnAfterSelect 関数を動作させないで SelectTree 関数を動作させる
         */
        public bool SelectTreeWithout(string path)
        {
            // OnAfterSelect runs synchronously inside the SelectedNode assignment, so the flag is
            // still set when it checks.
            Preference.block_event = true;
            bool result = SelectTree(path);
            Preference.block_event = false;
            return result;
        }

        private string Node2Path(TreeNode node)
        {
            return (string)node.Tag;
        }

        public void ExpandAllTree()
        {
            // BeginUpdate and EndUpdate suppress redrawing while every node expands.
            BeginUpdate();
            ExpandAll();
            if (SelectedNode != null) EnsureVisibleWithoutRightScrolling(SelectedNode);
            EndUpdate();
        }

        /// <summary>
        /// Collapses everything with selection events blocked. In フォルダ mode the current folder is
        /// then re-selected, and EnsureVisible expands its ancestors again. Otherwise only the root
        /// is reopened.
        /// </summary>
        public void CollapseOtherTree()
        {
            BeginUpdate();
            Preference.block_event = true;
            CollapseAll();
            Preference.block_event = false;
            if (Preference.nowBrowseData.mode == DispMode.フォルダ && SelectedNode != null)
            {
                SelectTreeWithout(Preference.nowBrowseData.arg);
            }
            else if (Nodes.Count > 0)
            {
                Nodes[0].Expand();
            }
            EndUpdate();
        }

        public void ExpandCollapseLowerTree(bool expand)
        {
            if (SelectedNode != null)
            {
                BeginUpdate();
                ExpandCollapseLowerTree(SelectedNode, expand);
                EnsureVisibleWithoutRightScrolling(SelectedNode);
                EndUpdate();
            }
        }

        /// <summary>
        /// Applies the same expand or collapse to the node and every descendant, depth-first.
        /// </summary>
        private void ExpandCollapseLowerTree(TreeNode inTree, bool expand)
        {
            if (expand)
            {
                inTree.Expand();
            }
            else
            {
                inTree.Collapse();
            }

            foreach (TreeNode childTree in inTree.Nodes)
            {
                ExpandCollapseLowerTree(childTree, expand);
            }
        }

        /// <summary>
        /// EnsureVisible may scroll right to show a deep node; the scroll message then moves the
        /// view fully left again.
        /// </summary>
        public void EnsureVisibleWithoutRightScrolling(TreeNode node)
        {
            node.EnsureVisible();
            _ = SendMessage(Handle, WM_HSCROLL, SB_LEFT, 0);
        }
    }
}
