/*
 * Runs a small tool window that copies the main window's item list and drives navigation in it.
 * ShowWindow sorts the paper database, sizes and shows the form, copies the list through LoadList,
 * refreshes button states and starts a delay that brings the window to the front. Toolbar buttons,
 * the context menu and the status strip all send their commands through OnCommandClick. Most moves
 * call into MainWindow and then rebuild the copy with LoadListAndDisplayPaper. Indexes in this
 * list must match the main list's indexes one to one, because selection and colours are copied by
 * index in both directions.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WPS
{

    public class ControlWindow : Form {

        /// <summary>
        /// Owner window; its list view is the source that LoadList copies, and most commands are
        /// carried out through it.
        /// </summary>
        MainWindow       mWin;
        /// <summary>
        /// The item DisplayPaper last acted on, so that selecting the same item again does not show
        /// it again; null means nothing has been shown yet.
        /// </summary>
        private System.Windows.Forms.ListViewItem selectedItem;
        /// <summary>
        /// One-shot timer that brings the form to the front after ShowWindow; StartDelayTimer arms
        /// it.
        /// </summary>
        System.Threading.Timer delay;
        /// <summary>
        /// Raised while this code changes the window's size or the list selection itself.
        /// DisplayPaper and the navigation commands return early only when this is set and the
        /// timer is also active.
        /// </summary>
        bool             block;
        /// <summary>
        /// Click count taken in MouseDown and read in MouseUp to tell a single click from a double
        /// click.
        /// </summary>
        int              clicks;
        /// <summary>
        /// Index of the start item that ReturnToOrigin jumps back to; LoadList sets it to the
        /// mirrored selection, 0 for a list with no selection, or -1 for an empty list.
        /// </summary>
        int              origin;
        public System.Windows.Forms.ToolStripButton TimerButton;
        public ToolTipEx tooltip;
        /// <summary>
        /// Last list item under the mouse, so that the tooltip is redrawn only when the pointer
        /// moves to a different row.
        /// </summary>
        System.Windows.Forms.ListViewItem prevItem;

        public ControlWindow(MainWindow inWin) {
            InitializeComponent();
            mWin = inWin;
            // SetFont reads LV, so InitializeComponent must already have run.
            SetFont();
            LV.SmallImageList=mWin.IconList16B;
            // コンテキストメニューを作成
            EventHandler BH = OnCommandClick;
            // Group menu items carry their group in Tag, which OnGroupMenuSelected casts to
            // PaperGroup.
            EventHandler GH = OnGroupMenuSelected;
            LV.ContextMenuStrip = new ContextMenuStrip();
            var M = LV.ContextMenuStrip.Items;
            ToolStripMenuItem MI;
            #region コンテキストメニュー
            // The two toggle items start with checkmarks that reflect the saved preferences;
            // OnCommandClick flips both the preference and the checkmark together.
            M.Add(MI=ToolStripTool.NewToolStripMenuItem(CommandType.StampHistory,BH));
            MI.Checked = Preference.cwin_stamp_history;
            M.Add(MI=ToolStripTool.NewToolStripMenuItem(CommandType.MoveNeighbor,BH));
            MI.Checked = Preference.cwin_move_neighbor;
            M.Add(ToolStripTool.NewToolStripSeparator());
            M.Add(ToolStripTool.NewToolStripMenuItem(CommandType.GoBack,Keys.Space|Keys.LButton|Keys.MButton|Keys.Control,BH));
            M.Add(ToolStripTool.NewToolStripMenuItem(CommandType.GoForward,Keys.Space|Keys.LButton|Keys.RButton|Keys.MButton|Keys.Control,BH));
            M.Add(MI=ToolStripTool.NewToolStripMenuItem(CommandType.MoveToParent,BH));
            MI.ShortcutKeyDisplayString=Keys.Back.ToString();
            M.Add(ToolStripTool.NewToolStripSeparator());
            M.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ShowHomePaper,Keys.M|Keys.Control,BH));
            M.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ToggleTimer,Keys.F5,BH));
            M.Add(ToolStripTool.NewToolStripSeparator());
            M.Add(MI=ToolStripTool.NewToolStripMenuItem("グループを選択"));
            // A second set of group items for the toolbar drop-down, because a ToolStripItem can
            // belong to only one collection at a time; adding the same items there would remove
            // them from the context menu.
            List<ToolStripMenuItem> MB = new List<ToolStripMenuItem>();
            foreach(var x in Preference.pgroups) {
                MI.DropDownItems.Add(ToolStripTool.NewToolStripMenuItem(x,GH));
                MB.Add(ToolStripTool.NewToolStripMenuItem(x,GH));
            }
            M.Add(ToolStripTool.NewToolStripMenuItem(CommandType.History,Keys.Control|Keys.H,BH));
            M.Add(ToolStripTool.NewToolStripSeparator());
            M.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ShowHideList,Keys.Control|Keys.K,BH));
            M.Add(ToolStripTool.NewToolStripMenuItem(CommandType.WakeupWindow,Keys.Control|Keys.B,BH));
            M.Add(ToolStripTool.NewToolStripMenuItem(CommandType.ExitApp,Keys.Alt|Keys.F4,BH));
            #endregion         
            // ツールボタンを作成
            TS.ImageScalingSize = mWin.IconList16.ImageSize;
            TS.ImageList=mWin.IconList16;
            var B =ToolStripTool.AddButton(TS,CommandType.Up,IconType16.Up,BH);
            B.ToolTipText="前の項目へ";
            B =ToolStripTool.AddButton(TS,CommandType.Down,IconType16.Down,BH);
            B.ToolTipText="次の項目へ";
            ToolStripTool.AddButton(TS,CommandType.ReturnToOrigin,IconType16.ReturnToOrigin,BH);
            ToolStripTool.AddSeparator(TS);
            ToolStripTool.AddButton(TS,CommandType.GoBack,IconType16.GoBack,BH);
            ToolStripTool.AddButton(TS,CommandType.GoForward,IconType16.GoForward,BH);
            TS.Items.Add(mWin.bHistory.CreateBrowseHistoryButton());
            ToolStripTool.AddButton(TS,CommandType.MoveToParent,IconType16.MoveToParent,BH);
            ToolStripTool.AddSeparator(TS);
            ToolStripTool.AddButton(TS,CommandType.ShowHomePaper,IconType16.Base,BH);
            TimerButton=ToolStripTool.AddButton(TS,CommandType.ToggleTimer,
            Preference.timerIsActive ? IconType16.Stop : IconType16.Start,BH);
            ToolStripTool.AddSeparator(TS);
            // The Layout and Resize drop-downs copy the entries of the main window's combo boxes.
            // Each time a drop-down opens, the checkmark moves to the combo's current
            // SelectedIndex, so the menu never shows a stale choice.
            var DBtn1=ToolStripTool.AddDropDownButton(TS,CommandType.Layout,IconType16.Layout,null,null);
            ToolStripTool.ComboBoxToMenuItem(mWin.LayoutCombo,DBtn1.DropDownItems);
            DBtn1.DropDownOpening+=(s,e)=> {
                ToolStripTool.SetCheckMarkToSubmenu(DBtn1.DropDownItems,mWin.LayoutCombo.SelectedIndex);
            };
            var DBtn2=ToolStripTool.AddDropDownButton(TS,CommandType.Resize,IconType16.Resize,null,null);
            ToolStripTool.ComboBoxToMenuItem(mWin.ResizeCombo,DBtn2.DropDownItems);
            DBtn2.DropDownOpening+=(s,e)=> {
                ToolStripTool.SetCheckMarkToSubmenu(DBtn2.DropDownItems,mWin.ResizeCombo.SelectedIndex);
            };
            ToolStripTool.AddSeparator(TS);
            ToolStripTool.AddDropDownButton(TS,CommandType.SelectGroup,IconType16.Group,null,MB.ToArray());
            ToolStripTool.AddButton(TS,CommandType.History,IconType16.History,BH);
            ToolStripTool.AddSeparator(TS);
            ToolStripTool.AddButton(TS,CommandType.ShowHideList,IconType16.ShowHideList,BH);
            ToolStripTool.AddButton(TS,CommandType.WakeupWindow,IconType16.Wakeup,BH);
            ToolStripTool.AddButton(TS,CommandType.ExitApp,IconType16.ExitApp,BH);
            // Gives the status strip the ShowHideList tag, so that a left click passed to
            // OnCommandClick through ST toggles list mode the same way the toolbar button does.
            SS.Tag=CommandType.ShowHideList;
            // ステータスストリップの動作をセット
            var ST=new Action<MouseButtons>((button)=> {
                switch(button) {
                    case MouseButtons.Left:
                        // リスト表示モードを切り替え
                        BH(SS,EventArgs.Empty);
                        break;
                    case MouseButtons.Right:
                        // コンテキストメニューを表示
                        LV.ContextMenuStrip.Show(Control.MousePosition);
                        break;
                }
            });

            // Clicks land on the two labels rather than on the strip itself, so both labels
            // forward the mouse button to ST.
            MSG.MouseUp+=(s,e)=> ST(e.Button);
            COUNT.MouseUp+=(s,e)=> ST(e.Button);
            // Hovering moves focus to the strip or toolbar so that they receive wheel events, and
            // leaving gives focus back to the list. The IsActiveWindow check keeps a mere hover
            // from pulling focus while another window is active.
            EventHandler A= (s,e)=> { if(IsActiveWindow) SS.Focus(); };
            SS.MouseEnter+=A;
            SS.MouseHover+=A;
            SS.MouseLeave+=(s,e)=> { if(IsActiveWindow) LV.Focus(); };
            // Wheel up (positive Delta) moves to the previous item and wheel down to the next, for
            // example a Delta of 120 gives SetNextPaper(-1).
            SS.MouseWheel+=(s,e)=> { if(IsActiveWindow) SetNextPaper(e.Delta>0 ? -1 : 1); };
            A= (s,e)=> { if(IsActiveWindow) TS.Focus(); };
            TS.MouseEnter+=A;
            TS.MouseHover+=A;
            TS.MouseLeave+=(s,e)=> { if(IsActiveWindow) LV.Focus(); };
            TS.MouseWheel+=(s,e)=> { if(IsActiveWindow) SetNextPaper(e.Delta>0 ? -1 : 1); };
            // The timer callback runs on a pool thread, so Invoke moves SetForegroundWindow onto
            // the form's UI thread.
            delay = new System.Threading.Timer((s)=> {
                Invoke((MethodInvoker)(()=> { WinAPI.SetForegroundWindow(Handle); } ) );
            } );
            block = false;
        }

        public void SetFont() {
            // The form and the list share one font built from the preferences; OnLoad later hands
            // the same font to the tooltip.
            Font = LV.Font = new Font(Preference.font_name,Preference.font_size3);
        }

        bool IsActiveWindow { get { return this==ActiveForm; } }

        /// <summary>
        /// Column widths are restored by index, so cwin_col_width needs at least as many entries as
        /// LV has columns (two). The tooltip is created here, so tooltip stays null until the form
        /// first loads.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            // リストオブジェクトの各カラム幅を復元
            for(int i = 0;i<LV.Columns.Count;i++) LV.Columns[i].Width = Preference.cwin_col_width[i];
            // ツールチップが開くウィンドウハンドルを渡すため、LVを指定して宣言
            tooltip=new ToolTipEx(LV);
            tooltip.MyFont = LV.Font;
            prevItem = null;
        }

        /// <summary>
        /// Closing only hides the form: the close is cancelled, and column widths plus bounds are
        /// saved first so the next ShowWindow restores them.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            // 閉じるかわりに非表示とし、カラム幅、サイズ、位置を保存
            for(int i = 0;i<LV.Columns.Count;i++) Preference.cwin_col_width[i] = LV.Columns[i].Width;
            SaveWindowSizeLocation();
            e.Cancel = true;
            mWin.HideContWindow();
        }

        protected override void OnActivated(EventArgs e) {
            // アクティブ時に半透明を解除
            Opacity = Preference.cwin_opacity1;
        }

        protected override void OnDeactivate(EventArgs e) {
            // 非アクティブ時に半透明とする
            Opacity = Preference.cwin_opacity2;
        }

        /// <summary>
        /// A period of -1 makes the timer fire once, after timer_delay milliseconds.
        /// </summary>
        public void StartDelayTimer() { delay.Change(Preference.timer_delay,-1); }

        /// <summary>
        /// The order matters: sizing comes before Show so the form first appears at its saved
        /// place, and LoadList comes before EnableControls because the enabled states depend on the
        /// copied selection.
        /// </summary>
        public void ShowWindow() {
            Preference.SortDatabasePapers();
            ChangeDisplayMode();
            Show();
            LoadList();
            EnableControls();
            StartDelayTimer();
        }

        /// <summary>
        /// The saved Y is the window's bottom edge, so the top is computed as bottom minus height
        /// and the bottom stays fixed when the mode changes. For example, with a bottom of 800,
        /// compact mode with cwin_h2 = 60 puts the top at 740, while list mode with height 300 puts
        /// it at 500. The block flag is held while Size and Location are set.
        /// </summary>
        private void ChangeDisplayMode() {
            int w, h, x, y;
            w = Preference.cwin_size.Width;
            h = Preference.cwin_mode==2 ? Preference.cwin_h2 : Preference.cwin_size.Height;
            x = Preference.cwin_pos.X;
            y = Preference.cwin_pos.Y-h;
            block = true;
            Size = new Size(w,h);
            Location = new Point(x,y);
            block = false;
        }

        /// <summary>
        /// The mode is inferred from the current height: a height equal to cwin_h2 counts as
        /// compact mode 2, and any other height counts as list mode 1. Only mode 1 stores its
        /// height, so the list height survives switching to compact and back. Y stores
        /// Bounds.Bottom to match ChangeDisplayMode.
        /// </summary>
        public void SaveWindowSizeLocation() {
            Preference.cwin_mode=Bounds.Height==Preference.cwin_h2 ? 2 : 1;
            if(Preference.cwin_mode==1) Preference.cwin_size.Height=Bounds.Height;
            Preference.cwin_size.Width=Bounds.Width;
            Preference.cwin_pos.X=Bounds.Left;
            Preference.cwin_pos.Y=Bounds.Bottom;
        }

        void OnCommandClick(object sender,EventArgs e) {
            // Senders are either tool strip items (menu and toolbar) or the status strip itself,
            // which ST passes in for a left click; both keep the command in Tag.
            object tag = sender is ToolStripItem ? ((ToolStripItem)sender).Tag : ((StatusStrip)sender).Tag;
            if(tag!=null) {
                switch((CommandType)tag) {
                    case CommandType.Up:
                        SetNextPaper(-1);
                        break;
                    case CommandType.Down:
                        SetNextPaper(1);
                        break;
                    case CommandType.ReturnToOrigin:
                        ReturnToOrigin();
                        break;
                    case CommandType.GoBack:
                    case CommandType.GoForward:
                        GoBackForward((CommandType)tag);
                        break;
                    case CommandType.MoveToParent:
                        MoveToParent();
                        break;
                    case CommandType.History:
                    case CommandType.NotDisp:
                    case CommandType.Pending:
                        ShowHistory((CommandType)tag);
                        break;
                    case CommandType.ShowHomePaper:
                        ShowHomePaper();
                        break;
                    case CommandType.ToggleTimer:
                    case CommandType.WakeupWindow:
                    case CommandType.ExitApp:
                        mWin.DoCommand((CommandType)tag);
                        break;
                    case CommandType.StampHistory:
                        ((ToolStripMenuItem)sender).Checked=Preference.cwin_stamp_history=!Preference.cwin_stamp_history;
                        break;
                    case CommandType.MoveNeighbor:
                        ((ToolStripMenuItem)sender).Checked=Preference.cwin_move_neighbor=!Preference.cwin_move_neighbor;
                        break;
                    // Saves the bounds first so that the current mode and height are recorded
                    // before flipping between 1 and 2. After returning to list mode, the selected
                    // row is scrolled into view again.
                    case CommandType.ShowHideList:
                        // リスト表示モードの切り替え
                        SaveWindowSizeLocation();
                        Preference.cwin_mode=Preference.cwin_mode==1 ? 2 : 1;
                        ChangeDisplayMode();
                        if(Preference.cwin_mode==1 && IsSelected) LV.SelectedItems[0].EnsureVisible();
                        break;
                }
            }
        }

        /// <summary>
        /// One pass sets the enabled state of matching items in both the toolbar and the context
        /// menu, chosen by Tag. Items whose command has no case here, such as the toggles,
        /// ToggleTimer and ShowHideList, keep their current state. Layout and Resize need a
        /// selected item that is a paper rather than a folder.
        /// </summary>
        public void EnableControls() {
            bool notBusy = !Preference.timerIsActive;
            bool selected = IsSelected;
            bool isPaper = selected ? mWin.LV.Item2Paper(LV.SelectedItems[0]).isPaper : false;
            var M = new Action<ToolStripItemCollection>((items)=> {
                foreach(ToolStripItem x in items ){
                    if(x.Tag!=null) {
                        switch((CommandType)x.Tag) {
                            case CommandType.Up:
                            case CommandType.Down:
                                x.Enabled = selected&&notBusy;
                                break;
                            case CommandType.ReturnToOrigin:
                                x.Enabled = notBusy;
                                break;
                            case CommandType.GoBack:
                                x.Enabled = notBusy&&mWin.bHistory.CanGoBack;
                                break;
                            case CommandType.GoForward:
                                x.Enabled = notBusy&&mWin.bHistory.CanGoForward;
                                break;
                            case CommandType.BrowseHistory:
                                x.Enabled= notBusy&&mWin.bHistory.EnableBrowseHistoryMenu;
                                break;
                            case CommandType.MoveToParent:
                                x.Enabled = notBusy&&mWin.CanMoveToParent;
                                break;
                            case CommandType.History:
                            case CommandType.SelectGroup:
                            case CommandType.ShowHomePaper:
                                x.Enabled = notBusy;
                                break;
                            case CommandType.Layout:
                            case CommandType.Resize:
                                x.Enabled = notBusy&&isPaper;
                                break;
                            case CommandType.WakeupWindow:
                            case CommandType.ExitApp:
                                x.Enabled = true;
                                break;
                        }
                    }
                }
            } );
            M(TS.Items);
            M(LV.ContextMenuStrip.Items);
        }

        /// <summary>
        /// LoadList rebuilds every item, so the old selectedItem reference is cleared. DisplayPaper
        /// then treats the new selection as freshly chosen and shows it again.
        /// </summary>
        public void LoadListAndDisplayPaper() {
            LoadList();
            // ここでselectedIndexが消えるので個別に表示を
            selectedItem = null;
            DisplayPaper();
        }

        async void OnGroupMenuSelected(object sender,EventArgs e) {
            ToolStripMenuItem MI=(ToolStripMenuItem)sender;
            // The list is reloaded only if the main window reports that the group was displayed.
            if(await mWin.LV.DisplayGroup(((PaperGroup)MI.Tag).id)) {
                LoadListAndDisplayPaper();
            }
        }

        /// <summary>
        /// Copies the name and parent columns, icon, colour and Tag of every main-list item in
        /// order, then mirrors the main selection by index. The block flag suppresses reactions to
        /// the programmatic selection. Count and title are refreshed after EndUpdate so that they
        /// read the finished list.
        /// </summary>
        public void LoadList() {
            // メインウィンドウのリストビューと同期する
            block = true;
            LV.BeginUpdate();
            LV.Items.Clear();
            foreach(ListViewItem x in mWin.LV.items) {
                var it = new ListViewItem(new string[]{ x.SubItems[0].Text,x.SubItems[1].Text },x.ImageIndex);
                it.ForeColor = x.ForeColor;
                it.Tag = x.Tag;
                LV.Items.Add(it);
            }
            if(mWin.LV.SelectedIndices.Count>0) {
                ListViewItem item = LV.Items[mWin.LV.SelectedIndices[0]];
                item.Selected = true;
                item.EnsureVisible();
                origin = item.Index;
            } else if(LV.Items.Count>0) {
                origin = 0;
            } else {
                origin = -1;
            }
            LV.EndUpdate();
            LV.BackColor = mWin.LV.BackColor;
            block = false;
            DispCount();
            DispTitle();
        }

        /// <summary>
        /// Return opens the selected item on key down; the arrow and paging keys are handled on key
        /// up instead, after the list has already moved its selection.
        /// </summary>
        void OnListKeyDown(object sender,KeyEventArgs e) {
            switch(e.KeyCode) {
                case Keys.Return:
                    MoveToChild(true); break;
                case Keys.Back:
                    MoveToParent(); break;
            }
        }

        void OnListKeyUp(object sender,KeyEventArgs e) {
            switch(e.KeyCode) {
                case Keys.Up:
                case Keys.Down:
                case Keys.PageUp:
                case Keys.PageDown:
                case Keys.Home:
                case Keys.End:
                    DisplayPaper(); break;
            }
        }

        void OnListMouseDown(object sender,MouseEventArgs e) { clicks=e.Clicks; }

        /// <summary>
        /// A left single click shows the item, and a double click opens it. When
        /// cwin_omit_double_click is set, a double click on a paper does not send it to the
        /// application, but a double click on a folder still enters it.
        /// </summary>
        void OnListMouseUp(object sender,MouseEventArgs e) {
            if(Preference.tooltip_enables[1]&&tooltip!=null) tooltip.HideToolTip();
            if(e.Button==MouseButtons.Left) {
                switch(clicks) {
                    case 1:
                        DisplayPaper(); break;
                    case 2:
                        MoveToChild(!Preference.cwin_omit_double_click); break;
                }
            }
        }

        void OnListMouseHover(object sender,EventArgs e) { Focus(); }

        /// <summary>
        /// The tooltip is shown only when the pointer enters a new row. Items without a Tag get
        /// text-only contents. Moving off all rows hides the tooltip once and resets prevItem.
        /// </summary>
        void OnListMouseMove(object sender,MouseEventArgs e) {
            if(Preference.tooltip_enables[1]) {
                System.Windows.Forms.ListViewItem item = LV.GetItemAt(e.Location.X,e.Location.Y);
                if(item!=null) {
                    if(item!=prevItem) {
                        // バルーンヒントを表示
                        tooltip.ShowToolTip(e.Location,item.Tag!=null ? Utility.GetToolTipExContents((Paper)item.Tag,true) : Utility.GetToolTipExContents(item.Text));
                        prevItem=item;
                    }
                } else if(item==null&&prevItem!=null) {
                    // バルーンヒントを隠す
                    if(tooltip!=null) tooltip.HideToolTip();
                    prevItem=item;
                }
            }
        }

        void OnListMouseLeave(object sender,EventArgs e) {
            if(Preference.tooltip_enables[1]) {
                // バルーンヒントを隠す
                if(tooltip!=null) tooltip.HideToolTip();
                prevItem=null;
            }
        }

        bool IsSelected {
            get { return LV.SelectedItems.Count>0; }
        }

        // メインウィンドウリストのインデックスは、通常操作時のみメインウィンドウのリストビュー選択アイテムに同期してロードされているはずなので
        // プログラムからの選択を受け付ける（すでに選択済みである場合を除く）
        private void DisplayPaper() {
            // メイン側のコマンド無効時は何もしない
            if(block&&Preference.timerIsActive) return;
            if(IsSelected) {
                System.Windows.Forms.ListViewItem item = LV.SelectedItems[0];
                // When a different paper is selected, the same index is selected in the main list
                // and ShowPaper runs there. If cwin_stamp_history is off, enable_display_stamp is
                // cleared for that one call only and then set back to true. Selecting a folder
                // only updates the title. Count and control states are refreshed in every case.
                if(item!=selectedItem) {
                    Paper paper = mWin.LV.Item2Paper(item);
                    if(paper.isPaper) {
                        // メインウィンドウで選択しているフォルダ/ファイルとは違う項目を選択した。
                        mWin.LV.SelectSingleListItemVisible(item.Index);
                        if(!Preference.cwin_stamp_history) mWin.enable_display_stamp = false;
                        mWin.DoCommand(CommandType.ShowPaper);
                        mWin.enable_display_stamp = true;
                    }else{
                        DispTitle();
                    }
                    selectedItem=item;
                }
            } else {
                selectedItem=null;
                DispTitle();
            }
            DispCount();
            EnableControls();
        }

        async void GoBackForward(CommandType type) {
            // Calls GoBack or GoForward on the browse history, and reloads the list only if that
            // call returns true.
            if((type==CommandType.GoBack)?await mWin.bHistory.GoBack():await mWin.bHistory.GoForward()) {
                LoadListAndDisplayPaper();
            }
        }

        async void MoveToParent() {
            if(block&&Preference.timerIsActive) return;
            // A move to the parent is also allowed with nothing selected, as long as the view is
            // in folder mode.
            if(IsSelected||Preference.nowBrowseData.mode==DispMode.フォルダ) {
                // メインページ以外では非選択も可能なので be selected のみを判定条件にしない
                if(await mWin.MoveToParent()) {
                    LoadListAndDisplayPaper();
                }
            }
        }

        /// <summary>
        /// For a paper, permit decides whether SendToApp runs. A folder is always entered: the tree
        /// node is selected, the folder is displayed and the list is reloaded.
        /// </summary>
        async void MoveToChild(bool permit) { // ダブルクリックの遅れ対策
            if(block&&Preference.timerIsActive) return;
            if(IsSelected) {
                Paper p = mWin.LV.Item2Paper(LV.SelectedItems[0]);
                if(p.isPaper) {
                    if(permit) mWin.DoCommand(CommandType.SendToApp);
                } else {
                    mWin.TV.SelectTreeWithout(p.path);
                    await mWin.LV.DisplayFolder(p.path);
                    LoadListAndDisplayPaper();
                }
            }
        }

        /// <summary>
        /// Indexes outside the list are ignored. The block flag is held while selecting, and the
        /// row's colour is refreshed from the main list at the same index.
        /// </summary>
        public void SelectListItem(int index) {
            block=true;
            if(index>=0 && index<LV.Items.Count) {
                ListViewItem item = LV.Items[index];
                item.Selected = true;
                item.EnsureVisible();
                item.ForeColor = mWin.LV.items[index].ForeColor;
                DispCount();
                DispTitle();
            }
            block=false;
        }

        public async void SetNextPaper(int step) {
            // Needs at least two papers in the database, which also guarantees that MoveToChild
            // and MoveToNeighbor below never index an empty db_papers.
            if(Preference.db_papers.Count<2) return;
            if(IsSelected) {
                int index = LV.SelectedItems[0].Index+step;
                bool neighbor = Preference.cwin_move_neighbor;
                // Shift 押下で切り替え
                if(Control.ModifierKeys==Keys.Shift) neighbor=!neighbor;
                // Neighbour mode walks papers across folders. Starting from a folder, it steps
                // into the nearest database paper under or beside that folder. Stepping past
                // either end of a folder view moves on to the database neighbour in the next
                // folder. Any other step wraps inside the list, and landing on a folder repeats
                // the step so that folders are skipped.
                if(neighbor) {
                    // ひとつのフォルダのみを反復
                    Paper paper=(Paper)LV.SelectedItems[0].Tag;
                    if(!paper.isPaper) {
                        //ヒストリ内になくフォルダ選択状態にあるときで、親フォルダから選択し直したとき
                        await MoveToChild(step,paper.path);
                        LoadListAndDisplayPaper();
                    } else if(Preference.nowBrowseData.mode==DispMode.フォルダ&&(index<0||index>=LV.Items.Count)) {
                        // リストの上(下)からはみ出ていたらひとつ上のフォルダへ引き返して上(下)から。引き返し可能な場合のみ
                        if(await MoveToNeighbor(step)) LoadListAndDisplayPaper();
                    } else {
                        // フォルダ内、または履歴っぽい表示でリストの範囲内の移動は上(下)からループさせる
                        SelectListItem((index+LV.Items.Count)%LV.Items.Count);
                        paper=(Paper)LV.SelectedItems[0].Tag;
                        if(paper.isPaper) {
                            DisplayPaper();
                        } else {
                            SetNextPaper(step);
                        }
                    }
                } else {
                    // 選択アイテム上下に移動
                    SelectListItem((index+LV.Items.Count)%LV.Items.Count);
                    DisplayPaper();
                }
            }
        }

        /// <summary>
        /// Looks up the selected paper in db_papers and steps with wrap-around, for example with 10
        /// papers, index 9 and step 1 give (10+9+1)%10 = 0. It returns false without moving if the
        /// paper is not in the database.
        /// </summary>
        async Task<bool> MoveToNeighbor(int step) {
            Paper paper = (Paper)LV.SelectedItems[0].Tag;
            int index = Preference.db_papers.IndexOf(paper);
            if(index<0) return false;
            index=(Preference.db_papers.Count+index+step)%Preference.db_papers.Count;
            await MoveToCommon(index);
            return true;
        }

        /// <summary>
        /// Going backward picks the last database paper under parent, otherwise the last one that
        /// sorts before it, otherwise the very last paper. Going forward mirrors this: the first
        /// paper under parent, otherwise the first one after it, otherwise index 0. The
        /// before/after fallbacks give the nearest neighbours only when db_papers is ordered by
        /// ComparePath.
        /// </summary>
        async Task MoveToChild(int step,string parent) {
            int index;
            if(step<0) {
                index=Preference.db_papers.FindLastIndex(x=>Utility.IsUnder(x.path,parent));
                if(index<0) {
                    index=Preference.db_papers.FindLastIndex(x=>Utility.ComparePath(x.path,parent)<0);
                    if(index<0) index=Preference.db_papers.Count-1;
                }
            } else {
                index=Preference.db_papers.FindIndex(x=>Utility.IsUnder(x.path,parent));
                if(index<0) {
                    index=Preference.db_papers.FindIndex(x=>Utility.ComparePath(x.path,parent)>0);
                    if(index<0) index=0;
                }
            }
            await MoveToCommon(index);
        }

        /// <summary>
        /// Opens the folder that contains the chosen database paper, selecting it in the tree and
        /// passing the paper's path to DisplayFolder.
        /// </summary>
        async Task MoveToCommon(int index) {
            string path = Preference.db_papers[index].path;
            string parent = Path.GetDirectoryName(path);
            mWin.TV.SelectTreeWithout(parent);
            await mWin.LV.DisplayFolder(parent,path);
        }

        public void ReturnToOrigin() {
            // Ctrl as the only modifier moves the start point to the current selection. Otherwise
            // the selection jumps back to the start point, if one exists (-1 means there is none).
            if(Control.ModifierKeys==Keys.Control) {
                // 起点を移動
                if(IsSelected) {
                    origin=LV.SelectedItems[0].Index;
                    DispTitle();
                }
            } else {
                if(origin>=0) {
                    SelectListItem(origin);
                    DisplayPaper();
                }
            }
        }

        async void ShowHomePaper() {
            if(block&&Preference.timerIsActive) return;
            if(await mWin.RestoreHomeBrowseData()) {
                LoadListAndDisplayPaper();
            }
        }

        /// <summary>
        /// Each view is skipped if the browser is already in that mode. The list is reloaded only
        /// when the main list reports success.
        /// </summary>
        async void ShowHistory(CommandType type) {
            // メインウィンドウが非同期で動作中のとき
            if(block&&Preference.timerIsActive) return;
            switch(type) {
                case CommandType.NotDisp:
                    if(Preference.nowBrowseData.mode==DispMode.未表示) return;
                    if(!await mWin.LV.DisplayNotDisp()) return;
                    break;
                case CommandType.Pending:
                    if(Preference.nowBrowseData.mode==DispMode.未確定) return;
                    if(!await mWin.LV.DisplayPending()) return;
                    break;
                default:
                    if(Preference.nowBrowseData.mode==DispMode.履歴) return;
                    if(!await mWin.LV.DisplayHistory()) return;
                    break;
            }
            LoadListAndDisplayPaper();
        }

        void DispCount() {
            // Shows a 1-based position over the total, for example "3 / 10", or "- / 10" when
            // nothing is selected.
            COUNT.Text = string.Format("{0} / {1}",
                LV.SelectedItems.Count>0 ? (LV.SelectedItems[0].Index+1).ToString() : "-",
                LV.Items.Count);
        }

        void DispTitle() {
            // ウィンドウのタイトルと選択項目を表示
            Text = Constants.GetWindowTitle("["+mWin.GetTitleHeader()+"]");
            // The selected item is shown as the parent column, a backslash and then the name, with
            // a start-point marker in front when its index equals origin. Papers are drawn in
            // black, folders in the folder colour, and the text turns gray when nothing is
            // selected.
            MSG.Text = IsSelected ?
                (LV.SelectedItems[0].Index==origin ? "(起点) " : string.Empty)
                +LV.SelectedItems[0].SubItems[1].Text+"\\"+LV.SelectedItems[0].SubItems[0].Text : "未選択";
            MSG.ToolTipText = IsSelected ? LV.SelectedItems[0].ToolTipText : string.Empty;
            if(IsSelected) {
                MSG.ForeColor = mWin.LV.Item2Paper(LV.SelectedItems[0]).isPaper ? Color.Black : Preference.color_fg_folder;
            } else {
                MSG.ForeColor = Color.DarkGray;
            }
        }

        #region ControlWindow 画面的な部分
        private WPS.ListViewEx2 LV;
        private System.Windows.Forms.ColumnHeader C1;
        private System.Windows.Forms.StatusStrip SS;
        private System.Windows.Forms.ColumnHeader C2;
        private System.Windows.Forms.ToolStrip TS;
        private System.Windows.Forms.ToolStripStatusLabel MSG;
        private System.Windows.Forms.ToolStripStatusLabel COUNT;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if(disposing&&(components!=null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the toolbar and status strip sit at the bottom and the list fills the
        /// rest. The column widths set here are replaced in OnLoad by the saved preferences.
        /// </summary>
        private void InitializeComponent() {
            this.TS = new System.Windows.Forms.ToolStrip();
            this.LV = new WPS.ListViewEx2();
            this.C1 = new System.Windows.Forms.ColumnHeader();
            this.C2 = new System.Windows.Forms.ColumnHeader();
            this.SS = new System.Windows.Forms.StatusStrip();
            this.MSG = new System.Windows.Forms.ToolStripStatusLabel();
            this.COUNT = new System.Windows.Forms.ToolStripStatusLabel();
            this.SS.SuspendLayout();
            this.SuspendLayout();
            // 
            // TS
            // 
            this.TS.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.TS.Font = new System.Drawing.Font("メイリオ", 9F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,((byte)(128)));
            this.TS.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.TS.Location = new System.Drawing.Point(0, 114);
            this.TS.Name = "TS";
            this.TS.Size = new System.Drawing.Size(134, 25);
            this.TS.Stretch = true;
            this.TS.TabIndex = 3;
            // 
            // LV
            // 
            this.LV.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.C1,
            this.C2});
            this.LV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LV.FullRowSelect = true;
            this.LV.GridLines = true;
            this.LV.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.LV.HideSelection = false;
            this.LV.Location = new System.Drawing.Point(0, 0);
            this.LV.MultiSelect = false;
            this.LV.Name = "LV";
            this.LV.ShowGroups = false;
            this.LV.Size = new System.Drawing.Size(134, 114);
            this.LV.TabIndex = 0;
            this.LV.UseCompatibleStateImageBehavior = false;
            this.LV.View = System.Windows.Forms.View.Details;
            this.LV.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnListKeyDown);
            this.LV.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnListKeyUp);
            this.LV.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnListMouseDown);
            this.LV.MouseLeave += new System.EventHandler(this.OnListMouseLeave);
            this.LV.MouseHover += new System.EventHandler(this.OnListMouseHover);
            this.LV.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnListMouseMove);
            this.LV.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnListMouseUp);
            // 
            // C1
            // 
            this.C1.Text = "なまえ";
            this.C1.Width = 200;
            // 
            // C2
            // 
            this.C2.Text = "親フォルダ";
            this.C2.Width = 150;
            // 
            // SS
            // 
            this.SS.Font = new System.Drawing.Font("メイリオ", 9F,System.Drawing.FontStyle.Regular,System.Drawing.GraphicsUnit.Point,((byte)(128)));
            this.SS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MSG,
            this.COUNT});
            this.SS.Location = new System.Drawing.Point(0, 139);
            this.SS.Name = "SS";
            this.SS.ShowItemToolTips = true;
            this.SS.Size = new System.Drawing.Size(134, 22);
            this.SS.SizingGrip = false;
            this.SS.TabIndex = 1;
            // 
            // MSG
            // 
            this.MSG.AutoToolTip = true;
            this.MSG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.MSG.Name = "MSG";
            this.MSG.Size = new System.Drawing.Size(115, 17);
            this.MSG.Spring = true;
            this.MSG.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // COUNT
            // 
            this.COUNT.BorderSides = ((System.Windows.Forms.ToolStripStatusLabelBorderSides)((System.Windows.Forms.ToolStripStatusLabelBorderSides.Left)));
            this.COUNT.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.COUNT.Name = "COUNT";
            this.COUNT.Size = new System.Drawing.Size(4, 17);
            this.COUNT.ToolTipText = "インデックス/総数";
            // 
            // ControlWindow
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(134, 161);
            this.Controls.Add(this.LV);
            this.Controls.Add(this.TS);
            this.Controls.Add(this.SS);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(150, 89);
            this.Name = "ControlWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.SS.ResumeLayout(false);
            this.SS.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
