/*
 * Provides a virtual-mode ListView whose rows are held in the items list, with a Paper object in
 * each row's Tag, shown either as a details grid or as owner-drawn large thumbnails. The Display*
 * methods collect Paper lists for a folder, a group, history, not-yet-shown, pending or search
 * results and pass them to DisplayPapers, which records browse history, rebuilds items, sorts, and
 * restores the selection through SelectListItem. Thumbnails are cached by path in dict, filled in
 * the background by CreateCache and on demand by GetLargeIconImage, with dictLock guarding each
 * check-then-add. Drag and drop and MoveCopyFiles move or copy files and folders and then refresh
 * the list. Search text is parsed into OR-groups of AND-terms that IsMatch evaluates. Most events
 * are raised without a null check, so the host has to subscribe before these paths run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using WPS.Properties;
using File = System.IO.File;
using Path = System.IO.Path;

namespace WPS
{
    public class ListViewEx : ListView
    {
        /// <summary>
        /// Option letters accepted after an "@" in search terms; InsertOption builds its option
        /// pattern from them, and CreateRegex accepts these plus 'e'.
        /// </summary>
        private const string SRCHOPTION = "rnwqismb";

        /// <summary>
        /// Drawn instead of a thumbnail for folder rows in the owner-drawn view; the constructor
        /// sets it from the resources.
        /// </summary>
        private Image folderIcon;
        /// <summary>
        /// Inline editor for the Name, Origin and Count columns; it stays hidden until StartEdit,
        /// and AfterEdit applies what was typed.
        /// </summary>
        private RenameTextBox rtb;
        /// <summary>
        /// The row that last drove the preview; SelectListItem skips the preview work when asked to
        /// select this same object again, which is why display methods replace it with a blank item
        /// before reselecting.
        /// </summary>
        public ListViewItem selectedItem;
        /// <summary>
        /// Backing store for virtual mode: OnRetrieveVirtualItem reads rows from here by index, so
        /// VirtualListSize must be set to items.Count after every add, remove or replacement.
        /// </summary>
        public List<ListViewItem> items = new List<ListViewItem>();

        /// <summary>
        /// Holds the current sort column and order; every items.Sort call goes through its Compare,
        /// and the header arrows are set from its state.
        /// </summary>
        public ListViewItemComparer sorter;
        /// <summary>
        /// Thumbnail cache keyed by file path, read by the painting code and written by the
        /// CreateCache worker; dictLock wraps each check-then-add so only one image is stored per
        /// path.
        /// </summary>
        private IDictionary<string, Image> dict = new System.Collections.Concurrent.ConcurrentDictionary<string, Image>(); // 裏のスレッドも読み書きする
        private object dictLock = new object();

        /// <summary>
        /// Popup shown when a drop arrives with the All effect; its Tag carries the pending
        /// DragEventArgs until the user picks an effect.
        /// </summary>
        private ContextMenuStrip dragMenu;
        private DragListItemTracker tracker;
        /// <summary>
        /// Click count from the last mouse-down; OnMouseUp reads it to tell single clicks (select)
        /// from double clicks (open).
        /// </summary>
        private int clicks;
        /// <summary>
        /// Snapshot of the selection taken at mouse-down when the pressed row was already selected,
        /// so OnItemDrag can restore a multi-selection that the press collapsed.
        /// </summary>
        private int[] dragSelects;

        /// <summary>
        /// Background thumbnail prefetch started by CreateCache and cancelled through cts when
        /// DisplayPapers loads a new list.
        /// </summary>
        private Task task;
        private CancellationTokenSource cts;

        /// <summary>
        /// Caption layout for the owner-drawn view: centered horizontally, top-aligned, no
        /// trimming.
        /// </summary>
        private StringFormat sFormat;
        /// <summary>
        /// Caption font used only by OnDrawItem, built from font_size2 in SetFont.
        /// </summary>
        public Font sFont;
        public ToolTipEx tooltip;
        public ListViewToolTipHelper helper;
        /// <summary>
        /// Last row and column that got a tooltip, so OnMouseMove only changes the tooltip when the
        /// pointer crosses into another row or column; -1 means no column.
        /// </summary>
        private ListViewItem prevItem;
        private int prevColumn;

        // 大きいアイコンの周りに ListView が足す間隔（Windows．Mono はアイコンの幅+4，高さ+ラベル分しか足さない）
        private static readonly int ADJX = Type.GetType("Mono.Runtime") == null ? 68 : 4;
        /// <summary>
        /// ADJX and ADJY are subtracted from the ImageList size in CreateLargeIconList so that,
        /// once the ListView adds its own spacing, each cell comes out at the size OnDrawItem
        /// paints.
        /// </summary>
        private static readonly int ADJY = Type.GetType("Mono.Runtime") == null ? 27 : 19;

        /// <summary>
        /// OFFX and OFFY place the thumbnail square inside an item's bounds, and OFFC is the gap
        /// between the thumbnail bottom and the caption; OnDrawItem and CreateNewFolderItem use the
        /// same arithmetic.
        /// </summary>
        public const int OFFX = 5;
        public const int OFFY = 5;
        public const int OFFC = 3;

        //Internal Method -> Event
        public event CommandEventHandler DoCommand;

        /// <summary>
        /// Raised from SelectListItem while the selection changes, to clear the picture box, push
        /// the paper's layout and resize indexes to other controls, and show or clear the preview;
        /// DispPreview may throw, and SelectListItem catches that.
        /// </summary>
        public event NoArgEventHandler ClearPictureBox;
        public event IntegerEventHandler SetLayoutIndex;
        public event IntegerEventHandler SetResizeIndex;
        public event PaperEventHandler DispPreview;

        public event NoArgEventHandler ClearPreview;

        //Event
        public event StringEventHandler DispMessage;
        public event StringEventHandler DispError;
        public event NoArgEventHandler DispTitle;
        public event NoArgEventHandler DispCount;
        public event NoArgEventHandler EnableControls;
        /// <summary>
        /// Returns the folder paths already in the tree; DisplayFolder checks against it so AddTree
        /// is called only for folders not yet present.
        /// </summary>
        public event RetListStringEventHandler GetSubFolderPaths;
        /// <summary>
        /// SelectTreeWithout returns whether the node could be selected, which Restore relies on;
        /// non-folder modes call it with null to leave the tree in its plain state.
        /// </summary>
        public event SelectTreeEventHandler SelectTree;
        public event SelectTreeEventHandler SelectTreeWithout;
        public event NoArgEventHandler TreeViewBeginUpdate;
        public event NoArgEventHandler TreeViewEndUpdate;
        /// <summary>
        /// The only event here that is null-checked, and only through BlockSelectTree.
        /// </summary>
        public event BooleanEventHandler _BlockSelectTree;
        public event String2EventHandler AddTree;
        public event StringEventHandler RemoveTree;
        public event String2EventHandler RenameTree;
        /// <summary>
        /// Given the current browse data (with its selection just updated) and the next one, so
        /// history can restore both the place and the selection.
        /// </summary>
        public event BrowseData2EventHandler PushBrowseHistory;
        public event BooleanEventHandler ChangeListStyleIcon;
        public event PaperEventHandler UpdateSynthesisPreview;
        public event PaperEventHandler UpdateGroupPreview;
        public event RetBooleanEventHandler IsShownPaper;

        /// <summary>
        /// Virtual mode is turned on here so rows come from items; owner drawing is switched on
        /// later by ChangeListStyle. The tooltip and helper are not created here, so Setup must run
        /// before the mouse, drag or edit handlers that use the tooltip.
        /// </summary>
        public ListViewEx() : base()
        {
            this.DoubleBuffered = true;

            VirtualMode = true;
            sorter = new ListViewItemComparer();
            dragMenu = ToolStripTool.CreateDragMenu(OnDragMenuClick);
            dragMenu.Closed += OnDragMenuClosed;
            tracker = new DragListItemTracker(this, true);
            rtb = new RenameTextBox(this);
            rtb.Hide();

            items = new List<ListViewItem>();
            dict = new System.Collections.Concurrent.ConcurrentDictionary<string, Image>();
            dictLock = new object();

            sFormat = new StringFormat();
            sFormat.Alignment = StringAlignment.Center;
            sFormat.LineAlignment = StringAlignment.Near;
            sFormat.Trimming = StringTrimming.None;

            folderIcon = Resources.folder;
        }

        //==== 色処理 ===============================================================================
        public void SetForeColor()
        {
            // Recolours every row from its Paper; an empty list does nothing.
            if (items.Count > 0)
            {
                Paper paper;
                foreach (ListViewItem item in items) 
                {
                    paper = Item2Paper(item);
                    item.ForeColor = Utility.GetItemColor(paper);
                }
            }
        }

        public void SetBackColor()
        {
            // A mode not listed in the switch leaves the background as it was.
            switch (Preference.nowBrowseData.mode)
            {
                case DispMode.フォルダ: this.BackColor = Preference.color_bg_folder; break;
                case DispMode.グループ: this.BackColor = Preference.color_bg_group; break;
                case DispMode.履歴: this.BackColor = Preference.color_bg_history; break;
                case DispMode.未表示: this.BackColor = Preference.color_bg_notdisp; break;
                case DispMode.未確定: this.BackColor = Preference.color_bg_pending; break;
                case DispMode.検索: this.BackColor = Preference.color_bg_search; break;
            }
        }

        public void SetFont()
        {
            // Font sets the details-view text; sFont is only for captions painted in the
            // large-icon view.
            this.Font = new Font(Preference.font_name, Preference.font_size1);
            sFont = new Font(Preference.font_name, Preference.font_size2);
        }

        public void SetupDragColor()
        {
            tracker.SetupBrush();
        }

        /// <summary>
        /// Builds the large-icon ImageList first, then the tooltip objects that the mouse handlers
        /// and StartEdit use without a null check.
        /// </summary>
        public void Setup()
        {
            //リストビュークラスのプロパティ初期化
            CreateLargeIconList();

            tooltip = new ToolTipEx(this);
            prevItem = null;
            prevColumn = -1;
            helper = new ListViewToolTipHelper(this);
        }

        public void CreateLargeIconList()
        {
            ImageList imageList = new ImageList();
            // The ImageList only sizes the cells, since OnDrawItem paints everything. Example on
            // Windows with list_tb_image 128 and list_tb_caption 30: width 128+10-68=70 and height
            // 128+10+3+30-27=144, so with the 68 and 27 the control adds, a cell is 138 by 171
            // pixels.
            imageList.ImageSize = new System.Drawing.Size(Preference.list_tb_image + 10 - ADJX, Preference.list_tb_image + 10 + OFFC + Preference.list_tb_caption - ADJY);
            LargeImageList = imageList;
            // Cached thumbnails were made at the old list_tb_image size, so they are dropped and
            // rebuilt at the new size.
            dict.Clear();
        }

        /// <summary>
        /// true selects the plain details grid; false selects the owner-drawn large-icon view and
        /// starts the thumbnail prefetch for the rows already loaded. ChangeListStyleIcon is raised
        /// first so the toolbar state follows.
        /// </summary>
        public void ChangeListStyle(bool b)
        {
            ChangeListStyleIcon(b);

            if (b)
            {
                OwnerDraw = false;
                View = View.Details;
            }
            else
            {
                OwnerDraw = true;
                View = View.LargeIcon;
                CreateCache();
            }
            // Switching views can scroll, so the current row is brought back into view.
            if (IsSelected && selectedItem != null) selectedItem.EnsureVisible();
        }



        //============================================================================================
        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            // Header clicks are ignored while timerIsActive; otherwise RelativeSort sorts by the
            // clicked column and updates the header arrows.
            if (!Preference.timerIsActive) RelativeSort(e.Column);
        }

        //==== D&D処理 ===============================================================================
        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            //Monoはマウスダウンで選択を1つにするので、押した時の選択に戻す
            if (dragSelects != null && Array.IndexOf(dragSelects, ((ListViewItem)e.Item).Index) >= 0)
                foreach (int index in dragSelects) SelectedIndices.Add(index);
            // Nothing is dragged without a selection, for example after the restore above found
            // the pressed row unselected.
            if(IsSelected)
            {
                // Details view builds the drag image from the list rows; large-icon view uses the
                // first selected row's thumbnail with the selection count as a label. A negative
                // offset.X means no image was made, and the else branch reports an error.
                Point offset = View == View.Details 
                    ? DragTool.CreateDragListImage(this, items)
                    : DragTool.CreateDragListImage(GetLargeIconImage(items[SelectedIndices[0]]), Preference.list_tb_image, SelectedIndices.Count.ToString(), this.Font);
                if (offset.X >= 0 && DragTool.ImageList_BeginDrag(DragTool.DragImageList.Handle, 0, offset.X, offset.Y))
                {
                    // drop_done stays false unless a drop on this control finishes MoveCopyFiles,
                    // which lets AfterMoveCopyFiles detect that another application moved the
                    // files.
                    Preference.drop_done = false;
                    List<string> paths = new List<string>();
                    ListViewItem item;
                    DataObject dobj;
                    foreach (int index in SelectedIndices)
                    {
                        item = items[index];
                        paths.Add(Item2Paper(item).path);
                    }
                    dobj = new DataObject();
                    dobj.SetData(DataFormats.FileDrop, paths.ToArray());

                    // DoDragDrop blocks until the drop ends, so the lines after it run only once
                    // the target has finished.
                    DoDragDrop(dobj, DragDropEffects.Copy | DragDropEffects.Move);

                    // Cleans up rows whose files vanished because the drop target moved them.
                    AfterMoveCopyFiles(paths.ToArray());

                    DragTool.ImageList_EndDrag();
                }
                else
                {
                    DispError("ドラッグを開始できません");
                }
            }
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            DragTool.ImageDragEnter();

            // Only file drops are accepted, and only while a folder is shown, because the drop
            // target is always a folder path.
            drgevent.Effect = Preference.nowBrowseData.mode != DispMode.フォルダ || !drgevent.Data.GetDataPresent(DataFormats.FileDrop)
                    ? DragDropEffects.None
                    : drgevent.AllowedEffect;

        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            DragTool.ImageDragMove();

            // Over empty space the shown folder is the target and row highlighting is reset; over
            // a folder row that folder becomes the target, over a paper row the shown folder does.
            // The highlight is updated only when the pointer reaches a different row.
            if(Preference.nowBrowseData.mode == DispMode.フォルダ && drgevent.Data.GetDataPresent(DataFormats.FileDrop))
            {
                Point p;
                ListViewItem dstItem = tracker.GetTargetListItem(drgevent, out p);

                if (dstItem == null)
                {
                    Utility.EnableMoveCopy(Preference.nowBrowseData.arg, (string[])drgevent.Data.GetData(DataFormats.FileDrop, false), drgevent);
                    tracker.DoResetTracking();
                    tracker.InitPrevItem();
                }
                else if (tracker.IsOtherListItem(dstItem, p))
                {
                    Paper paper = Item2Paper(dstItem);
                    Utility.EnableMoveCopy((paper.isPaper ? Preference.nowBrowseData.arg : paper.path), (string[])drgevent.Data.GetData(DataFormats.FileDrop, false), drgevent);
                    tracker.UpdateTracking(dstItem);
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
        /// Runs as async void, so it returns to its caller at the first await; OnDragMenuClick
        /// relies on that when it re-enters with a chosen effect.
        /// </summary>
        protected override async void OnDragDrop(DragEventArgs drgevent)
        {
            tracker.StopTracking();
            DragTool.ImageDragLeave();

            if (drgevent.Data.GetDataPresent(DataFormats.FileDrop))
            {
                WinAPI.SetForegroundWindow(FindForm().Handle);

                Point p;
                ListViewItem dstItem = tracker.GetTargetListItem(drgevent, out p);

                // With the All effect the user picks move or copy from dragMenu at the drop point;
                // the event args wait in its Tag, and autoFocus is cleared so hovering does not
                // pull focus while the menu is open.
                if (drgevent.Effect == DragDropEffects.All)
                {
                    Preference.autoFocus = false;
                    dragMenu.Tag = drgevent;
                    dragMenu.Show(this, p);
                }
                else
                {
                    Paper paper = dstItem != null ? Item2Paper(dstItem) : null;
                    // A drop on a folder row targets that folder; a drop on a paper row or on
                    // empty space targets the folder being shown.
                    string dst = paper != null && !paper.isPaper ? paper.path : Preference.nowBrowseData.arg;
                    string[] srcs = (string[])drgevent.Data.GetData(DataFormats.FileDrop, false);

                    // A null or empty file list does nothing.
                    if (srcs != null && srcs.Length > 0) await MoveCopyFiles(dst, srcs, drgevent.Effect);
                }
            }
        }

        /// <summary>
        /// Menu items that carry a DragDropEffects value in their Tag re-run OnDragDrop with that
        /// effect, which no longer equals All and so goes straight to MoveCopyFiles; a Tag-less
        /// item just ends the highlight tracking.
        /// </summary>
        private void OnDragMenuClick(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            if (item.Tag != null)
            {
                DragEventArgs eDE = (DragEventArgs)dragMenu.Tag;
                eDE.Effect = (DragDropEffects)item.Tag;
                OnDragDrop(eDE);
                dragMenu.Tag = null;
            }
            else
            {
                tracker.StopTracking();
            }
        }

        private void OnDragMenuClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            // Clicking an item is handled by OnDragMenuClick; any other way of closing the menu
            // abandons the drop and ends the highlight.
            if (e.CloseReason != ToolStripDropDownCloseReason.ItemClicked) tracker.StopTracking();
        }

        /// <summary>
        /// Works in three passes: build one MoveCopyParameter per folder or paper-extension file
        /// (other files are ignored) while settling name conflicts with a dialog, send the targets
        /// being overwritten to the trash, then move or copy each entry on a worker thread and
        /// refresh the list and tree.
        /// </summary>
        public async Task MoveCopyFiles(string dst, string[] srcs, DragDropEffects effect)
        {
            MoveCopyParameter mcp;
            // Whether to stay on the current folder afterwards: set by preference or by Ctrl held
            // when the drop starts.
            bool stay = Preference.consts_stay_after_movecopy || (ModifierKeys == Keys.Control);
            List<MoveCopyParameter> mcps = new List<MoveCopyParameter>();

            foreach (string src in srcs)
            {
                if (Utility.IsFolder(src) || Utility.HasPaperExt(src))
                {
                    mcp = new MoveCopyParameter(dst, src);
                    // A conflict is an existing target or another queued entry with the same
                    // NewPath. ConfirmWindow is given mcp and the loop reads mcp.Option after the
                    // dialog closes: Abort returns before anything is moved (so drop_done is not
                    // set), OverWrite and Skip end the loop, any other choice is checked again for
                    // conflicts.
                    while (mcp.Exists || mcps.Exists(x => x.NewPath == mcp.NewPath))
                    {
                        ConfirmWindow theWin = new ConfirmWindow(mcp);
                        theWin.Owner = FindForm();
                        DialogResult dlgr = theWin.ShowDialog();

                        // この場合 MCOpt = Abort
                        if (mcp.Option == MoveCopyOption.Abort) return;

                        // この場合は OverWrite or Skip
                        if (mcp.Option == MoveCopyOption.OverWrite || mcp.Option == MoveCopyOption.Skip)
                        {
                            break;
                        }
                    }
                    // Skipped entries are dropped here, so mcps holds only work to do.
                    if (mcp.Option != MoveCopyOption.Skip) mcps.Add(mcp);
                }
            }

            if (mcps.Count == 0) return;
            // Ctrl is checked again because it may have been pressed while the dialogs were open.
            if (!stay) stay = Preference.consts_stay_after_movecopy || (ModifierKeys == Keys.Control);

            // 上書きするファイルは削除
            StringBuilder theSB = new StringBuilder();
            foreach (MoveCopyParameter p in mcps)
            {
                if (p.Option == MoveCopyOption.OverWrite)
                {
                    string path = p.NewPath;
                    // Database entries at or under an overwritten target are removed before the
                    // target goes to the trash.
                    Preference.db_papers.RemoveAll(x => Utility.IsUnder(x.path, path));
                    theSB.Append(p.NewPath + "\0");
                }
            }
            if (theSB.Length > 0)
            {
                theSB.Append("\0");
                Utility.MoveFilesToTrash(theSB.ToString());
            }

            List<string> selected_paths = new List<string>();
            string action = effect == DragDropEffects.Move ? "移動" : "コピー";

            int index = 0;
            // Paired with TreeViewEndUpdate after the loop so tree redraws wait until every entry
            // is done.
            TreeViewBeginUpdate();
            foreach (MoveCopyParameter p in mcps)
            {
                // Progress text, for example "1 / 3" on the first of three entries.
                DispMessage($"{action}中　{++index} / {mcps.Count}");

                // 置換する場合は落とす（移動する項目のパスを置き換える前に）
                if (p.Option == MoveCopyOption.OverWrite)
                {
                    string path = p.NewPath;
                    // The overwritten target's thumbnail and row go before the moved item arrives
                    // under the same path, so the list never shows two rows for it.
                    RemoveCache(path);
                    items.RemoveAll(x => Item2Paper(x).path == path);
                    VirtualListSize = items.Count;
                }

                // 移動直前にデータベースを更新しないと落ちることがあるので
                if (effect == DragDropEffects.Move && p.InRoot)
                {
                    // Only moves from within InRoot rewrite stored paper paths; copies keep the
                    // originals' entries.
                    await Task.Run(() =>
                    {
                        Utility.ReplacePaperPaths(p.oldPath, p.NewPath);
                    });
                }

                // For folders the tree node is removed before a move and a node is added under dst
                // afterwards; both copy and move pass true to overwrite existing files inside the
                // target.
                if (p.IsFolder)
                {
                    // Do move/copy with sub directories
                    if (effect == DragDropEffects.Move && p.InRoot) RemoveTree(p.oldPath);
                    await Task.Run(() =>
                    {
                        if (effect == DragDropEffects.Move)
                        {
                            FileSystem.MoveDirectory(p.oldPath, p.NewPath, true);
                        }
                        else
                        {
                            FileSystem.CopyDirectory(p.oldPath, p.NewPath, true);
                        }
                    });
                    AddTree(dst, p.NewPath);
                }
                else
                {
                    // File moving/copying
                    await Task.Run(() =>
                    {
                        if (effect == DragDropEffects.Move)
                        {
                            FileSystem.MoveFile(p.oldPath, p.NewPath, true);
                        }
                        else
                        {
                            FileSystem.CopyFile(p.oldPath, p.NewPath, true);
                        }
                    });
                }

                // Collected so the refreshed list can select exactly the moved or copied items.
                selected_paths.Add(p.NewPath);
            }
            TreeViewEndUpdate();

            if (mcps.Count > 0)
            {
                // If a folder is still shown and either stay is set or the drop went into it, the
                // list is rebuilt in place with force so it is redrawn; otherwise the view moves
                // to dst, selecting its tree node first unless it is already shown.
                if (Preference.nowBrowseData.mode == DispMode.フォルダ && (stay || Preference.nowBrowseData.arg == dst))
                {
                    await UpdateFolder(Preference.nowBrowseData.arg, selected_paths.ToArray(), true);
                }
                else
                {
                    if (Preference.nowBrowseData.mode != DispMode.フォルダ || dst != Preference.nowBrowseData.arg) SelectTreeWithout(dst);
                    await DisplayFolder(dst, selected_paths.ToArray());
                }

                // Browse-history paths are rewritten on a worker thread after the list is
                // refreshed, and only for moves within InRoot.
                await Task.Run(() =>
                {
                    foreach (MoveCopyParameter p in mcps)
                    {
                        if (effect == DragDropEffects.Move && p.InRoot) Utility.ReplaceBrowsePaths(p.oldPath, p.NewPath);
                    }
                });
                DispMessage(string.Format("{0}項目を{1}しました", mcps.Count, action));
            }
            // Tells AfterMoveCopyFiles, run after a drag started here, that this control handled
            // the drop itself.
            Preference.drop_done = true;
        }

        /// <summary>
        /// Runs after a drag from this control ends. If no internal drop finished and the first
        /// dragged path no longer exists, another application is taken to have moved the items:
        /// their info is removed, and then either the shown folder's tree node is removed (when the
        /// first path equals the shown folder) or the selected rows are erased.
        /// </summary>
        public void AfterMoveCopyFiles(string[] srcs)
        {
            if (!Preference.drop_done && srcs.Length > 0 && !Utility.Exists(srcs[0]))
            {
                foreach (string src in srcs) Utility.RemoveAllPapersInfo(src);

                if (Preference.nowBrowseData.mode == DispMode.フォルダ && Utility.StrEqu(srcs[0], Preference.nowBrowseData.arg))
                {
                    RemoveTree(Preference.nowBrowseData.arg);
                }
                else
                {
                    EraseItems();
                }
            }
        }

        //==== マウス＆キー処理 ==========================================================================
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // block_event is set while SelectListItem updates other controls, so key presses are
            // ignored meanwhile.
            if (Preference.block_event) return;
            switch (e.KeyCode)
            {
                case Keys.Return:
                    // Enter opens a paper or, unless timerIsActive, enters a folder through the
                    // tree; Backspace goes to the parent folder.
                    if (SelectIsPaper)
                    {
                        DoCommand(CommandType.ShowPaper);
                    }
                    else if (SelectIsFolder && !Preference.timerIsActive)
                    {
                        SelectTree(SelectedPaper.path);
                    }
                    break;
                case Keys.Back:
                    DoCommand(CommandType.MoveToParent);
                    break;
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
           // After arrow, page, Home or End keys the selection is read back; SelectListItem
           // returns false when the preview fails, and the status text is cleared only on success
           // so its error stays visible.
           switch (e.KeyCode)
           {
               // 変更されたときだけ→DispMessageしている
               case Keys.Up:
               case Keys.Down:
               case Keys.Right:
               case Keys.Left:
               case Keys.PageUp:
               case Keys.PageDown:
               case Keys.Home:
               case Keys.End:
                   if (SelectListItem()) DispMessage(string.Empty);
                   break;
           }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Saved for OnMouseUp, which decides between selecting and opening.
            clicks = e.Clicks;
            // Only a plain left press can start a drag that should keep the selection; with
            // modifiers the press is meant to change the selection, so no snapshot is taken.
            ListViewItem item = e.Button == MouseButtons.Left && ModifierKeys == Keys.None ? GetItemAt(e.X, e.Y) : null;
            dragSelects = item != null && SelectedIndices.Contains(item.Index) ? SelectedIndices.Cast<int>().ToArray() : null;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The tooltip is hidden on every button release when application tooltips are enabled.
            if(Preference.tooltip_enables[(int)ToolTipPlace.application] && tooltip != null) tooltip.HideToolTip();
            switch (clicks)
            {
                case 1:
                    if (SelectListItem()) DispMessage(string.Empty);
                    break;
                case 2:
                    if (e.Button == MouseButtons.Left)
                    {
                        if (SelectIsPaper)
                        {
                            DoCommand(CommandType.ShowPaper);
                        }
                        else if (SelectIsFolder && !Preference.timerIsActive)
                        {
                            SelectTree(SelectedPaper.path);
                        }
                    }
                    break;
            }
        }

        protected override void OnMouseHover(EventArgs e)
        {
            if(Preference.autoFocus) this.Focus();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // In details view, column 0 shows the full paper tooltip, other columns show their
            // text only when it does not fit, and -1 (between columns) hides it; in large-icon
            // view each row shows the paper tooltip. Nothing changes until the pointer reaches a
            // new row or column.
            if (Preference.tooltip_enables[(int)ToolTipPlace.application])
            {
                //ホバー時のアイテムを特定
                ListViewItem item = GetItemAt(e.Location.X, e.Location.Y);
                if (item != null)
                {
                    if (View == View.Details)
                    {
                        int column = HoverColumnIndex(item, e.Location);

                        if (item != prevItem || column != prevColumn)
                        {
                            switch (column)
                            {
                                case -1:
                                    tooltip.HideToolTip();
                                    break;
                                case 0:
                                    tooltip.ShowToolTip(e.Location, Utility.GetToolTipExContents(Item2Paper(item), false));
                                    break;
                                default:
                                    if (VisibleColumn(item.SubItems[column]))
                                        tooltip.HideToolTip();
                                    else
                                        tooltip.ShowToolTip(e.Location, new ToolTipExContent[] { new ToolTipExContent(ToolTipExContentType.Text, item.SubItems[column].Text) });
                                    break;
                            }
                            prevItem = item;
                            prevColumn = column;
                        }
                    }
                    else
                    {
                        if (item != prevItem)
                        {
                            tooltip.ShowToolTip(e.Location, Utility.GetToolTipExContents(Item2Paper(item), true));
                            prevItem = item;
                            prevColumn = -1;
                        }
                    }
                }
                else if (item == null && prevItem != null)
                {
                    if (tooltip != null) tooltip.HideToolTip();
                    prevItem = item;
                    prevColumn = -1;
                }
            }
        }

        /// <summary>
        /// Forgets the last target so re-entering the same row shows its tooltip again.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (Preference.tooltip_enables[(int)ToolTipPlace.application])
            {
                if (tooltip != null) tooltip.HideToolTip();
                prevItem = null;
                prevColumn = -1;
            }
        }
        //============================================================================================
        protected override void OnGotFocus(EventArgs e)
        {
            // Lets the host refresh command states for the list's selection.
            EnableControls();
        }
        //============================================================================================
        private int HoverColumnIndex(ListViewItem item, Point p)
        {
            // Returns the highest-numbered sub-item whose bounds contain the point, or -1 when
            // none does.
            for(int i = item.SubItems.Count - 1; i >= 0; i--)
            {
                if (item.SubItems[i].Bounds.Contains(p)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns false when the text is wider than the column less 4 pixels. Example: control
        /// right edge 500 and column right edge 530 exceeds 516, so the width shrinks by
        /// 530-500-16=14; a 90-pixel column then counts as 76 wide, and text measuring 73 or more
        /// does not fit.
        /// </summary>
        private bool VisibleColumn(ListViewItem.ListViewSubItem subItem)
        {
            bool ret = true;
            using (Graphics g = this.CreateGraphics())
            {
                SizeF textSize = g.MeasureString(subItem.Text, this.Font);
                int width = subItem.Bounds.Width;
                if (subItem.Bounds.Right > this.Bounds.Right + 16) //16はスクロールバーの幅
                    width -= subItem.Bounds.Right - this.Bounds.Right - 16;
                if ((int)textSize.Width > width - 4) ret = false;
            }
            return ret;
        }

        //============================================================================================

        // ListViewItemの情報を取得する便利メソッド
        public Paper Item2Paper(ListViewItem item)
        {
            // A direct cast: a null Tag yields null and a non-Paper Tag throws, so callers that
            // may see either use IsPaper or IsFolder.
            return (Paper)item.Tag;
        }

        public bool IsPaper(ListViewItem item)
        {
            // Folder rows also carry a Paper, with isPaper false; both checks return false for a
            // null item or Tag.
            return item != null && item.Tag != null && Item2Paper(item).isPaper;
        }

        public bool IsFolder(ListViewItem item)
        {
            return item != null && item.Tag != null && !Item2Paper(item).isPaper;
        }

        public bool IsSelected
        {
            get { return SelectedIndices.Count > 0; }
        }

        public bool SelectIsPaper
        {
            get { return IsPaper(selectedItem); }
        }

        public bool SelectIsFolder
        {
            get { return IsFolder(selectedItem); }
        }

        public Paper SelectedPaper
        {
            // Not null-checked; callers test SelectIsPaper or SelectIsFolder first.
            get { return (Paper)selectedItem.Tag; }
        }

        // 壁紙データ数を求める
        public int PaperCount
        {
            // Folders are not counted.
            get
            {
                int n = 0;
                foreach (ListViewItem item in items) if (IsPaper(item)) n++;
                return n;
            }
        }

        // 各列の情報を更新する便利メソッド
        // item:更新するアイテム
        public void SetName(ListViewItem item, String txt)
        {
            // ColumnType values index SubItems, so they must follow the order in which NewListItem
            // creates the seven columns. The overloads without an item target selectedItem and
            // throw when it is null.
            item.SubItems[(int)ColumnType.Name].Text = txt;
        }

        public void SetName(String txt)
        {
            SetName(selectedItem, txt);
        }

        public void SetParent(ListViewItem item, Paper paper)
        {
            item.SubItems[(int)ColumnType.Parent].Text = Utility.ParentName((paper.path));
        }

        public void SetParent(Paper paper)
        {
            SetParent(selectedItem, paper);
        }

        public void SetLayout(ListViewItem item, Paper paper)
        {
            // paper.layout indexes Constants.LAYOUTS directly, so an out-of-range value throws.
            item.SubItems[(int)ColumnType.Layout].Text = Constants.LAYOUTS[paper.layout];
        }

        public void SetLayout(Paper paper)
        {
            SetLayout(selectedItem, paper);
        }

        public void SetResize(ListViewItem item, Paper paper)
        {
            item.SubItems[(int)ColumnType.Resize].Text = Utility.GetResizeText(Utility.Resize2Index(paper.resize));
        }

        public void SetResize(Paper paper)
        {
            SetResize(selectedItem, paper);
        }

        public void SetOrigin(ListViewItem item, Paper paper)
        {
            item.SubItems[(int)ColumnType.Origin].Text = Utility.PointText(paper);
        }

        public void SetOrigin(Paper paper)
        {
            SetOrigin(selectedItem, paper);
        }

        public void SetCount(ListViewItem item, Paper paper)
        {
            item.SubItems[(int)ColumnType.Count].Text = string.Format("{0}", paper.count);
        }

        public void SetCount(Paper paper)
        {
            SetCount(selectedItem, paper);
        }

        public void SetDisplay(ListViewItem item, Paper paper)
        {
            item.SubItems[(int)ColumnType.Display].Text = paper.display;
        }

        public void SetDisplay(Paper paper)
        {
            SetDisplay(selectedItem, paper);
        }

        public void BlockSelectTree(bool b)
        {
            // The block request is simply dropped when no handler is attached.
            if(_BlockSelectTree != null)_BlockSelectTree(b);
        }

        //============================================================================================
        // アイテム作成
        private ListViewItem NewListItem(Paper paper)
        {
            // Every row gets seven sub-items so column code never runs past the end: papers fill
            // all of them, folders fill only name and parent.
            ListViewItem item;
            if (paper.isPaper)
            {
                item = new ListViewItem(new string[]
                {
                Utility.FileName(paper.path),
                Utility.ParentName(paper.path),
                Constants.LAYOUTS[paper.layout],
                Utility.GetResizeText(paper.resize),
                Utility.PointText(paper),
                paper.count.ToString(),
                paper.display
                }, paper.IconIndex);
            }
            else
            {
                item = new ListViewItem(new string[]
                {
                Utility.FileName(paper.path),
                Utility.ParentName(paper.path),
                string.Empty,// SubItem(Layout)
                string.Empty,// SubItem(Resize)
                string.Empty,// SubItem(Origin)
                string.Empty,// SubItem(Count)
                string.Empty // SubItem(Display)
                }, paper.IconIndex);
            }
            item.Tag = paper;
            item.ForeColor = Utility.GetItemColor(paper);

            return item;
        }

        //============================================================================================
        // 新しいフォルダの作成
        public async Task CreateNewFolderItem()
        {
            // New folders go into the shown folder in folder mode and into path_root in any other
            // mode; CreateUniquePath supplies a name not yet taken there.
            string parent = Preference.nowBrowseData.mode == DispMode.フォルダ ? Preference.nowBrowseData.arg : Preference.path_root;
            string path = Utility.CreateUniquePath(parent, Preference.default_folder_name);

            // フォルダ作成と表示・編集状態への移行
            Directory.CreateDirectory(path);
            AddTree(parent, path);
            if (Preference.nowBrowseData.mode == DispMode.フォルダ)
            {
                Paper paper = new Paper(path, false);
                ListViewItem item = NewListItem(paper);
                items.Add(item);
                // Sorting with the current comparer puts the new row where the present order
                // expects it; its index is looked up afterwards.
                items.Sort((x, y) => { return sorter.Compare(x, y); });
                int index = items.IndexOf(item);

                VirtualListSize = items.Count;
                SelectSingleListItemVisible(index);

                // 以下コードは、DrawItem関数の後半をコピペしたもの
                if (View == View.LargeIcon && item.SubItems[(int)ColumnType.Parent].Tag == null)
                {
                    Rectangle rect = new Rectangle(
                        item.Bounds.X + OFFX + (Preference.list_tb_image - folderIcon.Width) / 2,
                        item.Bounds.Y + OFFY + (Preference.list_tb_image - folderIcon.Height) / 2,
                        folderIcon.Width,
                        folderIcon.Height);
                    int edy = item.Bounds.Y + Preference.list_tb_image + OFFY + OFFC + Preference.list_tb_caption - rect.Bottom;
                    rect = new Rectangle(item.Bounds.X + OFFX, rect.Bottom + OFFC, Preference.list_tb_image, edy);
                    lock (dictLock)
                    {
                        item.SubItems[(int)ColumnType.Parent].Tag = rect;
                    }
                }
            }
            else 
            {
                // Outside folder mode the view switches to the parent folder and selects the new
                // folder there.
                SelectTreeWithout(parent);
                await DisplayFolder(parent, path);
            }
            // Opens the name editor at once so the user can rename the new folder; this needs
            // selectedItem to be the new row.
            StartEdit(ColumnType.Name);
        }

        /// <summary>
        /// MultiSelect is briefly turned off so only this index stays selected; it is set back to
        /// true afterwards, whatever it was before.
        /// </summary>
        public bool SelectSingleListItemVisible(int index)
        {
            MultiSelect = false;
            SelectedIndices.Clear();
            SelectedIndices.Add(index);
            bool r = SelectListItemVisible(index);
            MultiSelect = true;
            return r;
        }

        bool SelectListItemVisible(int index)
        {
            // An out-of-range index, including -1 for no selection, clears the current row and its
            // preview.
            if (index >= 0 && index < items.Count)
            {
                ListViewItem item = items[index];
                item.EnsureVisible();
                return SelectListItem(item);
            }
            else
            {
                return SelectListItem(null);
            }
        }

        bool SelectListItemVisible()
        {
            return SelectListItemVisible(IsSelected ? SelectedIndices[0] : -1);
        }

        public bool SelectListItem()
        {
            return SelectListItem(IsSelected ? items[SelectedIndices[0]] : null);
        }

        //============================================================================================
        // 　リストビュー(下側)の指定行を選択
        // item : 選択したい行
        bool SelectListItem(ListViewItem item)
        {
            // Returns false when the selected paper's file is missing or its preview throws.
            // Preview work runs only when the row actually changes, but the saved selection,
            // control states and count are refreshed on every call.
            bool ret = true;
            if (item != selectedItem)
            {
                // block_event is raised while the layout and resize indexes are pushed out, and
                // OnKeyDown ignores keys meanwhile; it is cleared again before DispTitle.
                Preference.block_event = true;

                selectedItem = item;
                ClearPictureBox();
                if (IsPaper(item))
                {
                    Paper paper = Item2Paper(item);
                    SetLayoutIndex(paper.layout);
                    // A resize of 999 leaves the resize control as it is.
                    if (paper.resize != 999)
                        SetResizeIndex(Utility.Resize2Index(paper.resize));
                    if (File.Exists(paper.path))
                    {
                        try
                        {
                            DispPreview(paper);
                        }
                        catch(Exception e)
                        {
                            ClearPreview();
                            ret = false;
                            DispError(Utility.FileErrorMessage(paper.path, "読み込めません " + e.Message));
                        }
                    }
                    else
                    {
                        ClearPreview();
                        ret = false;
                        DispError(Utility.FileErrorMessage(paper.path, "存在しません"));
                    }
                }
                else
                {
                    // -1 clears the layout and resize controls for a folder or for no selection.
                    SetLayoutIndex(-1);
                    SetResizeIndex(-1);
                    ClearPreview();
                }

                Preference.block_event = false;

                DispTitle();
            }
            Preference.nowBrowseData.selects = SelectedPaths;

            EnableControls();
            DispCount();

            return ret;
        }

        //============================================================================================
        private void MySort(bool refresh)
        {
            // Selected rows are remembered by reference because sorting moves indexes; after the
            // sort each one is looked up again and reselected at its new index.
            List<ListViewItem> selecteds = new List<ListViewItem>();
            if (SelectedIndices.Count > 0)
            {
                foreach (int index in SelectedIndices)
                {
                    selecteds.Add(items[index]);
                }
                SelectedIndices.Clear();
            }

            items.Sort((x, y) => { return sorter.Compare(x, y); });

            if (selecteds.Count > 0)
            {
                int index;
                foreach (ListViewItem item in selecteds)
                {
                    index = items.FindIndex(x => x == item);
                    if (index >= 0) SelectedIndices.Add(index);
                }

                // With no sort column, the selection is re-read when the first selected row is no
                // longer selectedItem.
                if (sorter.Column == -1)
                {
                    if (selectedItem != Items[SelectedIndices[0]])
                        SelectListItem();
                }
            }

            // Callers pass false when they redraw anyway, as DisplayPapers and UpdateFolder do.
            if (refresh) this.Refresh();
        }

        /// <summary>
        /// Does nothing on an empty list. After sorting, columns other than Name, Parent and -1
        /// scroll to the top; those three keep the current row in view. The previous column is
        /// passed along with the new column and order when the header arrows are updated.
        /// </summary>
        public void RelativeSort(int column)
        {
            if (items.Count > 0)
            {
                int prev = sorter.Column;
                sorter.Column = column;
                MySort(true);
                WinAPI.SetSortIcons(prev, sorter.Column, sorter.Order, this);
                if (column != (int)ColumnType.Name && column != (int)ColumnType.Parent && column != -1)
                    items[0].EnsureVisible();
                else if (IsSelected)
                    selectedItem.EnsureVisible();
            }
        }

        public void RelativeSort(ColumnType type)
        {
            RelativeSort((int)type);
        }

        /// <summary>
        /// Sets the column and order outright; the sort itself is skipped for an empty list, column
        /// -1 or no order, but the header arrows are still updated.
        /// </summary>
        private void AbsoluteSort(int column, SortOrder order)
        {
            int prev = sorter.Column;
            sorter.AbsColumn = column;
            sorter.Order = order;
            if (items.Count > 0 && column != -1 && order != SortOrder.None) MySort(false);
            WinAPI.SetSortIcons(prev, sorter.Column, sorter.Order, this);
        }

        /// <summary>
        /// The arrow is cleared using the column before Reset changes it, so this order matters.
        /// </summary>
        private void ResetSort()
        {
            WinAPI.SetSortIcons(sorter.Column, -1, SortOrder.None, this);
            sorter.Reset();
        }

        /// <summary>
        /// Re-sorts only when the given column is the active sort column with an order, so an edit
        /// to that column keeps the list in order; returns whether it sorted.
        /// </summary>
        public bool Resort(ColumnType type)
        {
            int column = (int)type;
            if (column == sorter.AbsColumn && sorter.Order != SortOrder.None)
            {
                MySort(true);
                if (IsSelected) selectedItem.EnsureVisible();
                return true;
            }
            return false;
        }

        public void ResortCountAndDisplay()
        {
            // Count is tried first and Display second, because a count change also rewrites the
            // display time.
            if (!Resort(ColumnType.Count)) Resort(ColumnType.Display);
        }

        public void ResortLayoutAndResize()
        {
            if (!Resort(ColumnType.Layout)) Resort(ColumnType.Resize);
        }

        //============================================================================================
        // 項目名の編集
        public void StartEdit(ColumnType type)
        {
            // The tooltip is disabled while the editor is open; AfterEdit enables it again.
            tooltip.HideToolTip();
            tooltip.Enable = false;
            rtb.StartEdit(selectedItem, type);
        }

        /// <summary>
        /// Returns false after reporting an error. Name renames the file or folder, Origin expects
        /// two integers, and Count expects one integer; other column types change nothing.
        /// </summary>
        public bool AfterEdit(ColumnType type, string v)
        {
            bool ret = true;
            if (selectedItem != null)
            {
                Paper paper;
                switch (type)
                {
                    case ColumnType.Name:
                        paper = Item2Paper(selectedItem);
                        string oldName = paper.path;
                        // The new name is joined to the current directory, so a rename never moves
                        // the item elsewhere.
                        string newName = Path.Combine(Path.GetDirectoryName(paper.path), v); ;

                        // ファイル名が変更されていたと判定した場合
                        if (newName != oldName)
                        {
                            // リネーム後のファイル名がすでに存在していた場合
                            if (Utility.Exists(newName))
                            {
                                DispError(Utility.FileErrorMessage(newName, "既に存在します"));
                                ret = false;
                            }
                            else
                            {
                                // 壁紙データまたはフォルダー名の変更
                                try
                                {
                                    if (SelectIsPaper)
                                    {
                                        // File.Move for a paper; for a folder Directory.Move,
                                        // followed by renaming its tree node.
                                        System.IO.File.Move(oldName, newName);
                                    }
                                    else
                                    {
                                        System.IO.Directory.Move(oldName, newName);
                                        RenameTree(oldName, newName);
                                    }
                                }
                                catch
                                {
                                    DispError(Utility.FileErrorMessage(oldName, "リネームできません"));
                                    ret = false;
                                    // Leaves the switch so no stored info changes after a failed
                                    // rename.
                                    break;
                                }

                                // 変更された場合のみ変更の対応を行う
                                Utility.ReplacePapersInfo(oldName, newName);
                                if (SelectIsFolder) paper.path = newName;
                                SetName(Utility.FileName(newName));
                                // The old path's thumbnail is dropped because the cache is keyed
                                // by path.
                                RemoveCache(oldName);

                                DispTitle();
                                // Keeps the list in order when it is sorted by name.
                                Resort(ColumnType.Name);
                            }
                        }
                        break;
                    case ColumnType.Origin:
                        try
                        {
                            // Any parse exception goes to the catch below and shows the numeric
                            // error; a value parsed into other than two numbers gets its own
                            // message.
                            int[] pts = Preference.IUnpack(v);
                            if (pts.Length == 2)
                            {
                                ChangeOriginAndResort(pts[0], pts[1]);
                            }
                            else
                            {
                                DispError("２つの数値ではありません");
                                ret = false;
                            }
                        }
                        catch
                        {
                            DispError("数値を認識できません");
                            ret = false;
                        }
                        break;
                    case ColumnType.Count:
                        if (int.TryParse(v, out int count))
                        {
                            ChangeCount(selectedItem, count);
                            ResortCountAndDisplay();
                        }
                        else
                        {
                            DispError("数値ではありません");
                            ret = false;
                        }
                        break;
                }
            }
            // Runs on every path, including when nothing is selected, so the tooltip never stays
            // disabled after an edit.
            tooltip.Enable = true;
            return ret;
        }

        /// <summary>
        /// After a folder rename, folder rows have their path prefix rewritten, and every row's
        /// Parent column is recomputed from its path; paper paths are not changed here.
        /// </summary>
        public void RenameTooltips(string oldPath, string newPath)
        {
            Paper paper;
            foreach (ListViewItem item in items)
            {
                paper = Item2Paper(item);
                if(!paper.isPaper) paper.path = Utility.ReplacePath(paper.path, oldPath, newPath);
                SetParent(item, paper);
            }
        }

        //============================================================================================
        // 表示モードの変更
        public void ChangeLayout(int index)
        {
            // A negative index, as from a combo with nothing chosen, is ignored. The layout is
            // applied to every selected paper row and folder rows are skipped; the preview of the
            // current paper is redrawn under block_event.
            if (index < 0) return;
            if (IsSelected)
            {
                ListViewItem item;
                Paper paper;
                foreach (int selected in SelectedIndices)
                {
                    item = items[selected];
                    if (IsPaper(item))
                    {
                        paper = Item2Paper(item);
                        paper.layout = index;
                        SetLayout(item, paper);
                    }
                }
                if (SelectIsPaper)
                {
                    Preference.block_event = true;
                    DispPreview(SelectedPaper);
                    Preference.block_event = false;
                }

                // Only re-sorts when the list is sorted by layout.
                Resort(ColumnType.Layout);

                if (View == View.Details) this.Refresh();
            }
        }

        //============================================================================================
        // リサイズの変更
        public void ChangeResize(int index)
        {
            if (index < 0) return;
            if (IsSelected)
            {
                ListViewItem item;
                Paper paper;
                // The index becomes a resize value once, and that value goes to every selected
                // paper; the row colour is recomputed too because GetItemColor is called with the
                // paper.
                int resize = Utility.Index2Resize(index);
                string rstr = Utility.GetResizeText(resize);
                foreach (int selected in SelectedIndices)
                {
                    item = items[selected];
                    if (IsPaper(item))
                    {
                        paper = Item2Paper(item);
                        paper.resize = resize;
                        SetResize(item, paper);
                        item.ForeColor = Utility.GetItemColor(paper);
                    }
                }
                if (SelectIsPaper)
                {
                    Preference.block_event = true;
                    DispPreview(SelectedPaper);
                    Preference.block_event = false;
                }

                // No re-sort happens when the resize becomes 999.
                if (resize != 999) Resort(ColumnType.Resize);

                if (View == View.Details) this.Refresh();
            }
        }

        //============================================================================================
        // 原点(真ん中⇔左上)の変更
        public void ResetOrigin()
        {
            // Every selected row whose Tag is exactly a Paper is moved back to origin 0,0; folder
            // rows hold a Paper too and pass this test.
            if (IsSelected)
            {
                ListViewItem item;
                bool ret = false;
                foreach (int selected in SelectedIndices)
                {
                    item = items[selected];
                    if (item.Tag != null && item.Tag.GetType() == typeof(Paper))
                    {
                        ChangeOrigin(item, 0, 0);
                        ret = true;
                    }
                }
                if (ret)
                {
                    Resort(ColumnType.Origin);
                    // If the host reports a paper as shown, the ShowPaper command is run again so
                    // it uses the new origin.
                    if (IsShownPaper()) DoCommand(CommandType.ShowPaper);
                    if (View == View.Details) this.Refresh();
                }
            }
        }

        //============================================================================================
        public void ChangeOrigin(ListViewItem item, int ox, int oy)
        {
            // Updates the Paper, its Origin cell, the main preview when this is the current row,
            // and the synthesis and group previews.
            Paper theData = Item2Paper(item);
            theData.ox = ox;
            theData.oy = oy;
            SetOrigin(item, theData);
            if (item == selectedItem)
            {
                Preference.block_event = true;
                DispPreview(theData);
                Preference.block_event = false;
            }
            UpdateSynthesisPreview(theData);
            UpdateGroupPreview(theData);
        }

        //============================================================================================
        public void ChangeOriginAndResort(int ox, int oy)
        {
            ChangeOrigin(selectedItem, ox, oy);
            Resort(ColumnType.Origin);
            if (IsShownPaper()) DoCommand(CommandType.ShowPaper);
            if (View == View.Details) this.Refresh();
        }

        //============================================================================================
        // 表示回数の変更
        public void ChangeCount(bool reset)
        {
            // reset sets every selected row's count to 0; otherwise each goes up by one, for
            // example 3 to 4.
            if (IsSelected)
            {
                ListViewItem item;
                Paper paper;
                bool ret = false;
                foreach (int index in SelectedIndices)
                {
                    item = items[index];
                    if (item.Tag != null && item.Tag.GetType() == typeof(Paper))
                    {
                        paper = Item2Paper(item);
                        ChangeCount(item, reset ? 0 : paper.count + 1);
                        ret = true;
                    }
                }
                if (ret) ResortCountAndDisplay();
            }
        }

        /// <summary>
        /// Display is set before count because it compares against the old count: 3 to 4 stamps the
        /// current time, while 4 to 0 clears it and turns the row to the not-shown colour; any
        /// nonzero count uses the list's ForeColor.
        /// </summary>
        public void ChangeCount(ListViewItem item, int count)
        {
            Paper paper = Item2Paper(item);
            item.ForeColor = count == 0 ? Preference.color_fg_notdisp : ForeColor;
            paper.display = count > paper.count ? DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") : string.Empty;
            SetDisplay(item, paper);
            paper.count = count;
            SetCount(item, paper);
        }

        //============================================================================================
        // 壁紙データの削除
        public bool DeleteItems()
        {
            // Returns whether the last processed row existed. Stops at the first row whose file or
            // folder is missing, but rows already removed are still sent to the trash.
            bool ret = false;
            if (IsSelected)
            {
                ListViewItem item;
                Paper paper;
                StringBuilder sb = new StringBuilder();
                BeginUpdate();
                TreeViewBeginUpdate();

                // 後ろからやらないとIndexぶれでバグります。
                int rows = SelectedIndices.Count;
                int[] revs = new int[rows]; //SelectedIndicesは並んでいないので一回整形してから
                // Reverses the selected indexes so removal runs from the end, for example [2,5,7]
                // becomes [7,5,2]; removing 7 first leaves 5 and 2 pointing at the right rows.
                for (int i = rows - 1; i >= 0; i--) revs[rows - 1 - i] = SelectedIndices[i];
                SelectedIndices.Clear();
                foreach (int i in revs)
                {
                    item = items[i];
                    paper = Item2Paper(item);
                    if (paper.isPaper)
                    {
                        ret = File.Exists(paper.path);
                    }
                    else
                    {
                        // The assignment sets ret from Directory.Exists, and the tree node is
                        // removed only when the folder exists.
                        if (ret = Directory.Exists(paper.path)) RemoveTree(paper.path);
                    }
                    if (ret)
                    {
                        sb.Append(paper.path);
                        sb.Append("\0");
                        items.RemoveAt(i);
                        RemoveCache(paper.path);
                        Utility.RemoveAllPapersInfo(paper.path);
                    }
                    else
                    {
                        DispError("「" + paper.path + "」の実体が見つかりません");
                        break;
                    }
                }
                // Virtual mode needs the new count before the control redraws.
                VirtualListSize = items.Count;

                TreeViewEndUpdate();
                EndUpdate();

                // ゴミ箱に捨てる
                if (sb.Length > 0)
                {
                    sb.Append("\0");
                    Utility.MoveFilesToTrash(sb.ToString());

                    // Re-reads the selection, now empty, so preview and control states clear.
                    SelectListItem();
                }
            }
            return ret;
        }

        //============================================================================================
        // ファイル/フォルダのパスをクリップボードに記録
        public bool CopyItems(CommandType type)
        {
            // One line per selected row: just the file name for CopyName, the name without
            // extension for CopyTitle, and the full path otherwise; Trim drops the final line
            // break.
            bool ret = false;
            if (IsSelected)
            {
                ListViewItem item;
                string path;
                StringBuilder sb = new StringBuilder();
                foreach (int index in SelectedIndices)
                {
                    item = items[index];
                    path = Item2Paper(item).path;
                    switch (type)
                    {
                        case CommandType.CopyName:
                            sb.AppendLine(Path.GetFileName(path));
                            break;
                        case CommandType.CopyTitle:
                            sb.AppendLine(Path.GetFileNameWithoutExtension(path));
                            break;
                        default:
                            sb.AppendLine(path);
                            break;
                    }
                }
                if (sb.Length > 0) Clipboard.SetDataObject(sb.ToString().Trim());
            }
            return ret;
        }

        //============================================================================================
        // リストビューから項目を削除するだけ。
        private void EraseItems()
        {
            // Drops rows and their info without touching the files, used when another program has
            // moved them; the same reverse order keeps indexes valid while removing.
            if (IsSelected)
            {
                BeginUpdate();
                TreeViewBeginUpdate();

                ListViewItem item;
                Paper paper;

                int rows = SelectedIndices.Count;
                int[] revs = new int[rows];
                for (int i = rows - 1; i >= 0; i--) revs[rows - 1 - i] = SelectedIndices[i];
                SelectedIndices.Clear();
                foreach (int i in revs)
                {
                    item = items[i];
                    paper = Item2Paper(item);
                    if (!paper.isPaper) RemoveTree(paper.path);
                    Utility.RemoveAllPapersInfo(paper.path);
                    items.RemoveAt(i);
                }
                VirtualListSize = items.Count;

                TreeViewEndUpdate();
                EndUpdate();

                SelectListItem();
            }
        }

        //============================================================================================
        // 全てを選択する
        public void SelectAllItems()
        {
            // Indexes are added inside Begin/EndUpdate so the control redraws once.
            BeginUpdate();
            SelectedIndices.Clear();
            for (int i = 0; i < VirtualListSize; i++)
            {
                SelectedIndices.Add(i);
            }
            EndUpdate();
            SelectListItem();
        }

        public string[] SelectedPaths
        {
            get
            {
                // Paths come in SelectedIndices order; with no selection an empty array is
                // returned, never null.
                if (IsSelected)
                {
                    List<string> paths = new List<string>();
                    ListViewItem item;
                    foreach (int index in SelectedIndices)
                    {
                        item = items[index];
                        paths.Add(Item2Paper(item).path);
                    }
                    return paths.ToArray();
                }
                else return new string[] { };
            }
        }

        //============================================================================================
        // 壁紙データ一覧を表示
        // -----------------------------
        // papers		:表示する壁紙データ
        // nextData		:表示後の閲覧データ
        private async Task DisplayPapers(List<Paper> papers, BrowseData nextData)
        {
            // The current selection is saved into the current browse data before it goes into
            // history, so going back can restore it.
            Preference.nowBrowseData.selects = SelectedPaths;
            PushBrowseHistory(Preference.nowBrowseData, nextData);

            // -----------------
            if (task?.Status == TaskStatus.Running)
            {
                cts.Cancel();
                task.Wait();
            }
            items.Clear();
            // 同じフォルダ名より前が同じ場合多いあるので画像リストのクリアはオプション
            VirtualListSize = 0;
            await Task.Delay(30);
            if (Preference.list_tb_clear) dict.Clear();
            // The new list starts unsorted with no header arrow until a mode-specific sort is
            // applied below.
            ResetSort();

            foreach (Paper paper in papers) items.Add(NewListItem(paper));

            // Thumbnails are prefetched only for the large-icon view; the details view never needs
            // them.
            if (View == View.LargeIcon)
            {
                CreateCache();
            }
            VirtualListSize = items.Count;

            if (items.Count > 0)
            {
                Paper paper;
                // History is sorted by display time ascending, groups keep their stored member
                // order, and every other mode sorts by name.
                switch(nextData.mode)
                {
                    case DispMode.履歴: AbsoluteSort((int)ColumnType.Display, SortOrder.Ascending); break;
                    case DispMode.グループ: break;
                    default: AbsoluteSort((int)ColumnType.Name,SortOrder.Ascending); break;
                }

                SelectedIndices.Clear();
                int c = 0;
                foreach (ListViewItem item in items)
                {
                    paper = Item2Paper(item);
                    // Rows whose paths are in nextData.selects are reselected; if none match, the
                    // first row is selected.
                    if (nextData.selects != null && nextData.selects.Length != 0 && Array.Exists(nextData.selects, s => s.Equals(paper.path))) SelectedIndices.Add(c);
                    c++;
                }
                if (SelectedIndices.Count == 0) SelectedIndices.Add(0);
            }
            Preference.nowBrowseData = nextData;

            // A blank item never equals any row, so SelectListItem treats the selection as changed
            // and reloads the preview even when the same row object stays selected.
            selectedItem = new ListViewItem();
            SelectListItemVisible();
        }

        /// <summary>
        /// Builds thumbnails for a snapshot of items in parallel on a worker task. Cancellation is
        /// checked after each new thumbnail, so one in progress still finishes and is cached; the
        /// cancel exception is swallowed whether it arrives alone or wrapped by Parallel.ForEach,
        /// and a token already cancelled keeps the task from starting.
        /// </summary>
        private void CreateCache()
        {
            cts = new CancellationTokenSource();
            ListViewItem[] list = items.ToArray(); // 描画や編集で items が変わっても回せるように
            task = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Tests the live list, not the snapshot.
                    if (items?.Count > 0)
                    {
                        Parallel.ForEach(list, item =>
                        {
                            Paper paper = Item2Paper(item);
                            if (paper.isPaper)
                            {
                                string path = paper.path;
                                // もう一回呼ばれる可能性がなくはない
                                if (!dict.ContainsKey(path))
                                {
                                    Image img = CreateThumbnail(path);
                                    lock (dictLock)
                                    {
                                        if (!dict.ContainsKey(path))
                                            dict.Add(path, img);
                                    }
                                    cts.Token.ThrowIfCancellationRequested();
                                }
                            }
                        });
                    }
                }
                catch (OperationCanceledException) { }
                catch (AggregateException e) when (e.InnerExceptions.All(x => x is OperationCanceledException)) { }
            }, cts.Token);
        }

        /// <summary>
        /// Checks before and again inside the lock so a path is removed only while it is still
        /// cached.
        /// </summary>
        private void RemoveCache(string path)
        {
            if (dict.ContainsKey(path))
            {
                lock (dictLock)
                {
                    if (dict.ContainsKey(path))//一致するパスがキャッシュにあるかどうか
                    {
                        //キャッシュから指定したパスの要素を削除する
                        dict.Remove(path);
                    }
                }
            }
        }

        /// <summary>
        /// Scales the longer side to list_tb_image, keeping the aspect ratio with integer division;
        /// for example 1920x1080 at 128 gives 128x72, and a square image gives 128x128. A missing
        /// file returns the shared Failure resource image instead.
        /// </summary>
        public Image CreateThumbnail(string path)
        {
            if (File.Exists(path))
            {
                using (Image img = Utility.LoadImage(path))
                {
                    int width, height;
                    if (img.Width > img.Height)
                    {
                        width = Preference.list_tb_image;
                        height = img.Height * Preference.list_tb_image / img.Width;
                    }
                    else
                    {
                        height = Preference.list_tb_image;
                        width = img.Width * Preference.list_tb_image / img.Height;
                    }
                    Bitmap bmp = new Bitmap(width, height);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.DrawImage(img, new Rectangle(0, 0, width, height));
                    }
                    return bmp;
                }
            }
            else
            {
                return Resources.Failure;
            }
        }

        /// <summary>
        /// Rebuilds the current row's thumbnail and repaints only that row in the large-icon view.
        /// </summary>
        public void UpdateThumbnail()
        {
            if(selectedItem != null)
            {
                UpdateThumbnail(Item2Paper(selectedItem).path);
                if (this.View == View.LargeIcon) this.Invalidate(selectedItem.Bounds);
            }
        }

        /// <summary>
        /// Only paths already cached are rebuilt; others are made on demand when painted.
        /// </summary>
        public void UpdateThumbnail(string path)
        {
            if (dict.ContainsKey(path))
            {
                Image thumbnail = CreateThumbnail(path);
                lock (dictLock)
                {
                    if (dict.ContainsKey(path))
                        dict[path] = thumbnail;
                }
            }
        }

        /// <summary>
        /// Supplies each row the control asks for from items by index; an index at or past
        /// items.Count would throw, hence the VirtualListSize rule.
        /// </summary>
        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            if (e.Item == null)
            {
                e.Item = items[e.ItemIndex];
            }
        }

        /// <summary>
        /// Paints one large-icon cell: highlight, centered thumbnail, then the caption below it.
        /// The highlight is 10+list_tb_image+OFFC+list_tb_caption-2 tall, for example
        /// 10+128+3+30-2=169 pixels starting one pixel inside the bounds.
        /// </summary>
        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            Image img = GetLargeIconImage(e.Item);
            Color forecolor;

            e.DrawDefault = false;
            e.DrawBackground();

            Rectangle rc;
            if (e.Item.Selected)
            {
                rc = new Rectangle(
                    e.Bounds.X + 1,
                    e.Bounds.Y + 1,
                    e.Bounds.Width - 2,
                    10 + Preference.list_tb_image + OFFC + Preference.list_tb_caption - 2);
                e.Graphics.FillRectangle(SystemBrushes.Highlight, rc);
                forecolor = SystemColors.HighlightText;
            }
            else
            {
                forecolor = e.Item.ForeColor;
            }

            // Centers the image in a list_tb_image square. Example 128x72 thumbnail with caption
            // 30: top Y+5+28=Y+33, bottom Y+105, edy=128+5+3+30-105=61, so the caption box starts
            // at Y+108 and is 61 pixels tall.
            rc = new Rectangle(e.Bounds.X + OFFX + (Preference.list_tb_image - img.Width) / 2, 
                e.Bounds.Y + OFFY + (Preference.list_tb_image - img.Height) / 2, 
                img.Width, 
                img.Height);
            e.Graphics.DrawImage(img, rc);

            int edy = e.Bounds.Y + Preference.list_tb_image + OFFY + OFFC + Preference.list_tb_caption - rc.Bottom;
            using (var brush = new SolidBrush(forecolor))
            e.Graphics.DrawString(
                e.Item.SubItems[(int)ColumnType.Name].Text,
                sFont,
                brush,
                new Rectangle(e.Bounds.X + OFFX, rc.Bottom + OFFC, Preference.list_tb_image, edy),
                sFormat);
            // The caption rectangle is kept in the Parent sub-item's Tag under the same arithmetic
            // as in CreateNewFolderItem.
            e.Item.SubItems[(int)ColumnType.Parent].Tag = new Rectangle(e.Bounds.X + OFFX, rc.Bottom + OFFC, Preference.list_tb_image, edy);
        }

        /// <summary>
        /// Returns the cached thumbnail or builds one on the calling thread and caches it; folders
        /// always get folderIcon.
        /// </summary>
        private Image GetLargeIconImage(ListViewItem item)
        {
            Image img;
            Paper paper = Item2Paper(item);
            if (paper.isPaper)
            {
                string path = paper.path;
                if (dict.ContainsKey(path))  /*キャッシュをチェックする*/
                {
                    img = dict[path];
                }
                else /*キャッシュがないので画像を作る*/
                {
                    img = CreateThumbnail(path);
                    lock (dictLock)
                    {
                        if (!dict.ContainsKey(path))
                            dict.Add(path, img);
                    }
                }
            }
            else
            {
                img = folderIcon;
            }
            return img;
        }

        /// <summary>
        /// Replays a browse entry. Any failure falls back to path_root in folder mode and rewrites
        /// inData to match, yet still returns false so the caller knows the original place was not
        /// restored.
        /// </summary>
        public async Task<bool> Restore(BrowseData inData)
        {
            bool ret = false;
            switch (inData.mode)
            {
                case DispMode.フォルダ:
                    // A folder needs to exist and its tree node to be selectable; only a missing
                    // folder is reported here.
                    if (Directory.Exists(inData.arg))
                    {
                        if (SelectTreeWithout(inData.arg))
                        {
                            await DisplayFolder(inData.arg, inData.selects);
                            ret = true;
                        }
                    }
                    else
                    {
                        DispError("「" + Preference.GetDisplayRelativePath(inData.arg) + "」が存在しません");
                    }
                    break;
                case DispMode.グループ:
                    ret = await DisplayGroup(inData.arg, inData.selects);
                    break;
                case DispMode.履歴:
                    ret = await DisplayHistory(inData.selects);
                    break;
                case DispMode.未表示:
                    ret = await DisplayNotDisp(inData.selects);
                    break;
                case DispMode.未確定:
                    ret = await DisplayPending(inData.selects);
                    break;
                case DispMode.検索:
                    ret = await DisplaySearch(inData.arg, inData.selects);
                    break;
            }
            if (!ret)
            {
                inData.mode = DispMode.フォルダ;
                inData.arg = Preference.path_root;
                inData.selects = new string[0];
                if (SelectTreeWithout(inData.arg)) await DisplayFolder(inData.arg, inData.selects);
            }
            return ret;
        }

        // フォルダの内容を表示
        public async Task DisplayFolder(string parent, string[] selected_paths)
        {
            // Subfolders are listed on the calling thread because AddTree touches the tree, while
            // files are scanned on a worker thread. Known files reuse their stored Paper so counts
            // and settings carry over, and new paper-extension files are added to db_papers as
            // well as the list.
            List<Paper> papers = new List<Paper>();
            List<string> oldfolders = GetSubFolderPaths();
            // ディレクトリの処理
            string[] folders = Directory.GetDirectories(parent);
            string path;
            for (int i = 0; i < folders.Length; i++)
            {
                path = folders[i];
                papers.Add(new Paper(path, false));
                if (!oldfolders.Exists(s => s == path)) AddTree(parent, path); // ツリービューの高速化
            }
            // ファイルの処理
            await Task.Run(() =>
            {
                Paper paper;
                string[] files = Directory.GetFiles(parent);
                for (int i = 0; i < files.Length; i++)
                {
                    path = files[i];

                    // ファイルパスが260文字を越えていたら処理から外す
                    if (path.Length >= 260 || Utility.IsInvisible(path)) 
                    {
                        continue; 
                    }
                    
                    // Other files are shown only if they are already in the database or have a
                    // paper extension.
                    if ((paper = Preference.db_papers.Find(p => p.path == path)) != null)
                    {
                        papers.Add(paper);
                    }
                    else if (Utility.HasPaperExt(path))
                    {
                        paper = new Paper(path);
                        papers.Add(paper);
                        Preference.db_papers.Add(paper);
                    }
                }
            });

            BrowseData theData = new BrowseData();
            theData.mode = DispMode.フォルダ;
            theData.arg = parent;
            theData.selects = selected_paths;
            this.BackColor = Preference.color_bg_folder;
            await DisplayPapers(papers, theData);
            // Folder mode turns hover focus back on; the other display modes turn it off.
            Preference.autoFocus = true;
        }

        public async Task DisplayFolder(string parent, string selected_path)
        {
            await DisplayFolder(parent, new string[] { selected_path });
        }

        public async Task DisplayFolder(string parent)
        {
            await DisplayFolder(parent, (string[])null);
        }

        /// <summary>
        /// Rebuilds the list from disk while reusing existing row objects found by path, so their
        /// state survives. The list is replaced only when force is set, a row was added, or the
        /// count changed; it is then sorted by name and the given paths are reselected, with the
        /// first row as fallback.
        /// </summary>
        public async Task UpdateFolder(string parent, string[] selected_paths, bool force)
        {
            //フォルダ内にある壁紙データのみ取得
            BeginUpdate();
            List<ListViewItem> items2 = new List<ListViewItem>();
            bool changed = force;
            await Task.Run(() =>
            {
                ListViewItem item;
                Paper paper;
                string[] folders = Directory.GetDirectories(parent);
                for (int i = 0; i < folders.Length; i++)
                {
                    string path = folders[i];
                    item = items.Find(x => Item2Paper(x).path == path);
                    if (item != null)
                    {
                        items2.Add(item);
                    }
                    else
                    {
                        items2.Add(NewListItem(new Paper(path, false)));
                        changed = true;
                    }
                }

                string[] files = Directory.GetFiles(parent);
                for (int i = 0; i < files.Length; i++)
                {
                    string path = files[i];

                    // ファイルパスが260文字を越えていたら処理から外す
                    if (path.Length >= 260 || Utility.IsInvisible(path))
                    {
                        continue;
                    }
                    item = items.Find(x => Item2Paper(x).path == path);
                    if (item != null)
                    {
                        items2.Add(item);
                    }
                    else if ((paper = Preference.db_papers.Find(p => p.path == path)) != null)
                    {
                        items2.Add(NewListItem(paper));
                        changed = true;
                    }
                    else if (Utility.HasPaperExt(path))
                    {
                        paper = new Paper(path);
                        Preference.db_papers.Add(paper);
                        items2.Add(NewListItem(paper));
                        changed = true;
                    }
                }
            });
            if (changed || items.Count != items2.Count)
            {
                items = items2;
                VirtualListSize = items.Count;

                AbsoluteSort((int)ColumnType.Name, SortOrder.Ascending);

                // 表示していた壁紙を選択していた状態にする
                SelectedIndices.Clear();
                if (selected_paths != null && selected_paths.Length > 0)
                {
                    int c = 0;
                    Paper paper;
                    foreach (ListViewItem item in items)
                    {
                        paper = Item2Paper(item);
                        if (Array.Exists(selected_paths, s => s.Equals(Item2Paper(item).path))) SelectedIndices.Add(c);
                        c++;
                    }
                }
                if (items.Count > 0 && SelectedIndices.Count == 0) SelectedIndices.Add(0);
            }

            EndUpdate();
            Preference.autoFocus = true;

            // Forces SelectListItem to reload the preview, as in DisplayPapers.
            selectedItem = new ListViewItem();
            SelectListItemVisible();
            
        }

        // グループを表示
        public async Task<bool> DisplayGroup(string id, string[] selected_paths)
        {
            // Group members are found by path in db_papers and kept in group order; members not in
            // the database are left out, and a group with none left is reported as empty.
            PaperGroup pg = Preference.pgroups.Find(g => g.id == id);
            if (pg != null)
            {
                List<Paper> papers = new List<Paper>();
                await Task.Run(() =>
                {
                    Paper paper;
                    foreach (string path in pg.paths)
                    {
                        if ((paper = Preference.db_papers.Find(p => p.path == path)) != null) papers.Add(paper);
                    }
                });
                if (papers != null && papers.Count > 0)
                {
                    // フォルダツリーは標準状態にしておく
                    SelectTreeWithout(null);

                    BrowseData theData = new BrowseData();
                    theData.mode = DispMode.グループ;
                    theData.arg = id;
                    theData.selects = selected_paths;
                    this.BackColor = Preference.color_bg_group;
                    await DisplayPapers(papers, theData);
                    Preference.autoFocus = false;
                    return true;
                }
                DispError("壁紙グループ(" + pg.title + ")に属するメンバが見つかりません");
                return false;
            }
            else
            {
                DispError("壁紙グループ(" + id + ")が見つかりません");
                return false;
            }
        }

        public async Task<bool> DisplayGroup(string id)
        {
            return await DisplayGroup(id, (string[])null);
        }

        // 表示した壁紙を表示
        public async Task<bool> DisplayHistory(string[] selected_paths)
        {
            List<Paper> papers = await Task.Run(() =>
            {
                // Display times are stored as "yyyy/MM/dd HH:mm:ss", whose text order is time
                // order, so a string compare against the cutoff selects recent papers. With
                // history_expire 30 the cutoff is 30 days ago; at 0 or below it is
                // DateTime.MinValue, and only papers with an empty display time are excluded.
                DateTime ex = Preference.history_expire > 0 ? DateTime.Now.AddDays(-Preference.history_expire) : DateTime.MinValue;
                string expire = ex.ToString("yyyy/MM/dd HH:mm:ss");
                return Preference.db_papers.FindAll(p => string.Compare(p.display, expire) >= 0);
            });
            if (papers != null && papers.Count > 0)
            {
                // フォルダツリーは標準状態にしておく
                SelectTreeWithout(null);

                BrowseData theData = new BrowseData();
                theData.mode = DispMode.履歴;
                theData.selects = selected_paths;
                this.BackColor = Preference.color_bg_history;
                await DisplayPapers(papers, theData);
                Preference.autoFocus = false;
                return true;
            }
            else
            {
                DispError("表示履歴のある壁紙データが見つかりません");
                return false;
            }
        }

        public async Task<bool> DisplayHistory() 
        {
            return await DisplayHistory((string[])null);
        }

        // 未表示の壁紙を表示
        public async Task<bool> DisplayNotDisp(string[] selected_paths)
        {
            List<Paper> papers = await Task.Run(() =>
            {
                // Papers whose count is 0 are listed as not yet shown.
                return Preference.db_papers.FindAll(p => p.count == 0);
            });
            if (papers != null && papers.Count > 0)
            {
                // フォルダツリーは標準状態にしておく
                SelectTreeWithout(null);

                BrowseData theData = new BrowseData();
                theData.mode = DispMode.未表示;
                theData.selects = selected_paths;
                this.BackColor = Preference.color_bg_notdisp;
                await DisplayPapers(papers, theData);
                Preference.autoFocus = false;
                return true;
            }
            else
            {
                DispError("未表示の壁紙データが見つかりません");
                return false;
            }
        }

        public async Task<bool> DisplayNotDisp()
        {
            return await DisplayNotDisp((string[])null);
        }

        // 未設定の壁紙を表示
        public async Task<bool> DisplayPending(string[] selected_paths)
        {
            List<Paper> papers = await Task.Run(() =>
            {
                // Papers whose resize is 999 make up the pending list.
                return Preference.db_papers.FindAll(p => p.resize == 999);
            });
            if (papers != null && papers.Count > 0)
            {
                // フォルダツリーは標準状態にしておく
                SelectTreeWithout(null);

                BrowseData theData = new BrowseData();
                theData.mode = DispMode.未確定;
                theData.selects = selected_paths;
                this.BackColor = Preference.color_bg_pending;
                await DisplayPapers(papers, theData);
                Preference.autoFocus = false;
                return true;
            }
            else
            {
                DispError("未確定の壁紙データが見つかりません");
                return false;
            }
        }

        public async Task<bool> DisplayPending()
        {
            return await DisplayPending((string[])null);
        }

        /// <summary>
        /// Returns false silently when parsing fails, because ParseSearchText has already shown the
        /// error. Any exception while filtering, such as a regex timeout, is reported as a search
        /// timeout; only papers whose files exist are listed.
        /// </summary>
        public async Task<bool> DisplaySearch(string keyword, string[] selected_paths)
        {
            SearchEquation[][] eqs;
            if ((eqs = ParseSearchText(keyword)) != null)
            {
                bool timeout = false;
                List<Paper> papers = await Task.Run(() =>
                {
                    try {
                        return Preference.db_papers.FindAll(p => IsMatch(p, eqs) && File.Exists(p.path));//ファイルが存在しない場合ダメだよね
                    }
                    catch {
                        timeout = true;
                        return null;
                    }
                });
                if (papers != null && papers.Count > 0)
                {
                    // フォルダツリーは標準状態にしておく
                    SelectTreeWithout(null);

                    BrowseData theData = new BrowseData();
                    theData.mode = DispMode.検索;
                    theData.arg = keyword;
                    theData.selects = selected_paths;
                    this.BackColor = Preference.color_bg_search;
                    await DisplayPapers(papers, theData);
                    Preference.autoFocus = false;
                    return true;
                }
                if (timeout)
                {
                    DispError("検索エンジンがタイムアウトしました");
                }
                else
                {
                    DispError("検索一致する壁紙データが見つかりません");
                }
                return false;
            }
            else
            {
                return false;
            }
        }

        public async Task<bool> DisplaySearch(string keyword)
        {
            return await DisplaySearch(keyword, (string[])null);
        }
            
        /// <summary>
        /// Splits on OR first and AND second, giving an array of OR-groups that each hold
        /// AND-terms. Example: "回数&gt;2 and not 名前//sky or beach" becomes [[count &gt; 2, NOT name
        /// matches sky], [full path matches beach]]. Separators need whitespace on both sides, so
        /// "aandb" stays one term.
        /// </summary>
        private SearchEquation[][] ParseSearchText(string inText)
        {
            if (inText.Length > 0)
            {
                string keyword = inText.Trim();
                Regex sepAND = new Regex(@"\s+and\s+|\s+&&\s+", RegexOptions.IgnoreCase);
                Regex sepOR = new Regex(@"\s+or\s+|\s+\|\|\s+", RegexOptions.IgnoreCase);
                Regex prefNOT = new Regex(@"^(not|!)\s+", RegexOptions.IgnoreCase);
                Regex vsREX = new Regex(@"^(?<ele>フルパス名?|名前|なまえ|親フォルダー?|レイアウト|リサイズ|原点|回数|表示(日時)?)\s*(?<ope>//|>=|<=|=|>|<)\s*(?<val>.+?)$");
                Match m;
                SearchEquation eq;
                int ival;
                DateTime dtval;
                string token;
                // opt is passed by ref from term to term, so "@i foo or bar" also applies the i
                // option to bar.
                string opt = Preference.search_implicit;

                string[] ss1 = sepOR.Split(keyword);
                SearchEquation[][] results = new SearchEquation[ss1.Length][];
                for (int i1 = 0; i1 < ss1.Length; i1++)
                {
                    string[] ss2 = sepAND.Split(ss1[i1]);
                    results[i1] = new SearchEquation[ss2.Length];
                    for (int i2 = 0; i2 < ss2.Length; i2++)
                    {
                        token = ss2[i2];
                        eq = new SearchEquation();
                        m = prefNOT.Match(token);
                        if (m.Success)
                        {
                            // EvalEquation compares each result with eq.result, so false here
                            // inverts the term.
                            eq.result = false;
                            token = token.Substring(m.Index + m.Length);
                        }
                        m = vsREX.Match(token);
                        if (m.Success)
                        {
                            //項目
                            switch (m.Groups["ele"].Value)
                            {
                                case "フルパス名":
                                case "フルパス":
                                    eq.element = SearchElement.FullPath;
                                    break;
                                case "名前":
                                case "なまえ":
                                    eq.element = SearchElement.Name;
                                    break;
                                case "親フォルダー":
                                case "親フォルダ":
                                    eq.element = SearchElement.Parent;
                                    break;
                                case "レイアウト":
                                    eq.element = SearchElement.Layout;
                                    break;
                                case "リサイズ":
                                    eq.element = SearchElement.Resize;
                                    break;
                                case "原点":
                                    eq.element = SearchElement.Origin;
                                    break;
                                case "回数":
                                    eq.element = SearchElement.Count;
                                    break;
                                case "表示":
                                case "表示日時":
                                    eq.element = SearchElement.Display;
                                    break;
                            }
                            //演算子
                            switch (m.Groups["ope"].Value)
                            {
                                case "//":
                                    // Regex matching is refused for count and display time; every
                                    // other element accepts it.
                                    if (eq.element != SearchElement.Count && eq.element != SearchElement.Display)
                                    {
                                        eq.rex = CreateRegex(Unescape(m.Groups["val"].Value), ref opt);
                                        if (eq.rex != null)
                                        {
                                            eq.op = SearchOperator.REGEX;
                                        }
                                        else
                                        {
                                            DispRegexError();
                                            return null;
                                        }
                                    }
                                    else
                                    {
                                        DispError("回数/表示日時に対して文字列検索はできません");
                                        return null;
                                    }
                                    break;
                                case "=": eq.op = SearchOperator.EQ; break;
                                case ">": eq.op = SearchOperator.GT; break;
                                case "<": eq.op = SearchOperator.LT; break;
                                case ">=": eq.op = SearchOperator.GE; break;
                                case "<=": eq.op = SearchOperator.LE; break;
                            }
                            //値
                            if (eq.op != SearchOperator.REGEX)
                            {
                                switch (eq.element)
                                {
                                    case SearchElement.Count:
                                    case SearchElement.Origin:
                                        if (int.TryParse(m.Groups["val"].Value, out ival))
                                        {
                                            eq.val = ival;
                                        }
                                        else
                                        {
                                            DispError("比較式の数値表現に誤りがあります");
                                            return null;
                                        }
                                        break;
                                    case SearchElement.Display:
                                        if(DateTime.TryParse(m.Groups["val"].Value, out dtval))
                                        {
                                            eq.val = dtval.ToString("yyyy/MM/dd HH:mm:ss");
                                        }
                                        else
                                        {
                                            DispError("比較式の日時表現に誤りがあります");
                                            return null;
                                        }
                                        break;
                                    case SearchElement.Layout:
                                    case SearchElement.Resize:
                                        eq.val = m.Groups["val"].Value.Trim();
                                        break;
                                    default:
                                        DispError("フルパス/なまえ/親フォルダに対して比較式は使えません");
                                        return null;
                                }
                            }
                        }
                        else
                        {
                            // A term not in element-operator form is a regex, or literal text,
                            // matched against the full path.
                            eq.rex = CreateRegex(Unescape(token), ref opt);
                            if (eq.rex != null)
                            {
                                eq.element = SearchElement.FullPath;
                                eq.op = SearchOperator.REGEX;
                            }
                            else
                            {
                                DispRegexError();
                                return null;
                            }
                        }
                        results[i1][i2] = eq;
                    }
                }
                return results;
            }
            else
            {
                DispError("検索テキストを入力してください");
            }
            return null;
        }

        /// <summary>
        /// Drops one backslash before and, or or :: between whitespace, so "rock \and roll"
        /// searches for "rock and roll" without being split at "and".
        /// </summary>
        private string Unescape(string text)
        {
            return Regex.Replace(
                text,
                @"(\s\\*)\\(and|or|::)(\s)",
                "$1$2$3",
                RegexOptions.IgnoreCase);
        }

        private void DispRegexError()
        {
            DispError("正規表現に誤りがあります");
        }

        public bool InsertOption(ComboBox inCombo, CommandType inType)
        {
            string option = inType.ToString();
            option = option.Substring(option.Length - 1, 1);
            Regex prfREX = new Regex(@"\s(and|or|not|&&|\|\|)\s+", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
            Regex vsOPE = new Regex(@"\s*\w+\s*(>=|<=|=|>|<)", RegexOptions.IgnoreCase);
            Regex optREX = new Regex(@"\s*@([" + SRCHOPTION + @"]+)\s", RegexOptions.IgnoreCase);
            Match m = prfREX.Match(inCombo.Text, inCombo.SelectionStart);
            int pt = m.Success ? m.Index + m.Length : 0;
            m = vsOPE.Match(inCombo.Text, pt);
            if (m.Success && m.Index == pt)
            {
                return false;
            }
            else
            {
                m = optREX.Match(inCombo.Text, pt);
                if (m.Success && m.Index == pt)
                {
                    if (m.Groups[1].Value.ToLower().Contains(option))
                    {
                        return false;
                    }
                    else
                    {
                        pt = m.Groups[1].Index + m.Groups[1].Length;
                        inCombo.Text = inCombo.Text.Insert(pt, option);
                        pt++;
                    }
                }
                else
                {
                    inCombo.Text = inCombo.Text.Insert(pt, "@" + option + " ");
                    pt += 2;
                }
                inCombo.SelectionLength = 0;
                inCombo.SelectionStart = pt;
                return true;
            }
        }

        private Regex CreateRegex(string token, ref string sopt)
        {
            Regex rex = new Regex(@"^@([" + SRCHOPTION + @"e]+)", RegexOptions.IgnoreCase);
            // A term without its own options gets the carried-over ones as a prefix; a term with
            // its own replaces them, in lower case, for later terms.
            string both = sopt.Length > 0 && !rex.IsMatch(token) ? "@" + sopt + " " + token : token;
            bool rawFlag = false;
            bool wcFlag = false;
            bool quot = false;
            RegexOptions flags = RegexOptions.None;
            Match m = rex.Match(both);
            if (m.Success)
            {
                sopt = m.Groups[1].Value.ToLower();
                // Raw mode is decided before the letters are read, so s, m and e work wherever
                // they appear among the letters.
                if (!rawFlag && sopt.Contains("r") && !sopt.Contains("n")) rawFlag = true;
                foreach (char c in sopt)
                {
                    switch (c)
                    {
                        case 'i': flags |= RegexOptions.IgnoreCase; break;
                        case 's': if (rawFlag)flags |= RegexOptions.Singleline; break;
                        case 'm': if (rawFlag)flags |= RegexOptions.Multiline; break;
                        case 'b': flags |= RegexOptions.RightToLeft; break;
                        case 'e': if (rawFlag)flags |= RegexOptions.ExplicitCapture; break;
                        case 'w': wcFlag = true; break;
                        case 'q': quot = true; break;
                    }
                }
                both = rex.Replace(both, string.Empty);
            }
            both = both.Trim();
            if (!rawFlag)
            {
                // A run of * directly after a non-* character becomes a NUL marker that survives
                // escaping and is turned into .+? afterwards; a * at the very start stays a
                // literal asterisk.
                if (wcFlag) both = Regex.Replace(both, "(?<=[^*\\n])\\*+", "\0");
                both = Regex.Escape(both);
                if (wcFlag) both = both.Replace("\0", ".+?");
                if (quot) both = both.Replace("\"", "\\b");
            }
            try {
                return new Regex(both, flags, TimeSpan.FromSeconds(Preference.search_timeout));
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// True when every term in any one group matches; a group stops at its first failing term,
        /// and an empty search matches nothing.
        /// </summary>
        private bool IsMatch(Paper paper, SearchEquation[][] eqs)
        {
            bool flag;
            foreach (SearchEquation[] eg in eqs)
            {
                flag = true;
                foreach (SearchEquation eq in eg)
                {
                    if (!(flag &= EvalEquation(paper, eq))) break;
                }
                if (flag) return true;
            }
            return false;
        }

        /// <summary>
        /// Each element picks the text compared: full path, file name, parent folder name, layout
        /// or resize text, origin, count or display time. Numeric origin comparisons use
        /// VectorLength, while its regex form matches the origin text.
        /// </summary>
        private bool EvalEquation(Paper paper, SearchEquation eq)
        {
            bool ret;
            switch (eq.element)
            {
                case SearchElement.FullPath:
                    ret = eq.rex.IsMatch(paper.path);
                    break;
                case SearchElement.Name:
                    ret = eq.rex.IsMatch(Path.GetFileName(paper.path));
                    break;
                case SearchElement.Parent:
                    ret = eq.rex.IsMatch(Path.GetFileName(Path.GetDirectoryName(paper.path)));
                    break;
                case SearchElement.Layout:
                    if (eq.op == SearchOperator.REGEX)
                    {
                        ret = eq.rex.IsMatch(Constants.LAYOUTS[paper.layout]);
                    }
                    else
                    {
                        ret = CompareStringEquation(Constants.LAYOUTS[paper.layout], eq);
                    }
                    break;
                case SearchElement.Resize:
                    if (eq.op == SearchOperator.REGEX)
                    {
                        ret = eq.rex.IsMatch(Utility.GetResizeText(paper.resize));
                    }
                    else
                    {
                        ret = CompareStringEquation(Utility.GetResizeText(paper.resize), eq);
                    }
                    break;
                case SearchElement.Origin:
                    if (eq.op == SearchOperator.REGEX)
                    {
                        ret = eq.rex.IsMatch(Utility.PointText(paper));
                    }
                    else
                    {
                        ret = CompareIntEquation(Utility.VectorLength(paper), eq);
                    }
                    break;
                case SearchElement.Count:
                    if (eq.op == SearchOperator.REGEX)
                    {
                        ret = eq.rex.IsMatch(paper.count.ToString());
                    }
                    else
                    {
                        ret = CompareIntEquation(paper.count, eq);
                    }
                    break;
                case SearchElement.Display:
                    if (eq.op == SearchOperator.REGEX)
                    {
                        ret = eq.rex.IsMatch(paper.display);
                    }
                    else
                    {
                        ret = CompareStringEquation(paper.display, eq);
                    }
                    break;
                default:
                    return false;
            }
            return ret == eq.result;
        }

        /// <summary>
        /// A culture-aware, case-insensitive compare; for display times the fixed-width timestamp
        /// text orders chronologically.
        /// </summary>
        private bool CompareStringEquation(string t, SearchEquation eq)
        {
            switch (eq.op)
            {
                case SearchOperator.EQ: return string.Compare(t, eq.StringValue, true) == 0;
                case SearchOperator.GT: return string.Compare(t, eq.StringValue, true) > 0;
                case SearchOperator.LT: return string.Compare(t, eq.StringValue, true) < 0;
                case SearchOperator.GE: return string.Compare(t, eq.StringValue, true) >= 0;
                case SearchOperator.LE: return string.Compare(t, eq.StringValue, true) <= 0;
                default: return false;
            }
        }

        /// <summary>
        /// Compares against the integer parsed in ParseSearchText; an operator with no case here
        /// yields false.
        /// </summary>
        private bool CompareIntEquation(int v, SearchEquation eq)
        {
            switch (eq.op)
            {
                case SearchOperator.EQ: return v == eq.IntValue;
                case SearchOperator.GT: return v > eq.IntValue;
                case SearchOperator.LT: return v < eq.IntValue;
                case SearchOperator.GE: return v >= eq.IntValue;
                case SearchOperator.LE: return v <= eq.IntValue;
                default: return false;
            }
        }

    }
}
