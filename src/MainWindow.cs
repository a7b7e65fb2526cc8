/*
 * Drives the main window of a wallpaper tool. It builds two toolbars and the context menus, sends
 * most menu, toolbar, notify-icon and window-message actions through DoCommand, and links TV, LV
 * and the browse history to each other through their delegates. Showing a paper has two parts:
 * DispPreview draws a simulated screen and a shifted copy of the image, and ShowWallPaper writes
 * the shifted image as a BMP, sets the desktop style in the registry and calls
 * SystemParametersInfo. Most shared state sits in static Preference fields, and
 * Preference.block_event makes DoCommand a no-op while code fills combo boxes. A one-shot
 * threading timer steps through the list by re-arming itself after each shown paper, and
 * minimizing swaps the window for a notify icon and a ControlWindow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Media;
using System.Windows.Forms;

namespace WPS
{
    public partial class MainWindow : Form, IDisposable
    {
        // コンポーネント
        private ToolStrip[] ToolBars;
        /// <summary>
        /// Created in the constructor before the first toolbar is built, because
        /// CreateBrowseHistoryButton is called on it while that toolbar is filled.
        /// </summary>
        public BrowseHistory bHistory;
        /// <summary>
        /// Its tooltip is rebuilt by SetHomePaperTooltip whenever the home data is set or reset,
        /// and after construction.
        /// </summary>
        private ToolStripSplitButton ShowHomeButton;
        /// <summary>
        /// The ToggleTimer case swaps its ImageIndex between IconType24.Start and IconType24.Stop
        /// to show whether the timer is running.
        /// </summary>
        private ToolStripButton TimerButton;
        /// <summary>
        /// CalcTimerSpan parses its text into timer_span. OnLoad fills it from
        /// Preference.timer_period and OnClosing writes it back.
        /// </summary>
        private ToolStripTextBox PeriodBox;
        /// <summary>
        /// Its SelectedIndex is the layout number that DispPreview and ShowWallPaper switch on (0,
        /// 1 or 2). LayoutMenu holds a copy of its items for LV's context menu.
        /// </summary>
        public ToolStripComboBox LayoutCombo;
        public ToolStripMenuItem LayoutMenu;
        /// <summary>
        /// SetupResizeMenu fills its items, and ResizeMenu receives a copy of them, so
        /// SetupResizeMenu must run before ComboBoxToMenuItem.
        /// </summary>
        public ToolStripComboBox ResizeCombo;
        public ToolStripMenuItem ResizeMenu;
        /// <summary>
        /// The first two drop-down entries are fixed. OnGroupMenuOpening rebuilds every entry after
        /// them from Preference.pgroups each time the drop-down opens.
        /// </summary>
        public ToolStripDropDownButton GroupButton;
        /// <summary>
        /// Enter in this box starts a search through OnSearchBoxKeyPress and OnSearchBoxKeyUp. Its
        /// items are kept in step with Preference.search_keywords.
        /// </summary>
        private ToolStripComboBoxEx SearchBox;
        private ToolStripButton ListStyleButton;
        /// <summary>
        /// Its Checked state mirrors Preference.bool_show_taskbar, which decides whether
        /// DispPreview paints taskbar rectangles.
        /// </summary>
        private ToolStripMenuItem ShowTaskBarMenuItem;
        /// <summary>
        /// Visible only while the window is minimized. OnWindowResize toggles it, and its tooltip
        /// text changes with ContWin visibility.
        /// </summary>
        private NotifyIcon notifyIcon;
        // ウィンドウ
        private ControlWindow ContWin;
        /// <summary>
        /// Each of these two windows is recreated by DoCommand when null or disposed; otherwise the
        /// existing one is brought forward.
        /// </summary>
        private SynthesisWindow SynWin;
        private GroupWindow GrpWin;
        // ウィンドウの状態保存
        private FormWindowState preWindowState;
        /// <summary>
        /// Last non-minimized state. WakeupWindow restores the window to it, so a maximized window
        /// comes back maximized.
        /// </summary>
        private FormWindowState saveWindowState;

        // タイマー
        private System.Threading.Timer timer;
        /// <summary>
        /// One-shot timer whose callback brings this window to the foreground after
        /// Preference.timer_delay milliseconds. StartDelayTimer arms it.
        /// </summary>
        private System.Threading.Timer delay;
        /// <summary>
        /// Milliseconds between timer steps, computed by CalcTimerSpan and never below 5000.
        /// </summary>
        private double timer_span;

        // 検索ボックスでのエンターキー押下
        private bool enter_key;

        // 現在壁紙になっている paper.path
        private string prev_paper_path;

        // 壁紙表示時に回数・表示日時の更新を行うか（true / false）
        public bool enable_display_stamp;

        // Susieプラグイン
        public SpiMngx.SpiManager spiManager;

        // 終了処理
        void IDisposable.Dispose() { spiManager.Dispose(); }

        #region オートジェネレートされたコード
        /// <summary>
        /// Container that owns the designer's ImageLists. Dispose(bool) releases it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region 初期化
        /// <summary>
        /// Builds every toolbar and context menu in code, loads Susie plugins and links TV, LV and
        /// bHistory together through their delegates. The timers are created last, so nothing can
        /// fire before construction ends.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            DoubleBuffered = true;

            // One handler serves every command item. OnCommandClick reads the CommandType back
            // from the clicked item's Tag.
            EventHandler f = OnCommandClick;

            // ブラウジング履歴
            bHistory = new BrowseHistory();
            // bHistory reaches LV, the control state and ContWin only through these delegates. The
            // last one reloads ContWin's list only while that window is visible.
            bHistory.Pop += LV.Restore;
            bHistory.GetSelectedPaths += () => LV.SelectedPaths;
            bHistory.EnableControls += EnableControls;
            bHistory.LoadListAndDisplayPaper += () => { if ((ContWin != null) && ContWin.Visible) ContWin.LoadListAndDisplayPaper(); };

            // ツールバー
            ToolBars = new ToolStrip[2];
            {
                #region ツールバー 壁紙関連
                {
                    ToolStrip ts = new ToolStrip();
                    ToolBars[0] = ts;
                    ts.Padding = new Padding(5, 5, 20, 5);
                    ts.Stretch = true;
                    // The ToolBarInfo in Tag carries the dock side and position that OnLoad
                    // restores and OnClosing saves for this toolbar.
                    ts.Tag = Preference.mwin_tbInfos[0];
                    ts.ImageScalingSize = IconList24.ImageSize;
                    ts.ImageList = IconList24;
                    // 接続
                    {
                        ContextMenuStrip cms = new ContextMenuStrip();
                        ToolStripItemCollection items = cms.Items;
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ShowPaper, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ClearPaper, f));
                        items.Add(ToolStripTool.NewToolStripSeparator());
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.SendToApp, f));
                        // The split button's face runs ShowPaper, and its drop-down offers clear
                        // and send-to-app.
                        ToolStripTool.AddSplitButton(ts, CommandType.ShowPaper, IconType24.Display, cms, f);
                    }
                    {
                        ContextMenuStrip cms = new ContextMenuStrip();
                        ToolStripItemCollection items = cms.Items;
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ShowHomePaper, f));
                        items.Add(ToolStripTool.NewToolStripSeparator());
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.SetHomePaper, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ResetHomePaper, f));
                        ShowHomeButton = ToolStripTool.AddSplitButton(ts, CommandType.ShowHomePaper, IconType24.Home, cms, f);
                        // Needs ShowHomeButton assigned on the previous line, because it writes
                        // that button's tooltip.
                        SetHomePaperTooltip();
                    }
                    TimerButton = ToolStripTool.AddButton(ts, CommandType.ToggleTimer, IconType24.Start, f);
                    // Passes a null handler, so editing the period runs no command. The text is
                    // read only when the timer starts.
                    PeriodBox = ToolStripTool.AddTextBox(ts, CommandType.Period, 40, null);
                    ToolStripTool.AddSeparator(ts);
                    // 戻る　進む
                    ToolStripTool.AddButton(ts, CommandType.GoBack, IconType24.GoBack, f);
                    ToolStripTool.AddButton(ts, CommandType.GoForward, IconType24.GoForward, f);
                    ts.Items.Add(bHistory.CreateBrowseHistoryButton());
                    // 上へ
                    ToolStripTool.AddButton(ts, CommandType.MoveToParent, IconType24.MoveToParent, f);
                    // 再表示
                    {
                        ContextMenuStrip cms = new ContextMenuStrip();
                        ToolStripItemCollection items = cms.Items;
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RefreshAll, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RefreshOnly, f));
                        items.Add(ToolStripTool.NewToolStripSeparator());
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CleanUpDB, f));
                        // Clicking the face of the split button runs RefreshAll. RefreshOnly and
                        // CleanUpDB are reached from its drop-down.
                        ToolStripTool.AddSplitButton(ts, CommandType.RefreshAll, IconType24.Refresh, cms, f);
                    }
                    ToolStripTool.AddSeparator(ts);
                    // ツリーを開閉
                    ToolStripTool.AddDropDownButton(ts, CommandType.CollapseOtherTree, IconType24.Tree, "ツリーを開閉", new ToolStripItem[] {
					ToolStripTool.NewToolStripMenuItem(CommandType.ExpandAllTree, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.ExpandLowerTree, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.CollapseOtherTree, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.CollapseLowerTree, f) });
                    // 並べ替え
                    ToolStripTool.AddDropDownButton(ts, CommandType.SortByName, IconType24.Sort, "リストを整列/シャッフル", new ToolStripItem[] {
					ToolStripTool.NewToolStripMenuItem(CommandType.SortByName, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.SortByParent, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.SortByLayout, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.SortByResize, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.SortByOrigin, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.SortByCount, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.SortByDisplay, f),
					ToolStripTool.NewToolStripSeparator(),
					ToolStripTool.NewToolStripMenuItem(CommandType.Shuffle, f) });
                    // 親フォルダを開く
                    ToolStripTool.AddButton(ts, CommandType.OpenParent, IconType24.OpenParent, f);
                    // 新規フォルダ
                    ToolStripTool.AddButton(ts, CommandType.NewFolder, IconType24.NewFolder, f);
                    // 削除
                    ToolStripTool.AddButton(ts, CommandType.Delete, IconType24.Delete, f);
                    ToolStripTool.AddSeparator(ts);
                    // 壁紙設定
                    LayoutCombo = ToolStripTool.AddComboBox(ts, CommandType.Layout, Constants.LAYOUTS, 70, f);
                    // Created with no items. SetupResizeMenu fills it after both toolbars exist.
                    ResizeCombo = ToolStripTool.AddComboBox(ts, CommandType.Resize, null, 75, f);
                    // 表示画像座標
                    ToolStripTool.AddDropDownButton(ts, CommandType.ResetOrigin, IconType24.Origin, "原点座標", new ToolStripItem[] {
					ToolStripTool.NewToolStripMenuItem(CommandType.EditOrigin, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.ResetOrigin, f) });
                    // 回数
                    ToolStripTool.AddDropDownButton(ts, CommandType.ResetCount, IconType24.Count, "回数/表示日時", new ToolStripItem[] {
					ToolStripTool.NewToolStripMenuItem(CommandType.EditCount, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.ResetCount, f),
					ToolStripTool.NewToolStripSeparator(),
					ToolStripTool.NewToolStripMenuItem(CommandType.StampNow, f) });
                    // パスをコピー
                    ToolStripTool.AddDropDownButton(ts, CommandType.CopyPath, IconType24.Copy, "コピー", new ToolStripItem[] {
					ToolStripTool.NewToolStripMenuItem(CommandType.CopyPath, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.CopyName, f),
					ToolStripTool.NewToolStripMenuItem(CommandType.CopyTitle, f) });
                    ToolStripTool.AddSeparator(ts);
                    // オプション
                    ToolStripTool.AddButton(ts, CommandType.Option, IconType24.Option, f);
                    // リスト表示スタイル変更（右寄せ）
                    ListStyleButton = ToolStripTool.AddButton(ts, CommandType.ChangeListStyle, IconType24.Detail, f);
                    // Right alignment pushes this button to the far end of the stretched toolbar.
                    ListStyleButton.Alignment = ToolStripItemAlignment.Right;
                }
                #endregion
                #region ツールバー グループ・検索関連
                {
                    ToolStrip ts = new ToolStrip();
                    ToolBars[1] = ts;
                    ts.Padding = new Padding(5, 5, 20, 5);
                    ts.Stretch = true;
                    ts.Tag = Preference.mwin_tbInfos[1];
                    ts.ImageScalingSize = IconList24.ImageSize;
                    ts.ImageList = IconList24;
                    // 壁紙合成表示
                    ToolStripTool.AddButton(ts, CommandType.Synthesis, IconType24.Synthesis, f);
                    ToolStripTool.AddSeparator(ts);
                    // 壁紙グループ編集
                    GroupButton = ToolStripTool.AddDropDownButton(ts, CommandType.GroupWindow, IconType24.Group, "壁紙グループ編集/選択", new ToolStripItem[] {
					ToolStripTool.NewToolStripMenuItem(CommandType.GroupWindow, f),
					ToolStripTool.NewToolStripSeparator() });
                    // Group entries are rebuilt on each opening, so groups added or removed
                    // elsewhere appear without other refresh code.
                    GroupButton.DropDown.Opening += OnGroupMenuOpening;
                    {
                        ContextMenuStrip cms = new ContextMenuStrip();
                        ToolStripItemCollection items = cms.Items;
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.History, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.NotDisp, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Pending, f));
                        ToolStripTool.AddSplitButton(ts, CommandType.History, IconType24.History, cms, f);
                    }
                    ToolStripTool.AddSeparator(ts);
                    // 検索
                    SearchBox = ToolStripTool.AddComboBox3(ts, CommandType.Search, Preference.search_width, f);
                    SearchBox.KeyPress += OnSearchBoxKeyPress;
                    SearchBox.KeyUp += OnSearchBoxKeyUp;
                    SearchBox.ComboBox.ContextMenuStrip = new ContextMenuStrip();
                    {
                        ToolStripItemCollection items = SearchBox.ComboBox.ContextMenuStrip.Items;
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RemoveKeyword, f));
                        items.Add(ToolStripTool.NewToolStripSeparator());
                        // Each of these items inserts a search option through LV.InsertOption. The
                        // Alt shortcuts work while the box has focus.
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertOption_r, Keys.Alt | Keys.R, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertOption_n, Keys.Alt | Keys.N, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertOption_w, Keys.Alt | Keys.W, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertOption_q, Keys.Alt | Keys.Q, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertOption_i, Keys.Alt | Keys.I, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertOption_s, Keys.Alt | Keys.S, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertOption_m, Keys.Alt | Keys.M, f));
                        items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.InsertOption_b, Keys.Alt | Keys.B, f));
                    }
                }
                #endregion
            }
            // Must run after ResizeCombo exists and before ComboBoxToMenuItem copies its items
            // into ResizeMenu further down.
            SetupResizeMenu();

            // メインウィンドウ サムネイル用コンテキストメニュー
            PB_DISPLAY.ContextMenuStrip = new ContextMenuStrip();
            {
                ToolStripItemCollection items = PB_DISPLAY.ContextMenuStrip.Items;
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.DisplayPreview, f));
                items.Add(ToolStripTool.NewToolStripSeparator());
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ShowPaper, f));
                items.Add(ToolStripTool.NewToolStripSeparator());
                // Keeps a reference so the ShowTaskBar case can flip the check mark together with
                // Preference.bool_show_taskbar.
                items.Add(ShowTaskBarMenuItem = ToolStripTool.NewToolStripMenuItem(CommandType.ShowTaskBar, f));
                ShowTaskBarMenuItem.Checked = Preference.bool_show_taskbar;
            }
            PB_ORIGINAL.ContextMenuStrip = new ContextMenuStrip();
            {
                ToolStripItemCollection items = PB_ORIGINAL.ContextMenuStrip.Items;
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.DisplayPreview, f));
                items.Add(ToolStripTool.NewToolStripSeparator());
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ShowPaper, f));
                items.Add(ToolStripTool.NewToolStripSeparator());
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ResetOrigin, f));
            }

            // 通知アイコン
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            // Reuses the form icon loaded by InitializeComponent, so it must come after that call.
            notifyIcon.Icon = this.Icon;
            notifyIcon.MouseUp += OnNotifyIconMouseUp;

            // Susieプラグインをロード
            spiManager = new SpiMngx.SpiManager((SpiMngx.LoadFlag)0x11000, Preference.pluginsDirsPath);
            // Collects file extensions from every plugin into a '|'-separated list. For each
            // plugin, info numbers 2, 4, 6 and 8 are read in turn, and the loop stops at the first
            // empty one or the first that does not start with "*.". For example, "*.abc" from one
            // plugin and "*.xyz" from another give "abc|xyz".
            StringBuilder sb = new StringBuilder();
            foreach (SpiMngx.SusiePlugin sp in spiManager.Plugins)
            {
                for (int j = 1; j < 5; ++j)
                {
                    string fex = sp.GetPluginInfo(2 * j);
                    if (fex.Length > 0 && fex.StartsWith("*."))
                    {
                        if (sb.Length > 0) sb.Append("|");
                        sb.Append(fex.Substring(2));
                    }
                    else break;
                }
            }
            // Stores the joined extension list for the rest of the program; it is an empty string
            // when no plugin reports a pattern.
            Preference.consts_exts2 = sb.ToString();

            Utility.Setup(this);

            TV.SetFont();
            TV.SetForeColor();
            TV.SetBackColor();
            TV.ImageList = IconList16B;
            // Both ImageIndex and SelectedImageIndex default to the closed-folder icon of
            // IconList16B.
            TV.ImageIndex = TV.SelectedImageIndex = (int)IconType16B.FolderClose;
            TV.Setup();
            TV.DispTitle += DispTitle;
            TV.DispError += OnDispError;
            TV.EnableControls += EnableControls;
            // TV asks LV to show folders, restore states and move files through these delegates
            // instead of calling LV directly.
            TV.DisplayFolder += LV.DisplayFolder;
            TV.Restore += LV.Restore;
            TV.RenameTooltips += LV.RenameTooltips;
            TV.MoveCopyFiles += LV.MoveCopyFiles;
            TV.AfterMoveCopyFiles += LV.AfterMoveCopyFiles;
            TV.ResetBrowseHistory += bHistory.Reset;
            LV.SetFont();
            LV.SmallImageList = IconList16B;
            LV.Setup();
            // LV raises every command through DoCommand, so its actions also respect block_event.
            LV.DoCommand += DoCommand;
            LV.ClearPictureBox += ClearPictureBox;
            // These lambdas let LV move the toolbar combos to a paper's layout and resize indexes.
            LV.SetLayoutIndex += (int x) => { LayoutCombo.SelectedIndex = x; };
            LV.SetResizeIndex += (int x) => { ResizeCombo.SelectedIndex = x; };
            LV.DispPreview += (Paper p) => DispPreview(p);
            LV.ClearPreview += DispPreview;
            LV.DispMessage += OnDispMessage;
            LV.DispError += OnDispError;
            LV.DispTitle += DispTitle;
            LV.DispCount += OnDispCount;
            LV.EnableControls += EnableControls;
            LV.GetSubFolderPaths += TV.GetSubFolderPaths;
            LV.SelectTree += TV.SelectTree;
            LV.SelectTreeWithout += TV.SelectTreeWithout;
            LV.TreeViewBeginUpdate += TV.BeginUpdate;
            LV.TreeViewEndUpdate += TV.EndUpdate;
            LV._BlockSelectTree += TV.BlockSelectTree;
            LV.AddTree += TV.AddTree;
            LV.RemoveTree += TV.RemoveTree;
            LV.RenameTree += TV.RenameTree;
            LV.PushBrowseHistory += bHistory.Push;
            // Indexes 27 and 26 are Detail.png and Thumbnail.png in IconList24, so the button
            // shows the detail icon when b is true.
            LV.ChangeListStyleIcon += (bool b) => { ListStyleButton.ImageIndex = b ? 27 : 26; };
            LV.UpdateSynthesisPreview += (Paper p) => { if (SynWin != null) SynWin.UpdatePreview(p); };
            LV.UpdateGroupPreview += (Paper p) => { if (GrpWin != null) GrpWin.UpdatePreview(p); };
            // LV reads IsShownPaper through this delegate, so it sees whether its selection is the
            // current wallpaper.
            LV.IsShownPaper += () => IsShownPaper;

            // フォルダツリービュー用コンテキストメニュー
            TV.ContextMenuStrip = new ContextMenuStrip();
            {
                ToolStripItemCollection items = TV.ContextMenuStrip.Items;
                ToolStripMenuItem menuItem;
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem(CommandType.MoveToParent, f));
                // ShortcutKeyDisplayString only shows text in the menu. Backspace itself is
                // handled elsewhere.
                menuItem.ShortcutKeyDisplayString = Keys.Back.ToString();
                // 再表示
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem("最新の状態に更新"));
                {
                    ToolStripItemCollection cs = menuItem.DropDownItems;
                    // These shortcut keys are the same ones set on LV's menu below, so either
                    // control's menu shows the same bindings.
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RefreshAll, Keys.Control | Keys.R, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RefreshOnly, Keys.Shift | Keys.Control | Keys.R, f));
                    cs.Add(ToolStripTool.NewToolStripSeparator());
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CleanUpDB, Keys.Control | Keys.D, f));
                }
                // ツリー
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem("ツリーを開閉"));
                {
                    ToolStripItemCollection cs = menuItem.DropDownItems;
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ExpandAllTree, Keys.Control | Keys.Alt | Keys.O, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ExpandLowerTree, Keys.Control | Keys.Alt | Keys.Shift | Keys.O, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CollapseOtherTree, Keys.Control | Keys.Alt | Keys.W, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CollapseLowerTree, Keys.Control | Keys.Alt | Keys.Shift | Keys.W, f));
                }
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.OpenParent, Keys.Control | Keys.O, f));
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.NewFolder, Keys.Control | Keys.N, f));
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Delete, Keys.Delete, f));
                items.Add(ToolStripTool.NewToolStripSeparator());
                // コピー
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem("コピー"));
                {
                    ToolStripItemCollection cs = menuItem.DropDownItems;
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CopyPath, Keys.Control | Keys.C, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CopyName, Keys.Shift | Keys.Control | Keys.C, f));
                }
                items.Add(ToolStripTool.NewToolStripSeparator());
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Rename, Keys.F2, f));
            }

            // リストビュー用コンテキストメニュー
            LV.ContextMenuStrip = new ContextMenuStrip();
            // Before the menu opens, the layout and resize submenus get check marks matching the
            // combos.
            LV.ContextMenuStrip.Opening += OnListMenuOpening;
            {
                ToolStripItemCollection items = LV.ContextMenuStrip.Items;
                ToolStripMenuItem menuItem;
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem(CommandType.ShowPaper, f));
                menuItem.ShortcutKeyDisplayString = Keys.Return.ToString();
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem(CommandType.MoveToParent, f));
                menuItem.ShortcutKeyDisplayString = Keys.Back.ToString();
                // 再表示
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem("最新の状態に更新"));
                {
                    ToolStripItemCollection cs = menuItem.DropDownItems;
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RefreshAll, Keys.Control | Keys.R, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.RefreshOnly, Keys.Shift | Keys.Control | Keys.R, f));
                    cs.Add(ToolStripTool.NewToolStripSeparator());
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CleanUpDB, Keys.Control | Keys.D, f));
                }
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.OpenParent, Keys.Control | Keys.O, f));
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.NewFolder, Keys.Control | Keys.N, f));
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Delete, Keys.Delete, f));
                items.Add(ToolStripTool.NewToolStripSeparator());
                // レイアウト
                items.Add(LayoutMenu = ToolStripTool.NewToolStripMenuItem(CommandType.Layout, (EventHandler)null));
                // Copies LayoutCombo's items into the submenu. LayoutMenu itself has a null
                // handler, so only its children act.
                ToolStripTool.ComboBoxToMenuItem(LayoutCombo, LayoutMenu.DropDownItems);
                // リサイズ
                items.Add(ResizeMenu = ToolStripTool.NewToolStripMenuItem(CommandType.Resize, (EventHandler)null));
                ToolStripTool.ComboBoxToMenuItem(ResizeCombo, ResizeMenu.DropDownItems);
                // 原点座標
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem("原点座標"));
                {
                    ToolStripItemCollection cs = menuItem.DropDownItems;
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.EditOrigin, Keys.Control | Keys.G, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ResetOrigin, Keys.Control | Keys.Alt | Keys.G, f));
                }
                // 回数
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem("回数/表示日時"));
                {
                    ToolStripItemCollection cs = menuItem.DropDownItems;
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.EditCount, Keys.Control | Keys.E, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ResetCount, Keys.Control | Keys.Alt | Keys.E, f));
                    cs.Add(ToolStripTool.NewToolStripSeparator());
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.StampNow, Keys.Control | Keys.T, f));
                }
                // コピー
                items.Add(menuItem = ToolStripTool.NewToolStripMenuItem("コピー"));
                {
                    ToolStripItemCollection cs = menuItem.DropDownItems;
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CopyPath, Keys.Control | Keys.C, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CopyName, Keys.Shift | Keys.Control | Keys.C, f));
                    cs.Add(ToolStripTool.NewToolStripMenuItem(CommandType.CopyTitle, Keys.Control | Keys.Alt | Keys.C, f));
                }
                items.Add(ToolStripTool.NewToolStripSeparator());
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.Rename, Keys.F2, f));
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.SelectAll, Keys.Control | Keys.A, f));
                items.Add(ToolStripTool.NewToolStripSeparator());
                // リスト表示スタイル
                items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ChangeListStyle, Keys.Control | Keys.L, f));
            }

            // 初期化
            preWindowState = FormWindowState.Normal;
            // block_event must start false, or DoCommand would ignore every command.
            Preference.block_event = false;
            Preference.timerIsActive = false;
            enter_key = false;
            Preference.autoFocus = true;
            // Empty means no wallpaper has been set in this session, so the first ShowPaper always
            // counts.
            prev_paper_path = string.Empty;
            enable_display_stamp = true;
            // The callback runs on a thread-pool thread; Invoke moves NextPaperByTimer onto the UI
            // thread, which owns the controls. It is created without a due time, so it stays idle
            // until StartTimer.
            timer = new System.Threading.Timer((s) => {
                Invoke((MethodInvoker)(() => {
                    NextPaperByTimer(1);
                }));
            });
            // Also created idle; StartDelayTimer arms it once for each wake-up.
            delay = new System.Threading.Timer((s) =>
            {
                Invoke((MethodInvoker)(() =>
                {
                    WinAPI.SetForegroundWindow(Handle);
                }));
            });
        }
        #endregion

        #region コマンド

        /// <summary>
        /// Central dispatcher for every CommandType. Each case may clear enable_msg when it shows
        /// its own status text, or clear enable_focus when focus should stay elsewhere. After the
        /// switch, the menu title is shown and LV gets focus. Commands are ignored while
        /// Preference.block_event is set. Several cases jump to ShowPaper with goto case to set the
        /// wallpaper again.
        /// </summary>
        public async void DoCommand(CommandType type)
        {
            if (Preference.block_event) return;

            // Both flags start true, so a case with no special handling shows its menu title in
            // the status bar and returns focus to LV.
            bool enable_focus = true;
            bool enable_msg = true;
            switch (type)
            {
                // Only a selected paper is shown. If ShowWallPaper fails, it has already reported
                // the error, and the menu title is shown after it.
                case CommandType.ShowPaper:
                    if (LV.SelectIsPaper)
                    {
                        if (ShowWallPaper(LV.SelectedPaper))
                        {
                            // 回数更新
                            if (enable_display_stamp && ModifierKeys != Keys.Shift && LV.SelectedPaper.path != prev_paper_path)
                                LV.ChangeCount(LV.selectedItem, LV.SelectedPaper.count + 1);
                            // 回数/表示日時順で再整列かつ表示（最小化時・タイマー再生中は除外）
                            if (WindowState != FormWindowState.Minimized && !Preference.timerIsActive)
                                LV.ResortCountAndDisplay();
                            // コントロールウィンドウの選択位置を更新
                            if (ContWin != null) ContWin.SelectListItem(LV.selectedItem.Index);
                            // ステータスバー文字更新
                            OnDispMessage($"「{Preference.GetDisplayRelativePath(LV.SelectedPaper.path)}」を壁紙表示しました");
                            // 現在の壁紙のパスを保存
                            prev_paper_path = LV.SelectedPaper.path;

                            enable_msg = false;
                        }
                    }
                    break;

                case CommandType.ClearPaper:
                    // Passes a one-character string instead of an image path, so no layout is set
                    // and no BMP is written.
                    ShowWallPaper("\0");
                    break;

                case CommandType.SendToApp:
                    if (LV.SelectIsPaper)
                    {

                        // ファイルに関連付けられたアプリケーションで開く
                        Utility.OpenFolder(LV.SelectedPaper.path);
                        // The file opens in another program, so focus is not pulled back to LV.
                        enable_focus = false;
                    }
                    break;

                case CommandType.ShowHomePaper:
                    // When the home browse state is restored, control continues in ShowPaper with
                    // the restored selection. On failure RestoreHomeBrowseData has already shown
                    // an error.
                    if (await RestoreHomeBrowseData())
                    {
                        goto case CommandType.ShowPaper;
                    }
                    enable_msg = false;
                    break;

                case CommandType.SetHomePaper:
                    if (LV.SelectIsPaper)
                    {
                        // ホーム画像登録
                        Preference.homeBrowseData = new BrowseData
                        {
                            mode = Preference.nowBrowseData.mode,
                            arg = Preference.nowBrowseData.arg,
                            selects = LV.SelectedPaths
                        };
                        SetHomePaperTooltip();
                    }
                    else
                    {
                        // エラーメッセージ
                        OnDispError("リストで壁紙を選択してください");
                        enable_msg = false;
                    }
                    break;

                case CommandType.ResetHomePaper:
                    Preference.homeBrowseData = null;
                    SetHomePaperTooltip();
                    break;

                case CommandType.ToggleTimer:
                    // Stopping re-sorts the list, re-enables the controls that EnableControls
                    // turned off while the timer was active, and plays a sound.
                    if (Preference.timerIsActive)
                    {
                        // タイマー停止
                        StopTimer();
                        Preference.timerIsActive = false;
                        TimerButton.ImageIndex = (int)IconType24.Start;
                        if (ContWin != null) ContWin.TimerButton.ImageIndex = (int)IconType16.Start;
                        // 終了したら元の順番に並べ替え
                        if (WindowState != FormWindowState.Minimized)
                            LV.ResortCountAndDisplay();
                        // ボタン類を更新
                        EnableControls();
                        if (ContWin != null) ContWin.EnableControls();
                        // ステータスバー更新
                        DispStatus();
                        // 通知音を出力
                        PlayMessageSound();
                    }
                    else
                    {
                        // 壁紙項目数のチェック
                        if (LV.PaperCount > 1)
                        {
                            // タイマー開始
                            Preference.timerIsActive = true;
                            TimerButton.ImageIndex = (int)IconType24.Stop;
                            if (ContWin != null) ContWin.TimerButton.ImageIndex = (int)IconType16.Stop;
                            CalcTimerSpan();
                            // Step 0 shows the currently selected paper first, or the next paper
                            // after it if a folder is selected. NextPaperByTimer then arms the
                            // one-shot timer.
                            NextPaperByTimer(0);
                            // ボタン類を更新
                            if (ContWin != null) ContWin.EnableControls();
                            // ステータスバー更新
                            DispStatus();
                            // 通知音を出力
                            PlayMessageSound();
                        }
                        else
                        {
                            OnDispError("壁紙項目数が1以下なのでタイマー表示することはできません");
                        }
                        enable_msg = false;
                    }
                    break;

                case CommandType.Layout:
                    // The new layout is written to the selection. If that paper is the current
                    // wallpaper, it is set again right away.
                    LV.ChangeLayout(LayoutCombo.SelectedIndex);
                    if (IsShownPaper) goto case CommandType.ShowPaper; // 壁紙再表示
                    break;

                case CommandType.Resize:
                    LV.ChangeResize(ResizeCombo.SelectedIndex);
                    if (IsShownPaper) goto case CommandType.ShowPaper; // 壁紙再表示
                    break;

                case CommandType.EditOrigin:
                    if (LV.SelectIsPaper)
                    {
                        // Begins in-place editing of the origin cell, so focus must stay on the
                        // editor.
                        LV.StartEdit(ColumnType.Origin);
                        enable_focus = false;
                    }
                    break;

                case CommandType.ResetOrigin:
                    LV.ResetOrigin();
                    break;

                case CommandType.EditCount:
                    if (LV.SelectIsPaper)
                    {
                        LV.StartEdit(ColumnType.Count);
                        enable_focus = false;
                    }
                    break;

                case CommandType.ResetCount:
                case CommandType.StampNow:
                    // One call serves both commands. True resets the count, false stamps the
                    // current time.
                    LV.ChangeCount(type == CommandType.ResetCount);
                    break;

                case CommandType.GoBack:
                    await bHistory.GoBack();
                    break;

                case CommandType.GoForward:
                    await bHistory.GoForward();
                    break;

                case CommandType.RefreshAll:
                    // The expanded nodes are stored before reloading the root and restored after
                    // it, so a refresh keeps the tree's open state.
                    TV.StoreExpandedTrees();
                    enable_msg = await TV.LoadRoot();
                    TV.RestoreExpandedTrees();
                    break;

                case CommandType.RefreshOnly:
                    // Reloads only LV from the current browse data. The result decides whether the
                    // menu title message appears.
                    enable_msg = await LV.Restore(Preference.nowBrowseData);
                    break;

                case CommandType.CleanUpDB:
                    // x becomes the number of entries removed: the count before minus the count
                    // after, for example 120 - 117 = 3.
                    int x = Preference.db_papers.Count;
                    Preference.db_papers.RemoveAll((pp) => !File.Exists(pp.path));
                    x -= Preference.db_papers.Count;
                    // With nothing removed, enable_msg stays true and the plain menu title is
                    // shown instead.
                    if (x != 0) { OnDispMessage($"データベースから{x}項目を削除しました"); enable_msg = false; }
                    break;

                case CommandType.NewFolder:
                    await LV.CreateNewFolderItem();
                    enable_focus = false;
                    break;

                case CommandType.Delete:
                    // The focused control decides what gets deleted. Group and synthesis windows
                    // are closed first so they hold no item being removed.
                    if (LV.Focused)
                    {
                        ForceCloseOtherWindow();
                        enable_msg = LV.DeleteItems();
                    }
                    else if (TV.Focused)
                    {
                        ForceCloseOtherWindow();
                        enable_msg = TV.RemoveTree();
                    }
                    break;

                case CommandType.CopyName:
                case CommandType.CopyTitle:
                case CommandType.CopyPath:
                    // Copying follows focus too. With neither control focused, nothing is copied
                    // and only the title is shown.
                    if (LV.Focused) { enable_msg = LV.CopyItems(type); }
                    else if (TV.Focused) { enable_msg = TV.CopyTree(type); }
                    break;


                case CommandType.MoveToParent:
                    // Returns without a message or focus change when moving up is not possible,
                    // for example at the root.
                    if (!await MoveToParent()) return;
                    break;

                case CommandType.OpenParent:
                    // LV opens the folder holding the selected paper, and TV opens the node's own
                    // folder path stored in its Tag.
                    if (LV.Focused && LV.IsSelected)
                    {
                        Utility.OpenParent(LV.SelectedPaper.path);
                        enable_focus = false;
                    }
                    else if (TV.Focused && TV.IsSelected)
                    {
                        Utility.OpenFolder((string)TV.SelectedNode.Tag);
                        enable_focus = false;
                    }
                    else
                    {
                        OnDispError("選択項目がないので開くことができません");
                        enable_msg = false;
                    }
                    break;

                case CommandType.Rename:
                    if (LV.Focused && LV.IsSelected)
                    {
                        string path = LV.SelectedPaper.path;
                        // Renaming starts only when the path still exists. Otherwise an error is
                        // shown and the title message is suppressed.
                        if (Utility.Exists(path))
                        {
                            ForceCloseOtherWindow();
                            LV.StartEdit(ColumnType.Name);
                            enable_focus = false;
                        }
                        else
                        {
                            OnDispError(Utility.FileErrorMessage(path, "リネームできません"));
                            enable_msg = false;
                        }
                    }
                    else if (TV.Focused && TV.IsSelected)
                    {
                        string path = (string)TV.SelectedNode.Tag;
                        if (Directory.Exists(path))
                        {
                            ForceCloseOtherWindow();
                            TV.StartEdit();
                            enable_focus = false;
                        }
                        else
                        {
                            OnDispError(Utility.FileErrorMessage(path, "リネームできません"));
                            enable_msg = false;
                        }
                    }
                    break;

                case CommandType.Synthesis:
                    // One synthesis window at a time: a new one is made only when none exists or
                    // the old one is disposed; otherwise the existing one is raised.
                    if (SynWin == null || SynWin.IsDisposed)
                    {
                        SynWin = new SynthesisWindow(this);
                        SynWin.Show();
                    }
                    else
                    {
                        WinAPI.WakeupWindow(SynWin.Handle);
                        enable_msg = false;
                    }
                    enable_focus = false;
                    break;

                case CommandType.GroupWindow:
                    // Same single-instance rule as the synthesis window, with an error message
                    // when it is already open.
                    if (GrpWin == null || GrpWin.IsDisposed)
                    {
                        GrpWin = new GroupWindow(this);
                        GrpWin.Show();
                    }
                    else
                    {
                        WinAPI.WakeupWindow(GrpWin.Handle);
                        OnDispError("壁紙グループ編集ウィンドウは既に開いています");
                        enable_msg = false;
                    }
                    enable_focus = false;
                    break;

                case CommandType.History:
                    // History, NotDisp and Pending replace the LV contents. Each result decides
                    // whether the title message appears.
                    enable_msg = await LV.DisplayHistory();
                    break;

                case CommandType.NotDisp:
                    enable_msg = await LV.DisplayNotDisp();
                    break;

                case CommandType.Pending:
                    enable_msg = await LV.DisplayPending();
                    break;

                case CommandType.Search:
                    // The Search command is ignored while Shift alone is held.
                    if (ModifierKeys != Keys.Shift) await DoSearch();
                    break;

                case CommandType.RemoveKeyword:
                    // Removes the selected keyword from both the box and
                    // Preference.search_keywords, at matching indexes.
                    RemoveTextFromComboBox(SearchBox.ComboBox, Preference.search_keywords);
                    enable_focus = false;
                    break;

                case CommandType.InsertOption_r:
                case CommandType.InsertOption_n:
                case CommandType.InsertOption_w:
                case CommandType.InsertOption_q:
                case CommandType.InsertOption_i:
                case CommandType.InsertOption_s:
                case CommandType.InsertOption_m:
                case CommandType.InsertOption_b:
                    // Returns at once, so neither the menu title nor LV focus interrupts typing in
                    // the search box.
                    if (!LV.InsertOption(SearchBox.ComboBox, type)) OnDispError("検索オプションをセットできません");
                    return; // enable_focus は不要

                case CommandType.SelectAll:
                    LV.SelectAllItems();
                    break;

                case CommandType.ExpandAllTree:
                    TV.ExpandAllTree();
                    enable_focus = false;
                    break;

                case CommandType.CollapseOtherTree:
                    TV.CollapseOtherTree();
                    enable_focus = false;
                    break;

                case CommandType.ExpandLowerTree:
                    TV.ExpandCollapseLowerTree(true);
                    enable_focus = false;
                    break;

                case CommandType.CollapseLowerTree:
                    TV.ExpandCollapseLowerTree(false);
                    enable_focus = false;
                    break;

                case CommandType.SortByName:
                    LV.RelativeSort(ColumnType.Name);
                    break;

                case CommandType.SortByParent:
                    LV.RelativeSort(ColumnType.Parent);
                    break;

                case CommandType.SortByLayout:
                    LV.RelativeSort(ColumnType.Layout);
                    break;

                case CommandType.SortByResize:
                    LV.RelativeSort(ColumnType.Resize);
                    break;

                case CommandType.SortByOrigin:
                    LV.RelativeSort(ColumnType.Origin);
                    break;

                case CommandType.SortByCount:
                    LV.RelativeSort(ColumnType.Count);
                    break;

                case CommandType.SortByDisplay:
                    LV.RelativeSort(ColumnType.Display);
                    break;

                case CommandType.Shuffle:
                    // -1 is used here in place of a ColumnType column.
                    LV.RelativeSort(-1);
                    break;

                case CommandType.ChangeListStyle:
                    // Flips the saved preference and applies it. OnClosing saves column widths
                    // only after switching back to detail style.
                    Preference.list_view_detail = !Preference.list_view_detail;
                    LV.ChangeListStyle(Preference.list_view_detail);
                    break;

                case CommandType.Option:
                    OpenOptionWindow();
                    break;

                case CommandType.DisplayPreview:
                    // The preview is always redrawn. Thumbnail and window updates and the
                    // wallpaper re-show run only when the command itself is DisplayPreview, not
                    // when ShowTaskBar jumps here.
                    if (LV.SelectIsPaper)
                    {
                        DispPreview(LV.selectedItem);
                        if (type == CommandType.DisplayPreview)
                        {
                            LV.UpdateThumbnail();
                            if (SynWin != null) SynWin.UpdatePreview(LV.SelectedPaper);
                            if (GrpWin != null) GrpWin.UpdatePreview(LV.SelectedPaper);
                            if (IsShownPaper) goto case CommandType.ShowPaper; // オプションで背景色を変えた時の為に再表示しておく
                        }
                    }
                    break;

                case CommandType.ShowTaskBar:
                    // Flips the taskbar overlay setting and its check mark, then redraws the
                    // preview through the DisplayPreview case.
                    ShowTaskBarMenuItem.Checked = Preference.bool_show_taskbar = !Preference.bool_show_taskbar;
                    goto case CommandType.DisplayPreview;

                case CommandType.ShowHideContWindow:
                    if (ContWin != null && ContWin.Visible)
                    {
                        HideContWindow();
                    }
                    else
                    {
                        ShowContWindow();
                    }
                    break;

                case CommandType.WakeupWindow:
                    // Saves ContWin visibility before Show, because restoring triggers
                    // OnWindowResize, which hides ContWin. The window goes back to
                    // saveWindowState, Normal or Maximized.
                    if (WindowState == FormWindowState.Minimized)
                    {
                        Preference.cwin_show = ContWin != null && ContWin.Visible;
                        Show();
                        WindowState = saveWindowState;
                        OnWindowResize(this, EventArgs.Empty); // Mono では Resize が来ないので，戻したときの処理をここで
                    }
                    else
                    {
                        // When not minimized, the window is only brought forward after the delay
                        // timer fires.
                        StartDelayTimer();
                    }
                    break;

                case CommandType.ExitApp:
                    // Stored before Close, because OnClosing disposes ContWin and its visibility
                    // is lost.
                    Preference.cwin_show = ContWin != null && ContWin.Visible;
                    Close();
                    return; // enable_focus は不要
            }
            // Constants.GetMenuTitle gives the status text for this command.
            if (enable_msg) OnDispMessage(Constants.GetMenuTitle(type));
            if (enable_focus) LV.Focus();
        }

        /// <summary>
        /// Enables or disables each command item in both toolbars and the four context menus from
        /// nine conditions. Every condition is false while the timer is active, so the timer run
        /// leaves the UI mostly locked.
        /// </summary>
        private void EnableControls()
        {
            // Index meaning: 0 timer idle, 1 a paper selected, 2 a selection in whichever of TV or
            // LV has focus, 3 and 4 history back and forward, 5 history menu, 6 LV has items, 7
            // CanMoveToParent, 8 browsing a folder.
            bool[] b =
            {
				!Preference.timerIsActive,
				!Preference.timerIsActive && LV.SelectIsPaper,
				!Preference.timerIsActive && ((TV.Focused && TV.IsSelected) || (LV.Focused && LV.IsSelected)),
				!Preference.timerIsActive && bHistory.CanGoBack,
				!Preference.timerIsActive && bHistory.CanGoForward,
				!Preference.timerIsActive && bHistory.EnableBrowseHistoryMenu,
				!Preference.timerIsActive && LV.items.Count > 0,
				!Preference.timerIsActive && CanMoveToParent,
				!Preference.timerIsActive && Preference.nowBrowseData != null && Preference.nowBrowseData.mode == DispMode.フォルダ
			};
            // All six collections are walked, so the same command gets the same state everywhere
            // it appears.
            EnableControls(ToolBars[0].Items, b);
            EnableControls(ToolBars[1].Items, b);
            EnableControls(TV.ContextMenuStrip.Items, b);
            EnableControls(LV.ContextMenuStrip.Items, b);
            EnableControls(PB_DISPLAY.ContextMenuStrip.Items, b);
            EnableControls(PB_ORIGINAL.ContextMenuStrip.Items, b);
        }

        /// <summary>
        /// Walks a collection recursively, going into drop-down, split-button and menu sub-items,
        /// then sets Enabled on items whose Tag is a CommandType.
        /// </summary>
        private void EnableControls(ToolStripItemCollection inItems, bool[] b)
        {
            foreach (ToolStripItem item in inItems)
            {
                // 配下も再帰的に確認する
                if (item is ToolStripDropDownButton)
                {
                    EnableControls(((ToolStripDropDownButton)item).DropDownItems, b);
                }
                else if (item is ToolStripSplitButton)
                {
                    EnableControls(((ToolStripSplitButton)item).DropDownItems, b);
                }
                else if ((item is ToolStripMenuItem) && (((ToolStripMenuItem)item).HasDropDownItems))
                {
                    EnableControls(((ToolStripMenuItem)item).DropDownItems, b);
                }
                // Items whose Tag is not a CommandType, such as the group entries tagged with a
                // PaperGroup, are left alone.
                if ((item.Tag != null) && (item.Tag.GetType() == typeof(CommandType)))
                {
                    switch ((CommandType)item.Tag)
                    {
                        case CommandType.ShowPaper:
                        case CommandType.SendToApp:
                        case CommandType.Layout:
                        case CommandType.Resize:
                        case CommandType.EditOrigin:
                        case CommandType.ResetCount:
                        case CommandType.EditCount:
                        case CommandType.StampNow:
                            item.Enabled = b[1];
                            break;

                        case CommandType.ClearPaper:
                        case CommandType.ShowHomePaper:
                        case CommandType.Period:
                        case CommandType.RefreshAll:
                        case CommandType.NewFolder:
                        case CommandType.GroupWindow:
                        case CommandType.Synthesis:
                        case CommandType.History:
                        case CommandType.Search:
                        case CommandType.DisplayPreview:
                        case CommandType.ExpandAllTree:
                        case CommandType.ExpandLowerTree:
                        case CommandType.CollapseOtherTree:
                        case CommandType.CollapseLowerTree:
                        case CommandType.SortByName:
                        case CommandType.SortByParent:
                        case CommandType.SortByLayout:
                        case CommandType.SortByResize:
                        case CommandType.SortByOrigin:
                        case CommandType.SortByCount:
                        case CommandType.SortByDisplay:
                        case CommandType.Shuffle:
                        case CommandType.Option:
                            item.Enabled = b[0];
                            break;

                        case CommandType.GoBack:
                            item.Enabled = b[3];
                            break;

                        case CommandType.GoForward:
                            item.Enabled = b[4];
                            break;

                        case CommandType.BrowseHistory:
                            item.Enabled = b[5];
                            break;

                        case CommandType.RefreshOnly:
                            item.Enabled = b[8];
                            break;

                        case CommandType.Delete:
                        case CommandType.CopyPath:
                        case CommandType.CopyName:
                        case CommandType.CopyTitle:
                        case CommandType.OpenParent:
                        case CommandType.Rename:
                            item.Enabled = b[2];
                            break;

                        case CommandType.MoveToParent:
                            item.Enabled = b[7];
                            break;

                        case CommandType.SelectAll:
                            item.Enabled = b[6];
                            break;

                        // Commands not listed, ToggleTimer among them, keep their state, so the
                        // timer button stays usable while the timer runs.
                        default:
                            break;
                    }
                }
            }
        }
        #endregion

        #region ウィンドウプロシージャー
        /// <summary>
        /// A message sent to this window with that number wakes it through WakeupWindow.
        /// base.WndProc still runs for every message.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // WM_APP
            if (m.Msg == 0x8000)
            {
                DoCommand(CommandType.WakeupWindow);
            }
            base.WndProc(ref m);
        }
        #endregion

        #region WPSが関与するイベント
        /// <summary>
        /// Restores saved window, toolbar, splitter, column and search state while the window is
        /// hidden. It then loads the folder tree and only then makes the form visible. Opacity is 0
        /// from the designer until the end, so the half-restored layout is never seen.
        /// </summary>
        private async void OnLoad(object sender, EventArgs e)
        {
            // Kept hidden until the last line, so restoring layout and loading the tree do not
            // flash on screen.
            Visible = false;

            // ウィンドウのプロパティにフォルダパスを保存しておく
            WinAPI.SetProp(Handle, Preference.userDirPath, (int)Handle);
            // ウィンドウ位置と大きさを復元
            Location = Preference.mwin_pos;
            // The toolbars are placed into the top or bottom panel according to each
            // ToolBarInfo.dock: 0 means top, any other value means bottom.
            Size = Preference.mwin_size;
            // ツールバーの位置を復元
            TSContainer.TopToolStripPanel.SuspendLayout();
            TSContainer.BottomToolStripPanel.SuspendLayout();
            foreach (ToolStrip ts in ToolBars)
            {
                ToolBarInfo tbInfo = (ToolBarInfo)ts.Tag;
                ts.Location = tbInfo.position;
                if (tbInfo.dock == 0)
                {
                    TSContainer.TopToolStripPanel.Controls.Add(ts);
                }
                else
                {
                    TSContainer.BottomToolStripPanel.Controls.Add(ts);
                }
            }
            TSContainer.TopToolStripPanel.ResumeLayout();
            TSContainer.BottomToolStripPanel.ResumeLayout();
            // スプリッタの位置を復元
            if (Preference.mwin_spl < MWIN_SPL.ClientSize.Height) MWIN_SPL.SplitterDistance = MWIN_SPL.ClientSize.Height - Preference.mwin_spl;
            // These two distances are restored as saved; the outer splitter is restored in the
            // line above from a stored height. See OnClosing.
            PB_SPL.SplitterDistance = Preference.pb_spl;
            TREELIST_SPL.SplitterDistance = Preference.treelist_spl;
            // ピクチャボックスの背景色
            PB_DISPLAY.BackColor = Preference.color_bg_display;
            PB_ORIGINAL.BackColor = Preference.color_bg_original;
            // リスト列幅・順
            for (int i = 0; i < LV.Columns.Count; i++)
            {
                LV.Columns[i].Width = Preference.list_col_width[i];
                // Column i gets its saved width and display order.
                LV.Columns[i].DisplayIndex = Preference.list_col_order[i];
            }
            // リスト表示スタイル
            LV.ChangeListStyle(Preference.list_view_detail);
            // その他諸々
            PeriodBox.Text = Preference.timer_period;
            // The status label starts as manual display, since timerIsActive was set false in the
            // constructor.
            DispStatus();
            if (Preference.search_keywords.Count > 0)
            {
                // DoCommand returns at once while block_event is set, so selecting item 0 here
                // starts no search.
                Preference.block_event = true;
                foreach (string s in Preference.search_keywords)
                    SearchBox.Items.Add(s);
                SearchBox.SelectedIndex = 0;
                Preference.block_event = false;
            }
            // ルートツリー読み込み
            await TV.LoadRoot();
            // Expanded nodes are restored only when the preference to resume them is on; OnClosing
            // stores them under the same condition.
            if (Preference.folder_tree_resume_expands) TV.RestoreExpandedTrees();
            // Keyboard focus starts on LV.
            ActiveControl = LV;
            // 選択ノードを横スクロールさせずに表示
            if (TV.SelectedNode != null) TV.EnsureVisibleWithoutRightScrolling(TV.SelectedNode);

            // 起動完了のメッセージ
            OnDispMessage(string.Format("起動完了 （Susieプラグイン：{0}）", spiManager.ImagePlugins.Count));

            // Opacity 1 is set before Visible, so the form appears fully drawn.
            Opacity = 1;
            Visible = true;
        }

        /// <summary>
        /// Releases the timers, child windows and notify icon, then saves window, toolbar, column
        /// and browse state and writes the preference files. The window property set in OnLoad is
        /// removed at the end.
        /// </summary>
        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // タイマー・ウィンドウの破棄
            if (timer != null)
            {
                // The timer is stopped before disposal, so no queued step runs on a closing form.
                StopTimer();
                timer.Dispose();
            }
            delay.Dispose();
            if (GrpWin != null) GrpWin.Dispose();
            if (SynWin != null) SynWin.Dispose();
            // Closes ContWin if it is visible, disposes it, and clears the field.
            DisposeControlWindow();
            notifyIcon.Dispose();
            // ウィンドウ状態（通常とき）
            if (WindowState == FormWindowState.Normal)
            {
                // Geometry is saved only in Normal state, so the stored size and position are
                // never those of a minimized or maximized window.
                Preference.mwin_pos = Location;
                Preference.mwin_size = Size;
                // Stored as the height of the lower pane, not the splitter distance. Client height
                // 515 with distance 350 stores 165; in OnLoad, a client height of 600 then gives
                // distance 600 - 165 = 435, so the lower pane keeps its size.
                Preference.mwin_spl = MWIN_SPL.ClientSize.Height - MWIN_SPL.SplitterDistance;
                Preference.pb_spl = PB_SPL.SplitterDistance;
                Preference.treelist_spl = TREELIST_SPL.SplitterDistance;
            }
            // ツールバーの位置
            foreach (ToolStrip ts in ToolBars)
            {
                ToolBarInfo tbInfo = (ToolBarInfo)ts.Tag;
                // A toolbar whose parent is not the top panel is saved as bottom-docked (1).
                tbInfo.dock = (ts.Parent == TSContainer.TopToolStripPanel) ? 0 : 1;
                tbInfo.position = ts.Location;
            }
            // リスト列幅・順を保存（リスト表示スタイルは元に戻しておく）
            LV.ChangeListStyle(true);
            // The loop runs after the switch back to detail style, so the saved widths and order
            // are those of detail columns.
            for (int i = 0; i < LV.Columns.Count; i++)
            {
                Preference.list_col_width[i] = LV.Columns[i].Width;
                Preference.list_col_order[i] = LV.Columns[i].DisplayIndex;
            }
            // その他
            if (Preference.folder_tree_resume_expands) TV.StoreExpandedTrees();
            // Keeps the current selection inside the browse data that is saved with the
            // preferences.
            Preference.nowBrowseData.selects = LV.SelectedPaths;
            Preference.timer_period = PeriodBox.Text;
            // Preferences, the paper database and the group text are each saved here, once per
            // close.
            Preference.SavePref();
            Preference.SavePapers();
            Preference.SavePaperGroupsText();
            WinAPI.RemoveProp(this.Handle, Preference.userDirPath);
        }

        /// <summary>
        /// Acts only when WindowState really changes. Minimizing hides the form behind the notify
        /// icon and shows ContWin if it was showing before. Restoring hides ContWin and the icon,
        /// re-sorts and resets the list style, and raises the window after the delay timer.
        /// </summary>
        private void OnWindowResize(object sender, EventArgs e)
        {
            if (WindowState != preWindowState)
            {
                switch (WindowState)
                {
                    case FormWindowState.Minimized:
                        // 通知アイコン
                        notifyIcon.Visible = true;
                        // The form is hidden, so it leaves the taskbar while minimized.
                        this.Hide();
                        // リスト表示スタイル
                        if (!Preference.list_view_detail) LV.ChangeListStyle(true);
                        // コントロールウィンドウ
                        if (ContWin == null) ContWin = new ControlWindow(this);
                        // ContWin appears only when Preference.cwin_show is set; that flag is
                        // saved before each wake-up and exit.
                        if (Preference.cwin_show) ShowContWindow();
                        break;

                    case FormWindowState.Normal:
                    case FormWindowState.Maximized:
                        // The restore steps run only when coming back from minimized, not when
                        // switching between Normal and Maximized.
                        if (preWindowState == FormWindowState.Minimized)
                        {
                            // 通知アイコン
                            notifyIcon.Visible = false;
                            // コントロールウィンドウ
                            if (ContWin != null) HideContWindow();
                            // リスト表示スタイル
                            if (!Preference.timerIsActive) LV.ResortCountAndDisplay();
                            if (!Preference.list_view_detail) LV.ChangeListStyle(false);
                            // Raising the window is delayed through the delay timer rather than
                            // done right away.
                            StartDelayTimer();
                        }
                        // Updated for Normal and Maximized only, so WakeupWindow never restores to
                        // Minimized.
                        saveWindowState = WindowState;
                        break;
                }
                preWindowState = WindowState;
            }
        }
        #endregion

        #region アクセスキー
        private void OnCommandClick(object sender, EventArgs e)
        {
            // Every item wired to this handler must carry a CommandType in Tag or null; null does
            // nothing.
            ToolStripItem tsb = (ToolStripItem)sender;
            if (tsb.Tag != null) DoCommand((CommandType)tsb.Tag);
        }
        #endregion

        #region ピクチャボックス
        /// <summary>
        /// Double-clicking either picture box sets the selected paper as wallpaper.
        /// </summary>
        private void OnPictureBoxDoubleClick(object sender, EventArgs e)
        {
            DoCommand(CommandType.ShowPaper);
        }

        /// <summary>
        /// Ctrl+left-click on the original image moves the paper's origin to the clicked pixel. The
        /// click is mapped from client coordinates into the zoomed image rectangle, then into image
        /// pixels.
        /// </summary>
        private void OnPictureBoxOriginalMouseDown(object sender, MouseEventArgs e)
        {
            if ((ModifierKeys == Keys.Control) && (e.Button == MouseButtons.Left) && (PB_ORIGINAL.Image != null))
            {
                // Zoom 表示された画像の矩形（Mono の PictureBox には ImageRectangle がない）
                Size cs = PB_ORIGINAL.ClientSize, zs = PB_ORIGINAL.Image.Size;
                // Zoom scale that fits the whole image. Client 400x300 and image 800x400 give
                // min(0.5, 0.75) = 0.5.
                double r = Math.Min((double)cs.Width / zs.Width, (double)cs.Height / zs.Height);
                zs = new Size((int)(zs.Width * r), (int)(zs.Height * r));
                // The scaled image is centered: continuing the example, a 400x200 image sits at
                // (0, 50) in the 400x300 client.
                Rectangle targetRect = new Rectangle((cs.Width - zs.Width) / 2, (cs.Height - zs.Height) / 2, zs.Width, zs.Height);
                int x = e.Location.X - targetRect.X;
                int y = e.Location.Y - targetRect.Y;
                // Clicks in the empty margins around the zoomed image are ignored.
                if ((x >= 0) && (y >= 0) && (x < targetRect.Width) && (y < targetRect.Height))
                {
                    // A click at client (100, 150) becomes offset (100, 100) and then image pixel
                    // (100*800/400, 100*400/200) = (200, 200).
                    x = x * PB_ORIGINAL.Image.Width / targetRect.Width;
                    y = y * PB_ORIGINAL.Image.Height / targetRect.Height;
                    Paper paper = LV.SelectedPaper;
                    // The new origin is the old origin minus the click, folded by MyMod2 into a
                    // range around zero. With ox 0 and width 800, 0 - 200 gives 600 from MyMod and
                    // then -200.
                    LV.ChangeOriginAndResort(MyMod2(paper.ox - x, PB_ORIGINAL.Image.Width), MyMod2(paper.oy - y, PB_ORIGINAL.Image.Height));
                }
            }
        }

        /// <summary>
        /// Modulo that always returns a value in [0, qmax) even for negative q, by first adding
        /// enough multiples of qmax. q -7, qmax 5: -7/5 truncates to -1, tmp is 2, and (-7 + 10) %
        /// 5 = 3. qmax must not be zero.
        /// </summary>
        private int MyMod(int q, int qmax)
        {
            int tmp = (q < 0) ? (1 - q / qmax) : 0;
            return (q + qmax * tmp) % qmax;
        }
        /// <summary>
        /// Folds MyMod's result into [-(qmax - qmax/2), qmax/2). For qmax 5, r 3 is not below 2, so
        /// 3 - 5 = -2 is returned.
        /// </summary>
        private int MyMod2(int q, int qmax)
        {
            int r = MyMod(q, qmax);
            return (r < (qmax / 2)) ? r : (r - qmax);
        }
        #endregion

        #region グループ・検索
        /// <summary>
        /// Removes every entry after the first two fixed ones, then adds one entry per PaperGroup
        /// with OnGroupMenuSelected as its handler.
        /// </summary>
        private void OnGroupMenuOpening(object sender, CancelEventArgs e)
        {
            while (GroupButton.DropDownItems.Count > 2) GroupButton.DropDownItems.RemoveAt(2);
            EventHandler f = OnGroupMenuSelected;
            foreach (PaperGroup p in Preference.pgroups)
                GroupButton.DropDownItems.Add(ToolStripTool.NewToolStripMenuItem(p, f));
        }

        public async void OnGroupMenuSelected(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            // The menu item's Tag holds the PaperGroup, and its id picks the group to show.
            await LV.DisplayGroup(((PaperGroup)menuItem.Tag).id);
        }

        private void OnSearchBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            int keychar = (int)e.KeyChar;
            // 13 and 10 are the carriage-return and line-feed characters. Marking them handled
            // stops the combo from acting on Enter itself; the search runs on KeyUp through the
            // flag.
            if ((keychar == 13) || (keychar == 10))
            {
                e.Handled = true;
                enter_key = true;
            }
        }

        /// <summary>
        /// Runs the search once per Enter, clearing the flag first so a second KeyUp does nothing.
        /// </summary>
        private async void OnSearchBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (enter_key)
            {
                enter_key = false;
                await DoSearch();
            }
        }
        
        private async Task DoSearch()
        {
            // The keyword goes into the history, and the status text is set, only when the search
            // succeeds. Focus moves to LV either way.
            if (await LV.DisplaySearch(SearchBox.Text))
            {
                AddTextToComboBox(SearchBox.ComboBox, Preference.search_keywords, Preference.search_max);
                OnDispMessage(SearchBox.ToolTipText);
            }
            LV.Focus();
        }

        /// <summary>
        /// Check marks are set only when a paper is selected; otherwise the submenus keep their
        /// previous marks.
        /// </summary>
        private void OnListMenuOpening(object sender, CancelEventArgs e)
        {
            if (LV.SelectIsPaper)
            {
                ToolStripTool.SetCheckMarkToSubmenu(LayoutMenu.DropDownItems, LayoutCombo.SelectedIndex);
                ToolStripTool.SetCheckMarkToSubmenu(ResizeMenu.DropDownItems, ResizeCombo.SelectedIndex);
            }
        }
        #endregion

        #region ステータスストリップ
        private void PlayMessageSound()
        {
            SystemSounds.Asterisk.Play();
        }

        private void OnDispMessage(string msg)
        {
            // Only the text before the first CRLF is shown, so multi-line messages fit the
            // one-line status label.
            string[] lines = msg.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            MSG.Text = lines[0];
        }

        /// <summary>
        /// Same text as a normal message, plus the system beep.
        /// </summary>
        private void OnDispError(string msg)
        {
            OnDispMessage(msg);
            SystemSounds.Beep.Play();
        }

        /// <summary>
        /// Shows "selected / listed" for LV and, in TOTAL, the size of the paper database.
        /// </summary>
        private void OnDispCount()
        {
            COUNT.Text = $"{LV.SelectedIndices.Count} / {LV.items.Count}";
            TOTAL.Text = $"{Preference.db_papers.Count}";
        }

        private void DispTitle()
        {
            // The title is "[header] file", for example "[mode|keyword] relative path" while a
            // search is shown.
            Text = Constants.GetWindowTitle("[" + GetTitleHeader() + "] " + GetTitleFile());
        }

        /// <summary>
        /// Group mode shows the group title, or 行方不明 when no group has the stored id. Search mode
        /// shows the keyword. Every other mode returns only the mode name without the separator.
        /// </summary>
        public string GetTitleHeader()
        {
            // フォルダ名・グループ名・検索キーワード
            string fgs;
            switch (Preference.nowBrowseData.mode)
            {
                case DispMode.グループ:
                    PaperGroup pGroup = Preference.pgroups.Find((g) => g.id == Preference.nowBrowseData.arg);
                    fgs = (pGroup == null) ? "行方不明" : pGroup.title;
                    break;
                case DispMode.検索:
                    fgs = Preference.nowBrowseData.arg;
                    break;
                default:
                    return Preference.nowBrowseData.mode.ToString();
            }
            return Preference.nowBrowseData.mode + "|" + fgs;
        }

        /// <summary>
        /// Returns 未選択 when nothing is selected in LV.
        /// </summary>
        private string GetTitleFile()
        {
            return (LV.selectedItem != null) ? Preference.GetDisplayRelativePath(LV.SelectedPaper.path) : "未選択";
        }

        /// <summary>
        /// Red text marks the timer mode; manual mode uses the default color.
        /// </summary>
        private void DispStatus()
        {
            STAT.Text = (Preference.timerIsActive ? "タイマー" : "手動") + "表示";
            STAT.ForeColor = Preference.timerIsActive ? Color.Red : DefaultForeColor;
        }
        #endregion

        #region ノーティファイアイコン
        /// <summary>
        /// Left-click behaviour depends on the modifier and on ContWin. Plain click steps to the
        /// next paper while ContWin is hidden and wakes the main window while it is shown; Ctrl
        /// does the reverse. Shift steps back, Alt toggles ContWin, middle-click returns to the
        /// origin paper while ContWin is hidden, and right-click opens a new menu. The left-click
        /// actions other than Alt need ContWin, which exists only after the first minimize.
        /// </summary>
        private void OnNotifyIconMouseUp(object sender, MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    switch (ModifierKeys)
                    {
                        case Keys.None:
                            if (ContWin != null) { if (ContWin.Visible) { DoCommand(CommandType.WakeupWindow); } else { ContWin.SetNextPaper(1); } }
                            break;
                        case Keys.Shift:
                            if (ContWin != null) ContWin.SetNextPaper(-1);
                            break;
                        case Keys.Control:
                            if (ContWin != null) { if (ContWin.Visible) { ContWin.SetNextPaper(+1); } else { DoCommand(CommandType.WakeupWindow); } }
                            break;
                        case Keys.Alt:
                            DoCommand(CommandType.ShowHideContWindow);
                            break;
                    }
                    break;

                case MouseButtons.Right:
                    ShowNotifyIconMenu(NotifyIconMenu());
                    break;

                case MouseButtons.Middle:
                    if ((ContWin != null) && (!ContWin.Visible)) ContWin.ReturnToOrigin();
                    break;
            }
        }

        /// <summary>
        /// Builds a new menu on each call, with wake-up, show/hide ContWin and exit items routed
        /// through OnCommandClick.
        /// </summary>
        public ContextMenuStrip NotifyIconMenu()
        {
            ContextMenuStrip ret = new ContextMenuStrip();
            EventHandler f = OnCommandClick;
            ret.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.WakeupWindow, f));
            ret.Items.Add(ToolStripTool.NewToolStripSeparator());
            ret.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ShowHideContWindow, f));
            ret.Items.Add(ToolStripTool.NewToolStripSeparator());
            ret.Items.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ExitApp, f));
            // BeginInvoke delays disposal to a later message, so the clicked item's handler still
            // runs on a live menu.
            ret.Closed += (s, e) => BeginInvoke((MethodInvoker)ret.Dispose); // 項目のクリックを済ませてから
            return ret;
        }

        /// <summary>
        /// Attaches the menu only for this one call and detaches it again, so the icon shows no
        /// menu of its own on other clicks.
        /// </summary>
        private void ShowNotifyIconMenu(ContextMenuStrip menu)
        {
            if (menu == null) return;
            notifyIcon.ContextMenuStrip = menu;
            // Finds NotifyIcon's non-public ShowContextMenu method through reflection and invokes
            // it to pop up the menu.
            MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
            mi.Invoke(notifyIcon, null);
            notifyIcon.ContextMenuStrip = (ContextMenuStrip)null;
        }
        #endregion

        #region コントロールウィンドウ
        /// <summary>
        /// Along with showing ContWin, the icon tooltip changes to the click help for that state.
        /// </summary>
        private void ShowContWindow()
        {
            ContWin.ShowWindow();
            notifyIcon.Text = "左クリック：メインウィンドウにもどる\r\n右クリック：コンテキストメニュー";
        }

        public void HideContWindow()
        {
            // Size and location are saved before hiding, so the next ShowWindow can reuse them.
            ContWin.SaveWindowSizeLocation();
            ContWin.Hide();
            notifyIcon.Text = "左クリック：次の壁紙\r\nShift+左クリック：前の壁紙\r\n中クリック：起点の壁紙\r\n右クリック：コンテキストメニュー";
        }

        /// <summary>
        /// Closes ContWin if visible, disposes it, and sets the field to null, so later code
        /// creates a new one.
        /// </summary>
        private void DisposeControlWindow()
        {
            if (ContWin != null)
            {
                if (ContWin.Visible) ContWin.Close();
                ContWin.Dispose();
                ContWin = null;
            }
        }
        #endregion

        #region その他Windows

        /// <summary>
        /// Closes the group and synthesis windows when they are visible. Used before deleting,
        /// renaming or changing accepted extensions.
        /// </summary>
        private void ForceCloseOtherWindow()
        {
            if ((GrpWin != null) && GrpWin.Visible)
            {
                GrpWin.Close();
            }
            if ((SynWin != null) && SynWin.Visible)
            {
                SynWin.Close();
            }
        }
        #endregion

        #region タイマー・通知ウィンドウ
        /// <summary>
        /// Arms the timer once, with no period; NextPaperByTimer re-arms it after each successful
        /// step.
        /// </summary>
        private void StartTimer()
        {
            timer.Change((long)timer_span, Timeout.Infinite);
        }

        private void StopTimer()
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Adds every number-plus-unit pair in the period text into milliseconds, using "1h" when
        /// the box is empty. "1h30m" gives 1*60*60*1000 + 30*60*1000 = 5,400,000. Text with no unit
        /// matches nothing and ends at the 5000 floor.
        /// </summary>
        private void CalcTimerSpan()
        {
            // IgnoreCase lets the regex match upper-case units, but the captured group keeps the
            // typed case, so the switch below lists both cases.
            Match m = Regex.Match((PeriodBox.TextLength > 0) ? PeriodBox.Text : "1h", @"([0-9.]+)\s*(d|h|m|s)", RegexOptions.IgnoreCase);
            timer_span = 0;
            while (m.Success)
            {
                double z;
                if (double.TryParse(m.Groups[1].Value, out z))
                {
                    // Each unit converts to the next smaller one and falls through with goto case:
                    // d ×24, h ×60, m ×60, s ×1000. A number that fails TryParse, such as "1.2.3",
                    // is skipped.
                    switch (m.Groups[2].Value)
                    {
                        case "s":
                        case "S":
                            z *= 1000;
                            break;
                        case "m":
                        case "M":
                            z *= 60;
                            goto case "s";
                        case "h":
                        case "H":
                            z *= 60;
                            goto case "m";
                        case "d":
                        case "D":
                            z *= 24;
                            goto case "h";
                    }
                    timer_span += z;
                }
                m = m.NextMatch();
            }
            // The timer never runs faster than one step every 5 seconds.
            timer_span = Math.Max(timer_span, 5000);
        }

        /// <summary>
        /// A successful step re-arms the one-shot timer. A failed step runs ToggleTimer, which
        /// stops the timer because it is still active, and then reports why.
        /// </summary>
        private void NextPaperByTimer(int step)
        {
            if (SetNextPaper(step))
            {
                StartTimer();
            }
            else
            {
                DoCommand(CommandType.ToggleTimer);
                OnDispError("次の壁紙が見つからないので，タイマーを停止します");
            }
        }

        /// <summary>
        /// Arms the one-shot foreground timer with Preference.timer_delay milliseconds.
        /// </summary>
        private void StartDelayTimer()
        {
            delay.Change(Preference.timer_delay, Timeout.Infinite);
        }
        #endregion

        #region ピクチャボックス
        /// <summary>
        /// True when the selected paper's path equals the last path set as wallpaper.
        /// </summary>
        private bool IsShownPaper
        {
            get { return LV.SelectIsPaper && (LV.SelectedPaper.path == prev_paper_path); }
        }

        /// <summary>
        /// Both picture boxes have their images disposed and cleared. Checking for null first makes
        /// repeated calls harmless.
        /// </summary>
        private void ClearPictureBox()
        {
            if (PB_DISPLAY.Image != null)
            {
                PB_DISPLAY.Image.Dispose();
                PB_DISPLAY.Image = null;
            }
            if (PB_ORIGINAL.Image != null)
            {
                PB_ORIGINAL.Image.Dispose();
                PB_ORIGINAL.Image = null;
            }
        }

        /// <summary>
        /// Called with no paper, it only resets the two labels.
        /// </summary>
        private void DispPreview()
        {
            DispPreview((Paper)null);
        }

        /// <summary>
        /// The ListViewItem's Tag holds its Paper.
        /// </summary>
        private void DispPreview(ListViewItem item)
        {
            DispPreview((Paper)item.Tag);
        }

		// 元画像とディスプレイのプレビューを表示
		private void DispPreview(Paper paper)
		{
			// Builds two previews: PB_DISPLAY shows the screen as the wallpaper would cover it,
			// with taskbars and fit information, and PB_ORIGINAL shows the shifted image marked
			// where it overflows or falls short. With a null paper only the labels reset.
			if (paper != null)
			{
				// 引数のScreenオブジェクトを元に，タスクバー用の矩形を返す匿名デリゲート
				Func<Screen, Rectangle> ScreenToTask = (s) => {
					// 左タスクバー
					if (s.Bounds.X != s.WorkingArea.X) return new Rectangle(s.Bounds.X, s.Bounds.Y, s.WorkingArea.X - s.Bounds.X, s.Bounds.Height);
					// 上タスクバー
					if (s.Bounds.Y != s.WorkingArea.Y) return new Rectangle(s.Bounds.X, s.Bounds.Y, s.Bounds.Width, s.WorkingArea.Y - s.Bounds.Y);
					// 右タスクバー
					if (s.Bounds.Width != s.WorkingArea.Width) return new Rectangle(s.WorkingArea.Right, s.Bounds.Y, s.Bounds.Width - s.WorkingArea.Width, s.Bounds.Height);
					// 下タスクバー
					if (s.Bounds.Height != s.WorkingArea.Height) return new Rectangle(s.Bounds.X, s.WorkingArea.Bottom, s.Bounds.Width, s.Bounds.Height - s.WorkingArea.Height);
					// タスクバーの領域はなし
					return new Rectangle();
				};
				// One taskbar rectangle per screen. fullRect grows to the union of all screen
				// bounds, which is the canvas used for tiling.
				List<Rectangle> taskList = new List<Rectangle>();
				int prim_scrx = Screen.PrimaryScreen.Bounds.Width;
				int prim_scry = Screen.PrimaryScreen.Bounds.Height;
				Rectangle fullRect = new Rectangle();
				foreach (Screen s in Screen.AllScreens)
				{
					taskList.Add(ScreenToTask(s));
					fullRect = Rectangle.Union(fullRect, s.Bounds);
				}
				// pbox_x0 and pbox_y0 keep the unscaled image size for the original-image label.
				Image img = Utility.LoadImage(paper.path);
				int pbox_x0 = img.Width;
				int pbox_y0 = img.Height;
				// 自動サイズ
				if (paper.resize == 999) AutoResize(paper, img.Width, img.Height, prim_scrx, prim_scry);
				// Sets paper.wx and paper.wy from the resize setting, after AutoResize on the line
				// above has picked one when needed.
				CalcPaperWxWy(paper, img.Width, img.Height);
				// タイル表示の場合は全スクリーン分の画像を作成する
				Bitmap imgScreen = null;
				// Tiled layout (1) needs the whole multi-screen area; other layouts need only the
				// primary screen.
				if (paper.layout != 1)
				{
					imgScreen = new Bitmap(prim_scrx, prim_scry);
				}
				else
				{
					imgScreen = new Bitmap(fullRect.Width, fullRect.Height);
				}
				// 情報表示と画像合成
				Graphics gr = Graphics.FromImage(imgScreen);
				StringBuilder sb = new StringBuilder();
				const string str = " → ";
				// The label text starts as "original size → ", then each layout appends its own
				// fit description.
				WriteInfo(sb, img.Width, img.Height);
				sb.Append(str);
				int paperx = 0;
				int papery = 0;
				// Layouts 0 and 1 replace img with a shifted copy sized wx by wy, and using
				// disposes the loaded original. Layout 2 keeps the loaded image.
				if (paper.layout != 2) using (Image src = img) img = ShiftedImage(src, paper, false);
				switch (paper.layout)
				{
					case 0: // 中央
						// Positive means the image overflows each side by that many pixels;
						// negative means a margin. wx 2400 on a 1920-wide screen gives 240, and wx
						// 1600 gives -160.
						paperx = (paper.wx - prim_scrx) / 2;
						papery = (paper.wy - prim_scry) / 2;
						WriteInfo(sb, paper.wx, paperx, paper.wy, papery, true);
						// はみ出ない場合は背景色で塗りつぶし
						if (paperx < 0 || papery < 0) gr.FillRectangle(SystemBrushes.Desktop, 0, 0, prim_scrx, prim_scry);
						// Drawing at minus the offset centers the image: at x -240 for overflow,
						// at x 160 for a margin.
						gr.DrawImage(img, -paperx, -papery, paper.wx, paper.wy);
						// Negatives are clamped to 0, so the centered layout marks only overflow
						// on the original image later.
						if (paperx < 0) paperx = 0;
						if (papery < 0) papery = 0;
						break;
					case 1: // 並べて表示
						// サイズ計算
						int nums_x = 0; int nums_y = 0;
						// tilex is the covered width, and paperx is the signed error (positive
						// overflow, negative shortfall) used for marking later. nums_x is how many
						// tiles to draw and cntx how many count toward tilex.
						int tilex = CalcTilingSize(paper.wx, fullRect.Width, out paperx, out nums_x, out int cntx);
						int tiley = CalcTilingSize(paper.wy, fullRect.Height, out papery, out nums_y, out int cnty);
						WriteInfo(sb, paper.wx, paper.wy);
						sb.Append($"　 [{fullRect.Left}, {fullRect.Top}] - [{fullRect.Right}, {fullRect.Bottom}] = ");
						WriteInfo(sb, tilex, paperx, tiley, papery, false);
						sb.Append(" = ");
						WriteInfo(sb, cntx, cnty);

						// タイル状に並べて描画
						for (int x = 0; x < nums_x; x++) { for (int y = 0; y < nums_y; y++) { gr.DrawImage(img, paper.wx * x, paper.wy * y, paper.wx, paper.wy); } }

						// マルチディスプレイのとき
						if (Screen.AllScreens.Length > 1)
						{
							Rectangle s;
							// Pen and brush colors come from Preference.color_multi_border and
							// color_multi_except; the 5-pixel border outlines each screen.
							Pen bp = new Pen(Preference.color_multi_border, 5);

							// Starts as the whole canvas and loses each screen's rectangle,
							// leaving the areas no screen covers.
							Region excludeRegion = new Region(new Rectangle(0, 0, fullRect.Width, fullRect.Height));
							foreach (Screen d in Screen.AllScreens)
							{
								s = new Rectangle(d.Bounds.Left, d.Bounds.Top, d.Bounds.Width, d.Bounds.Height);
								// Screen bounds are in desktop coordinates, and fullRect.Left and
								// Top may be negative, so each screen is shifted into canvas
								// coordinates.
								s.Offset(-fullRect.Left, -fullRect.Top);
								// スクリーンの領域を除外
								excludeRegion.Exclude(s);
								// スクリーンに枠線
								gr.DrawRectangle(bp, s);
							}
							// スクリーン外の部分を塗りつぶし
							if (!excludeRegion.IsEmpty(gr)) using (var exceptBrush = new SolidBrush(Preference.color_multi_except)) gr.FillRegion(exceptBrush, excludeRegion);
							bp.Dispose();
							excludeRegion.Dispose();
						}
						break;
					case 2: // 拡大表示
						WriteInfo(sb, prim_scrx, prim_scry);
						// Layout 2 stretches the image over the full primary screen, ignoring the
						// aspect ratio.
						gr.DrawImage(img, 0, 0, prim_scrx, prim_scry);
						break;
				}

				// タスクバーの描画
				if (Preference.bool_show_taskbar)
				{
					// The fill's alpha is Preference.color_opacity_taskbar. Screens without a
					// taskbar give an empty rectangle and are skipped by the width check.
					SolidBrush taskBrush = new SolidBrush(Color.FromArgb(Preference.color_opacity_taskbar, Preference.color_fg_taskbar));
					foreach (Rectangle rt in taskList)
					{
						if (rt.Width > 0)
						{
							Rectangle taskRect = rt;
							// The offset is the same as for the multi-screen border, so taskbars
							// land where their screens are on the canvas.
							taskRect.Offset(-fullRect.Left, -fullRect.Top);
							gr.FillRectangle(taskBrush, taskRect);
						}
					}
					taskBrush.Dispose();
				}

				LBL_DISPLAY.Text = "[ディスプレイ] " + sb.ToString();
				// The screen preview is assigned before the overlay below, which only draws on
				// img.
				PB_DISPLAY.Image = imgScreen;
				// はみ出し・不足部分の塗りつぶし
				if (paperx != 0 || papery != 0)
				{
					// The Graphics is moved from the screen canvas to img, so the overflow and
					// shortfall strips go on the original-image preview.
					gr.Dispose();
					gr = Graphics.FromImage(img);
					SolidBrush whiteSpace = null;
					if (paperx != 0)
					{
						// Converts the screen-pixel error into image pixels using the ratio of
						// img.Width to wx; for a shifted img both are wx, so the value is
						// unchanged.
						paperx = CalcFraction(paperx, img.Width, paper.wx);
						if (paperx > 0)
						{
							whiteSpace = new SolidBrush(Color.FromArgb(Preference.color_opacity, Preference.color_over));
							// Overflow is colored with color_over: the centered layout overflows
							// on both sides, so the left strip is painted too, and the tiled
							// layout paints only the right strip starting at img.Width - paperx.
							if (paper.layout == 0) gr.FillRectangle(whiteSpace, 0, 0, paperx, img.Height);
							paperx = img.Width - paperx;
							gr.FillRectangle(whiteSpace, paperx, 0, img.Width, img.Height);
						}
						else
						{
							whiteSpace = new SolidBrush(Color.FromArgb(Preference.color_opacity, Preference.color_under));
							// A shortfall is colored with color_under as a strip of that width at
							// the left edge. A tile error of -120 paints x 0 to 120.
							paperx = -paperx;
							gr.FillRectangle(whiteSpace, 0, 0, paperx, img.Height);
						}
					}
					if (papery != 0)
					{
						// The brush from the horizontal pass is disposed before a new one replaces
						// it.
						whiteSpace?.Dispose();
						papery = CalcFraction(papery, img.Height, paper.wy);
						if (papery > 0)
						{
							whiteSpace = new SolidBrush(Color.FromArgb(Preference.color_opacity, Preference.color_over));
							if (paper.layout == 0) gr.FillRectangle(whiteSpace, 0, 0, img.Width, papery);
							papery = img.Height - papery;
							gr.FillRectangle(whiteSpace, 0, papery, img.Width, img.Height);
						}
						else
						{
							whiteSpace = new SolidBrush(Color.FromArgb(Preference.color_opacity, Preference.color_under));
							papery = -papery;
							gr.FillRectangle(whiteSpace, 0, 0, img.Width, papery);
						}
					}
					// At least one of the two passes ran, since entering this block needed paperx
					// or papery to be non-zero, so a brush exists here.
					whiteSpace.Dispose();
				}
				// Utility.PaperInfoText uses the unscaled size saved at the start.
				LBL_ORIGINAL.Text = "[元画像] " + Utility.PaperInfoText(pbox_x0, pbox_y0, paper, 1);
				PB_ORIGINAL.Image = img;
				// Disposes whichever Graphics is current: the canvas one, or the img one after the
				// overlay swap.
				gr.Dispose();
			}
			else
			{
				// With no paper the labels keep only their prefixes. The images stay as they were;
				// ClearPictureBox removes them.
				LBL_DISPLAY.Text = "[ディスプレイ] ";
				LBL_ORIGINAL.Text = "[元画像] ";
			}
		}

        // 壁紙描画情報
        private void WriteInfo(StringBuilder inSB, int wx, int dx, int wy, int dy, bool isX2)
        {
            // Writes "w x h", appending a signed offset only where it is non-zero, with "x2" when
            // isX2 is set. (2400, 240, 1350, 135, true) gives "2400 (+240x2) x 1350 (+135x2)".
            const string str = " ({0:+#;-#}{1})";
            const string str2 = "x2";
            inSB.Append(wx); if (dx != 0) inSB.AppendFormat(str, dx, isX2 ? str2 : string.Empty);
            inSB.Append(" x "); inSB.Append(wy); if (dy != 0) inSB.AppendFormat(str, dy, isX2 ? str2 : string.Empty);
        }

        private void WriteInfo(StringBuilder inSB, int wx, int wy)
        {
            // Zero offsets give plain "w x h", for example "1920 x 1080".
            WriteInfo(inSB, wx, 0, wy, 0, false);
        }

        // 自動サイズ：タイル表示の誤差が最も小さくなる分割数を求める
        private void AutoResize(Paper paper, int imgX, int imgY, int scrx, int scry)
        {
            // An image exactly the screen size is shown centered at original size with no search.
            if (imgX == scrx && imgY == scry) { paper.layout = 0; paper.resize = 0; }
            else
            {
                int dy, n, m;
                // The baseline is the tiling error of the unresized height. Screen 1080 and image
                // height 600 leave 480 uncovered; one more tile overflows by 120, so the error is
                // 120.
                CalcTilingSize(imgY, scry, out dy, out n, out m);
                dy = Math.Abs(dy);
                int xs = 0;
                for (int ires = Math.Min(Preference.consts_auto_X_max, Preference.consts_resize_X_max), x = 1; x <= ires; x++)
                {
                    int dx;
                    // Tries width = screen width / x, scales the height to match, and measures
                    // that height's vertical tiling error. For a 1920x1080 screen and a 960x600
                    // image, x 1 gives height 1200, error 120 halved to 60, which beats 120.
                    // Larger x do not do better, so xs becomes 1.
                    CalcTilingSize(CalcFraction(scrx / x, imgY, imgX), scry, out dx, out n, out m);
                    dx = Math.Abs(dx);
                    // 分割なしの場合は誤差を半分に評価する
                    if (x == 1) dx /= 2;
                    // Only a strictly smaller error replaces the best, and an exact fit stops the
                    // search.
                    if (dx < dy) { dy = dx; xs = x; if (dy == 0) { break; } }
                }
                // xs 1 is shown centered. Any other result is tiled, including xs 0 when no width
                // beat the baseline, which keeps resize 0, the original size.
                paper.layout = ((xs == 1) ? 0 : 1);
                paper.resize = xs;
            }
            // The chosen layout and resize are pushed to the combos and written to the selected
            // item, which is then re-sorted.
            LayoutCombo.SelectedIndex = paper.layout;
            LV.SetLayout(paper);
            ResizeCombo.SelectedIndex = Utility.Resize2Index(paper.resize);
            LV.SetResize(paper);
            LV.selectedItem.ForeColor = Utility.GetItemColor(paper);
            LV.ResortLayoutAndResize();
        }

        // 壁紙サイズを計算
        public void CalcPaperWxWy(Paper paper, int imgX, int imgY)
        {
            // resize 0 and the automatic value 999 keep the image size. A positive n sets width to
            // primary width / n, and a negative n sets height to primary height / |n|; the other
            // side keeps the aspect ratio. On 1920x1080 with a 1600x1200 image, 2 gives 960x720
            // and -2 gives 720x540.
            if (paper.resize == 0 || paper.resize == 999)
            {
                paper.wx = imgX; paper.wy = imgY;
            }
            else if (paper.resize > 0)
            {
                paper.wx = Screen.PrimaryScreen.Bounds.Width / paper.resize;
                paper.wy = CalcFraction(paper.wx, imgY, imgX);
            }
            else if (paper.resize < 0)
            {
                paper.wy = -Screen.PrimaryScreen.Bounds.Height / paper.resize;
                paper.wx = CalcFraction(paper.wy, imgX, imgY);
            }
        }

        /// <summary>
        /// value * numerator / denominator, computed in double and truncated to int. 960 * 1200 /
        /// 1600 = 720.
        /// </summary>
        public int CalcFraction(int value, int numerator, int denominator)
        {
            return (int)((double)value * numerator / denominator);
        }

        // タイル表示のサイズ・誤差・枚数を計算
        private int CalcTilingSize(int size, int screen, out int diff, out int nums, out int count)
        {
            // nums counts tiles needed to cover the screen, rounded up. diff is the nearer edge
            // error: a positive value is the overflow of the last tile, a negative value is the
            // uncovered gap without it. count drops the last tile when the gap is nearer. Size 900
            // on 1920 gives nums 3, diff -120, count 2 and a return of 1800; size 1000 gives nums
            // 2, diff 80, count 2 and 2000. size must be non-zero.
            nums = screen / size;
            diff = screen % size;
            if (diff > 0)
            {
                int rest = size - diff;
                diff = (diff < rest) ? -diff : rest;
                nums++;
            }
            count = (diff < 0) ? nums - 1 : nums;
            return size * count;
        }

        /// <summary>
        /// Sets the desktop style, writes the shifted, high-quality image to Preference.imgPath as
        /// BMP, then applies it as wallpaper. Uses paper.wx and paper.wy as they stand. Any
        /// exception is shown in the status bar and gives false.
        /// </summary>
        private bool ShowWallPaper(Paper paper)
        {
            try
            {
                // Windows reads WallpaperStyle 0 with TileWallpaper 0 as centered, 0 with 1 as
                // tiled, and 2 with 0 as stretched. Layout numbers above 1 all map to stretched.
                switch (paper.layout)
                {
                    case 0: SetPaperLayout(0, 0); break;
                    case 1: SetPaperLayout(0, 1); break;
                    default: SetPaperLayout(2, 0); break;
                }
                Bitmap dest_img;
                // The loaded source is disposed by using once the shifted copy exists.
                using (Image src = Utility.LoadImage(paper.path)) dest_img = ShiftedImage(src, paper, true);
                dest_img.Save(Preference.imgPath, ImageFormat.Bmp);
                dest_img.Dispose();
                ShowWallPaper(Preference.imgPath);
                return true;
            }
            catch (Exception e) { OnDispError(e.Message); return false; }
        }

        public Bitmap ShiftedImage(Image img, Paper paper, bool hq)
        {
            return ShiftedImage(img, paper.layout, paper.ox, paper.oy, paper.wx, paper.wy, hq);
        }

        /// <summary>
        /// Returns a pwx by pwy bitmap holding the image scaled to that size and shifted cyclically
        /// by the origin. Layout 2 skips the shift. hq selects bicubic interpolation; the preview
        /// passes false.
        /// </summary>
        public Bitmap ShiftedImage(Image img, int playout, int pox, int poy, int pwx, int pwy, bool hq)
        {
            int i, j;
            int sx, sy;
            if (playout != 2)
            {
                // The origin is folded into [0, pwx) and [0, pwy). A non-zero fold adds a second
                // copy one tile to the left or above, so the wrapped part fills the gap.
                i = MyMod(pox, pwx); j = MyMod(poy, pwy);
                sx = (i == 0) ? 0 : -1; sy = (j == 0) ? 0 : -1;
            }
            else sy = sx = j = i = 0;
            Bitmap newimg = new Bitmap(pwx, pwy);
            using (Graphics gr2 = Graphics.FromImage(newimg))
            {
                if (hq) gr2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // With pwx 100 and pox 30, copies are drawn at x 30 and x -70, so the result
                // starts with source column 70 and wraps around. Up to four draws happen, one per
                // combination of x and y in {0, -1}.
                for (int x = 0; x >= sx; x--) { for (int y = 0; y >= sy; y--) { gr2.DrawImage(img, i + x * pwx, j + y * pwy, pwx, pwy); } }
            }
            return newimg;
        }

        /// <summary>
        /// Passes the given path straight to SystemParametersInfo, with no layout change or file
        /// writing.
        /// </summary>
        public void ShowWallPaper(string path)
        {
            // SPI_SETDESKWALLPAPER, SPIF_UPDATEINIFILE | SPIF_SENDCHANGE
            WinAPI.SystemParametersInfo(20, 0, path, 3);
        }

        // レイアウト
        public void SetPaperLayout(int w, int t)
        {
            // Opens HKCU\Control Panel\Desktop for writing and stores both values as decimal
            // strings.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
            {
                key.SetValue("WallpaperStyle", w.ToString());
                key.SetValue("TileWallpaper", t.ToString());
            }
        }

        // 与えられた方向で次の壁紙を表示
        public bool SetNextPaper(int step)
        {
            // Moves from the current item by step and skips folders, wrapping around the list.
            // Adding Count keeps the index positive: 5 items, index 0 and step -1 give (0 - 1 + 5)
            // % 5 = 4. Step 0 tries the current item first and then moves forward. The target is
            // then selected and shown with ShowPaper.
            if (LV.IsSelected)
            {
                int i = LV.selectedItem.Index;
                int x = step;
                ListViewItem item;
                do
                {
                    item = LV.items[(i + x + LV.items.Count) % LV.items.Count];
                    x += (step >= 0) ? 1 : -1;
                }
                while (LV.IsFolder(item));
                LV.SelectSingleListItemVisible(item.Index);
                DoCommand(CommandType.ShowPaper);
                // Success means LV still has a selection after ShowPaper. With nothing selected at
                // the start, false is returned without moving.
                return LV.IsSelected;
            }
            else return false;
        }
        #endregion

        #region コンボボックス
        /// <summary>
        /// Moves the box's text to the top of both the combo and the list, keeping them in the same
        /// order. Existing entries that match without regard to case are removed first, and the
        /// lists are cut to max. With max 3 and [a, b, c], typing "B" gives [B, a, c]. block_event
        /// keeps the selection change from running a command.
        /// </summary>
        public void AddTextToComboBox(ComboBox inBox, List<string> inList, int max)
        {
            Preference.block_event = true;
            string s = inBox.Text;
            int i = 0;
            while (i < inBox.Items.Count)
            {
                if (string.Compare(s, (string)inBox.Items[i], true) == 0)
                {
                    inBox.Items.RemoveAt(i);
                    // The combo items and inList must share indexes, since the same index is
                    // removed from both.
                    inList.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            inBox.Items.Insert(0, s);
            inList.Insert(0, s);
            // Entries beyond index max - 1 are dropped from both lists.
            while (inBox.Items.Count > max)
            {
                inBox.Items.RemoveAt(max);
                inList.RemoveAt(max);
            }
            inBox.SelectedIndex = 0;
            Preference.block_event = false;
        }

        /// <summary>
        /// Removes the selected entry from both lists. The same index is then selected, or the last
        /// one if the removed entry was last, and the text is cleared when nothing is left. With no
        /// selection it does nothing.
        /// </summary>
        public void RemoveTextFromComboBox(ComboBox inBox, List<string> inList)
        {
            int currentIndex = inBox.SelectedIndex;
            if (currentIndex != -1)
            {
                Preference.block_event = true;
                inList.RemoveAt(currentIndex);
                inBox.Items.RemoveAt(currentIndex);
                if (inBox.Items.Count > 0)
                {
                    inBox.SelectedIndex = Math.Min(currentIndex, inBox.Items.Count - 1);
                }
                else
                {
                    inBox.Text = string.Empty;
                }
                Preference.block_event = false;
            }
        }
        #endregion

        #region フォルダブラウズ
        /// <summary>
        /// Shows the folder that contains path with path selected in it, then wakes or raises the
        /// window.
        /// </summary>
        public async Task GoToFolder(string path)
        {
            string parent = Path.GetDirectoryName(path);
            TV.SelectTreeWithout(parent);
            await LV.DisplayFolder(parent, path);
            DoCommand(CommandType.WakeupWindow);
        }

        public bool CanMoveToParent
        {
            // && binds tighter than ||: true when the browse mode is not zero and LV has a
            // selection, or when TV has a selection that is not the root path.
            get { return (Preference.nowBrowseData.mode != 0) && LV.IsSelected || (TV.IsSelected && ((string)TV.SelectedNode.Tag != Preference.path_root)); }
        }

        /// <summary>
        /// Goes to the folder that contains the current item and selects it there. In a mode other
        /// than zero with an LV selection, that item is the first selected paper, and every
        /// selected path stays selected. Otherwise the TV node is used. False means nothing moved.
        /// </summary>
        public async Task<bool> MoveToParent()
        {
            string path;
            string[] selected;
            if ((Preference.nowBrowseData.mode != 0) && LV.IsSelected)
            {
                path = LV.SelectedPaper.path;
                selected = LV.SelectedPaths;
            }
            else if (TV.IsSelected)
            {
                // The root node has no parent to move to, so it returns false without a message.
                if ((path = (string)TV.SelectedNode.Tag) == Preference.path_root)
                    return false; // ＷＰＳルートでの上移動禁止
                selected = new string[] { path };
            }
            else
            {
                OnDispError("選択項目がないので移動できません");
                return false;
            }
            string parent = Path.GetDirectoryName(path);
            // TV is selected without its usual side effects, and LV then loads the parent folder
            // with the prior selection.
            TV.SelectTreeWithout(parent);
            await LV.DisplayFolder(parent, selected);
            return true;
        }

        /// <summary>
        /// Replays the saved home browse state in LV. Each failure case shows its own error, so
        /// callers only check the result.
        /// </summary>
        public async Task<bool> RestoreHomeBrowseData()
        {
            if (Preference.homeBrowseData != null)
            {
                if (await LV.Restore(Preference.homeBrowseData))
                {
                    return true;
                }
                else
                {
                    OnDispError("ホーム情報を再現できません");
                }
            }
            else
            {
                OnDispError("まだ，ホーム情報が登録されていません");
            }
            return false;
        }

        /// <summary>
        /// The tooltip is the command title plus the first saved selection as a relative path, or
        /// 未設定 when there is none.
        /// </summary>
        private void SetHomePaperTooltip()
        {
            ShowHomeButton.ToolTipText = Constants.GetMenuTitle(CommandType.ShowHomePaper) + "\r\n"
                    + ((Preference.homeBrowseData != null) && (Preference.homeBrowseData.selects != null) && (Preference.homeBrowseData.selects.Length > 0) ? Preference.GetDisplayRelativePath(Preference.homeBrowseData.selects[0]) : "未設定");
        }
        #endregion

        #region リサイズ
        /// <summary>
        /// Rebuilds Utility.resizes: index 0 is original size, 1 to X_max are width fractions (全,
        /// then 1/2 and on), then the height fractions, and ResizeCombo gets one more "自動サイズ"
        /// entry. With X_max 4 and Y_max 3 that is 8 strings, and the automatic entry lands at
        /// index 8.
        /// </summary>
        private void SetupResizeMenu()
        {
            // リサイズメニュー作成
            Utility.resizes = new string[1 + Preference.consts_resize_X_max + Preference.consts_resize_Y_max];
            Utility.resizes[0] = "原寸";
            string fmt = "{0}{1}長";
            string fmt2 = "1/{0}";
            Utility.resizes[1] = string.Format(fmt, "横", "全"); for (int k = 2; k <= Preference.consts_resize_X_max; k++) Utility.resizes[k] = string.Format(fmt, "横", string.Format(fmt2, k));
            Utility.resizes[1 + Preference.consts_resize_X_max] = string.Format(fmt, "縦", "全"); for (int k = 2; k <= Preference.consts_resize_Y_max; k++) Utility.resizes[k + Preference.consts_resize_X_max] = string.Format(fmt, "縦", string.Format(fmt2, k));
            // The selection is kept by index across the rebuild, so a changed maximum can shift
            // which label it points at.
            int index = ResizeCombo.SelectedIndex;
            ResizeCombo.Items.Clear();
            ResizeCombo.Items.AddRange(Utility.resizes);
            ResizeCombo.Items.Add("自動サイズ");
            if (index >= 0) ResizeCombo.SelectedIndex = index;
        }
        #endregion

        #region Option
        /// <summary>
        /// Shows the option dialog modally and, on OK, reapplies only the settings whose flags the
        /// dialog set. The dialog is disposed on every path.
        /// </summary>
        private async void OpenOptionWindow()
        {
            OptionWindow theWin = new OptionWindow();
            theWin.Owner = this;
            if (theWin.ShowDialog() == DialogResult.OK)
            {
                if (theWin.flag_fg_color) { TV.SetForeColor(); LV.SetForeColor(); }
                if (theWin.flag_bg_color) { TV.SetBackColor(); LV.SetBackColor(); }
                // After new background colors, the preview is redrawn through DisplayPreview,
                // which also sets the wallpaper again when the selection is the current one.
                if (theWin.flag_preview) { PB_ORIGINAL.BackColor = Preference.color_bg_original; PB_DISPLAY.BackColor = Preference.color_bg_display; DoCommand(CommandType.DisplayPreview); }
                if (theWin.flag_drag) { TV.SetupDragColor(); LV.SetupDragColor(); }
                if (theWin.flag_tree)
                {
                    TV.Indent = Preference.tree_indent;
                }
                // A new large-icon list is built, and LV is repainted so it uses it.
                if (theWin.flag_tb) { LV.CreateLargeIconList(); LV.Invalidate(); }
                if (theWin.flag_font0 || theWin.flag_font1)
                {
                    TV.SetFont(); if (GrpWin != null) GrpWin.SetFont(); if (SynWin != null) SynWin.SetFont();
                }
                if (theWin.flag_font0 || theWin.flag_font1 || theWin.flag_font2)
                {
                    LV.SetFont(); if ((LV.View == View.LargeIcon) && (theWin.flag_font0 || theWin.flag_font2)) LV.Invalidate();
                }
                if (theWin.flag_font0 || theWin.flag_font3)
                {
                    if (ContWin != null) ContWin.SetFont();
                }
                // A change to accepted extensions closes the other windows, rebuilds the extension
                // regex, drops papers no longer accepted, and reloads the current browse state.
                if (theWin.flag_exts)
                {
                    ForceCloseOtherWindow();
                    Utility.SetupRegexExts();
                    Utility.RemoveNotAcceptedPapers();
                    await LV.Restore(Preference.nowBrowseData);
                }
                if (theWin.flag_resize)
                {
                    SetupResizeMenu();
                }
            }
            // Disposed here because ShowDialog does not dispose the form.
            theWin.Dispose();
        }
        #endregion

        /// <summary>
        /// Releases the designer components along with the form. spiManager is released separately
        /// through the explicit IDisposable.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
