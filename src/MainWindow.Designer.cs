namespace WPS
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    
    
    public partial class MainWindow : Form
    {
        
        private System.Windows.Forms.StatusStrip SS;
        
        private System.Windows.Forms.ColumnHeader C2;
        
        private System.Windows.Forms.ColumnHeader C3;
        
        private System.Windows.Forms.ToolStripStatusLabel MSG;
        
        private System.Windows.Forms.ToolStripStatusLabel COUNT;
        
        private System.Windows.Forms.PictureBox PB_DISPLAY;
        
        private System.Windows.Forms.SplitContainer PB_SPL;
        
        private System.Windows.Forms.ColumnHeader C6;
        
        private System.Windows.Forms.ColumnHeader C5;
        
        private System.Windows.Forms.SplitContainer MWIN_SPL;
        
        private System.Windows.Forms.PictureBox PB_ORIGINAL;
        
        private System.Windows.Forms.ColumnHeader C0;
        
        public ListViewEx LV;
        
        private System.Windows.Forms.ToolStripStatusLabel STAT;
        
        public System.Windows.Forms.ImageList IconList24;
        
        private System.Windows.Forms.SplitContainer TREELIST_SPL;
        
        public System.Windows.Forms.ImageList IconList16;
        
        public TreeViewEx TV;
        
        private System.Windows.Forms.ColumnHeader C1;
        
        private System.Windows.Forms.Panel PNL_ORIGINAL;
        
        private System.Windows.Forms.Label LBL_ORIGINAL;
        
        private System.Windows.Forms.Panel PNL_DISPLAY;
        
        private System.Windows.Forms.Label LBL_DISPLAY;
        
        private System.Windows.Forms.ToolStripContainer TSContainer;
        
        private System.Windows.Forms.ColumnHeader C4;
        
        public System.Windows.Forms.ImageList IconList16B;
        
        private System.Windows.Forms.ToolStripStatusLabel TOTAL;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.SS = new System.Windows.Forms.StatusStrip();
            this.MSG = new System.Windows.Forms.ToolStripStatusLabel();
            this.STAT = new System.Windows.Forms.ToolStripStatusLabel();
            this.COUNT = new System.Windows.Forms.ToolStripStatusLabel();
            this.PB_DISPLAY = new System.Windows.Forms.PictureBox();
            this.PB_SPL = new System.Windows.Forms.SplitContainer();
            this.PB_ORIGINAL = new System.Windows.Forms.PictureBox();
            this.PNL_ORIGINAL = new System.Windows.Forms.Panel();
            this.LBL_ORIGINAL = new System.Windows.Forms.Label();
            this.PNL_DISPLAY = new System.Windows.Forms.Panel();
            this.LBL_DISPLAY = new System.Windows.Forms.Label();
            this.TREELIST_SPL = new System.Windows.Forms.SplitContainer();
            this.TV = new WPS.TreeViewEx();
            this.LV = new WPS.ListViewEx();
            this.C0 = new System.Windows.Forms.ColumnHeader();
            this.C1 = new System.Windows.Forms.ColumnHeader();
            this.C2 = new System.Windows.Forms.ColumnHeader();
            this.C3 = new System.Windows.Forms.ColumnHeader();
            this.C4 = new System.Windows.Forms.ColumnHeader();
            this.C5 = new System.Windows.Forms.ColumnHeader();
            this.C6 = new System.Windows.Forms.ColumnHeader();
            this.MWIN_SPL = new System.Windows.Forms.SplitContainer();
            this.IconList24 = new System.Windows.Forms.ImageList(this.components);
            this.IconList16 = new System.Windows.Forms.ImageList(this.components);
            this.TSContainer = new System.Windows.Forms.ToolStripContainer();
            this.IconList16B = new System.Windows.Forms.ImageList(this.components);
            this.TOTAL = new System.Windows.Forms.ToolStripStatusLabel();
            this.SS.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PB_DISPLAY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PB_SPL)).BeginInit();
            this.PB_SPL.Panel1.SuspendLayout();
            this.PB_SPL.Panel2.SuspendLayout();
            this.PB_SPL.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PB_ORIGINAL)).BeginInit();
            this.PNL_ORIGINAL.SuspendLayout();
            this.PNL_DISPLAY.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TREELIST_SPL)).BeginInit();
            this.TREELIST_SPL.Panel1.SuspendLayout();
            this.TREELIST_SPL.Panel2.SuspendLayout();
            this.TREELIST_SPL.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MWIN_SPL)).BeginInit();
            this.MWIN_SPL.Panel1.SuspendLayout();
            this.MWIN_SPL.Panel2.SuspendLayout();
            this.MWIN_SPL.SuspendLayout();
            this.TSContainer.ContentPanel.SuspendLayout();
            this.TSContainer.SuspendLayout();
            this.SuspendLayout();

            this.SS.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.SS.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MSG,
            this.STAT,
            this.COUNT,
            this.TOTAL});
            this.SS.Location = new System.Drawing.Point(0, 540);
            this.SS.Name = "SS";
            this.SS.ShowItemToolTips = true;
            this.SS.Size = new System.Drawing.Size(884, 22);
            this.SS.TabIndex = 1;
            this.SS.Text = "statusStrip1";

            this.MSG.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.MSG.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.MSG.Name = "MSG";
            this.MSG.Size = new System.Drawing.Size(816, 17);
            this.MSG.Spring = true;
            this.MSG.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.STAT.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.STAT.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.STAT.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.STAT.Name = "STAT";
            this.STAT.Size = new System.Drawing.Size(4, 17);
            this.STAT.ToolTipText = "動作モード";

            this.COUNT.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.COUNT.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.COUNT.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.COUNT.Name = "COUNT";
            this.COUNT.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.COUNT.Size = new System.Drawing.Size(14, 17);
            this.COUNT.ToolTipText = "リスト 選択 / 総数";
            
            this.PB_DISPLAY.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.PB_DISPLAY.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PB_DISPLAY.Location = new System.Drawing.Point(0, 25);
            this.PB_DISPLAY.Name = "PB_DISPLAY";
            this.PB_DISPLAY.Size = new System.Drawing.Size(680, 136);
            this.PB_DISPLAY.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.PB_DISPLAY.TabIndex = 3;
            this.PB_DISPLAY.TabStop = false;
            this.PB_DISPLAY.DoubleClick += new System.EventHandler(this.OnPictureBoxDoubleClick);

            this.PB_SPL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PB_SPL.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.PB_SPL.Location = new System.Drawing.Point(0, 0);
            this.PB_SPL.Name = "PB_SPL";

            this.PB_SPL.Panel1.Controls.Add(this.PB_ORIGINAL);
            this.PB_SPL.Panel1.Controls.Add(this.PNL_ORIGINAL);
            this.PB_SPL.Panel2.Controls.Add(this.PB_DISPLAY);
            this.PB_SPL.Panel2.Controls.Add(this.PNL_DISPLAY);
            this.PB_SPL.Size = new System.Drawing.Size(884, 161);
            this.PB_SPL.SplitterDistance = 200;
            this.PB_SPL.TabIndex = 4;
            
            this.PB_ORIGINAL.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.PB_ORIGINAL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PB_ORIGINAL.Location = new System.Drawing.Point(0, 25);
            this.PB_ORIGINAL.Name = "PB_ORIGINAL";
            this.PB_ORIGINAL.Size = new System.Drawing.Size(200, 136);
            this.PB_ORIGINAL.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.PB_ORIGINAL.TabIndex = 0;
            this.PB_ORIGINAL.TabStop = false;
            this.PB_ORIGINAL.DoubleClick += new System.EventHandler(this.OnPictureBoxDoubleClick);
            this.PB_ORIGINAL.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnPictureBoxOriginalMouseDown);

            this.PNL_ORIGINAL.Controls.Add(this.LBL_ORIGINAL);
            this.PNL_ORIGINAL.Dock = System.Windows.Forms.DockStyle.Top;
            this.PNL_ORIGINAL.Location = new System.Drawing.Point(0, 0);
            this.PNL_ORIGINAL.Name = "PNL_ORIGINAL";
            this.PNL_ORIGINAL.Size = new System.Drawing.Size(200, 25);
            this.PNL_ORIGINAL.TabIndex = 1;

            this.LBL_ORIGINAL.AutoSize = true;
            this.LBL_ORIGINAL.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.LBL_ORIGINAL.Location = new System.Drawing.Point(4, 6);
            this.LBL_ORIGINAL.Name = "LBL_ORIGINAL";
            this.LBL_ORIGINAL.Size = new System.Drawing.Size(46, 13);
            this.LBL_ORIGINAL.TabIndex = 0;
            this.LBL_ORIGINAL.Text = "元画像";

            this.PNL_DISPLAY.Controls.Add(this.LBL_DISPLAY);
            this.PNL_DISPLAY.Dock = System.Windows.Forms.DockStyle.Top;
            this.PNL_DISPLAY.Location = new System.Drawing.Point(0, 0);
            this.PNL_DISPLAY.Name = "PNL_DISPLAY";
            this.PNL_DISPLAY.Size = new System.Drawing.Size(680, 25);
            this.PNL_DISPLAY.TabIndex = 4;

            this.LBL_DISPLAY.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.LBL_DISPLAY.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.LBL_DISPLAY.Location = new System.Drawing.Point(4, 5);
            this.LBL_DISPLAY.Name = "LBL_DISPLAY";
            this.LBL_DISPLAY.Size = new System.Drawing.Size(673, 18);
            this.LBL_DISPLAY.TabIndex = 0;
            this.LBL_DISPLAY.Text = "スクリーン";
            
            this.TREELIST_SPL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TREELIST_SPL.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.TREELIST_SPL.Location = new System.Drawing.Point(0, 0);
            this.TREELIST_SPL.Name = "TREELIST_SPL";

            this.TREELIST_SPL.Panel1.Controls.Add(this.TV);
            this.TREELIST_SPL.Panel2.Controls.Add(this.LV);
            this.TREELIST_SPL.Size = new System.Drawing.Size(884, 350);
            this.TREELIST_SPL.SplitterDistance = 150;
            this.TREELIST_SPL.TabIndex = 0;
            
            this.TV.AllowDrop = true;
            this.TV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TV.FullRowSelect = true;
            this.TV.HideSelection = false;
            this.TV.Indent = 15;
            this.TV.Location = new System.Drawing.Point(0, 0);
            this.TV.Name = "TV";
            this.TV.Size = new System.Drawing.Size(150, 350);
            this.TV.TabIndex = 0;

            this.LV.AllowColumnReorder = true;
            this.LV.AllowDrop = true;
            this.LV.AutoArrange = false;
            this.LV.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.C0,
            this.C1,
            this.C2,
            this.C3,
            this.C4,
            this.C5,
            this.C6});
            this.LV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LV.FullRowSelect = true;
            this.LV.GridLines = true;
            this.LV.HideSelection = false;
            this.LV.Location = new System.Drawing.Point(0, 0);
            this.LV.Name = "LV";
            this.LV.ShowGroups = false;
            this.LV.Size = new System.Drawing.Size(730, 350);
            this.LV.TabIndex = 2;
            this.LV.UseCompatibleStateImageBehavior = false;
            this.LV.View = System.Windows.Forms.View.Details;
            this.LV.VirtualMode = true;

            this.C0.Text = "なまえ";
            this.C0.Width = 200;

            this.C1.Text = "親フォルダ";
            this.C1.Width = 200;

            this.C2.Text = "レイアウト";
            this.C2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.C2.Width = 80;

            this.C3.Text = "リサイズ";
            this.C3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.C3.Width = 80;

            this.C4.Text = "原点";
            this.C4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.C4.Width = 80;

            this.C5.Text = "回数";
            this.C5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.C5.Width = 50;

            this.C6.Text = "表示日時";
            this.C6.Width = 170;
            
            this.MWIN_SPL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MWIN_SPL.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.MWIN_SPL.Location = new System.Drawing.Point(0, 0);
            this.MWIN_SPL.Name = "MWIN_SPL";
            this.MWIN_SPL.Orientation = System.Windows.Forms.Orientation.Horizontal;

            this.MWIN_SPL.Panel1.Controls.Add(this.TREELIST_SPL);
            this.MWIN_SPL.Panel2.Controls.Add(this.PB_SPL);
            this.MWIN_SPL.Size = new System.Drawing.Size(884, 515);
            this.MWIN_SPL.SplitterDistance = 350;
            this.MWIN_SPL.TabIndex = 4;
            
            this.IconList24.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IconList24.ImageStream")));
            this.IconList24.TransparentColor = System.Drawing.Color.Transparent;
            this.IconList24.Images.SetKeyName(0, "Display.png");
            this.IconList24.Images.SetKeyName(1, "Base.png");
            this.IconList24.Images.SetKeyName(2, "Start.png");
            this.IconList24.Images.SetKeyName(3, "Stop.png");
            this.IconList24.Images.SetKeyName(4, "Origin.png");
            this.IconList24.Images.SetKeyName(5, "Count.png");
            this.IconList24.Images.SetKeyName(6, "Refresh.png");
            this.IconList24.Images.SetKeyName(7, "GoBack.png");
            this.IconList24.Images.SetKeyName(8, "GoForward.png");
            this.IconList24.Images.SetKeyName(9, "NewFolder.png");
            this.IconList24.Images.SetKeyName(10, "Delete.png");
            this.IconList24.Images.SetKeyName(11, "OpenParent.png");
            this.IconList24.Images.SetKeyName(12, "Group.png");
            this.IconList24.Images.SetKeyName(13, "Synthesis.png");
            this.IconList24.Images.SetKeyName(14, "History.png");
            this.IconList24.Images.SetKeyName(15, "Up.png");
            this.IconList24.Images.SetKeyName(16, "Down.png");
            this.IconList24.Images.SetKeyName(17, "Undo.png");
            this.IconList24.Images.SetKeyName(18, "Copy.png");
            this.IconList24.Images.SetKeyName(19, "Export.png");
            this.IconList24.Images.SetKeyName(20, "Import.png");
            this.IconList24.Images.SetKeyName(21, "MoveToParent.png");
            this.IconList24.Images.SetKeyName(22, "Tree.png");
            this.IconList24.Images.SetKeyName(23, "sort.png");
            this.IconList24.Images.SetKeyName(24, "Save.png");
            this.IconList24.Images.SetKeyName(25, "Skip.png");
            this.IconList24.Images.SetKeyName(26, "Thumbnail.png");
            this.IconList24.Images.SetKeyName(27, "Detail.png");
            this.IconList24.Images.SetKeyName(28, "Options.png");

            this.IconList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IconList16.ImageStream")));
            this.IconList16.TransparentColor = System.Drawing.Color.Transparent;
            this.IconList16.Images.SetKeyName(0, "Base.png");
            this.IconList16.Images.SetKeyName(1, "Down.png");
            this.IconList16.Images.SetKeyName(2, "ExitApp.png");
            this.IconList16.Images.SetKeyName(3, "GoBack.png");
            this.IconList16.Images.SetKeyName(4, "GoForward.png");
            this.IconList16.Images.SetKeyName(5, "Group.png");
            this.IconList16.Images.SetKeyName(6, "History.png");
            this.IconList16.Images.SetKeyName(7, "Layout.png");
            this.IconList16.Images.SetKeyName(8, "MoveToParent.png");
            this.IconList16.Images.SetKeyName(9, "Resize.png");
            this.IconList16.Images.SetKeyName(10, "ReturnToOrigin.png");
            this.IconList16.Images.SetKeyName(11, "ShowHideList.png");
            this.IconList16.Images.SetKeyName(12, "Skip.png");
            this.IconList16.Images.SetKeyName(13, "Start.png");
            this.IconList16.Images.SetKeyName(14, "Stop.png");
            this.IconList16.Images.SetKeyName(15, "Up.png");
            this.IconList16.Images.SetKeyName(16, "WakeupWindow.png");
            
            this.TSContainer.ContentPanel.Controls.Add(this.MWIN_SPL);
            this.TSContainer.ContentPanel.Size = new System.Drawing.Size(884, 515);
            this.TSContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TSContainer.LeftToolStripPanelVisible = false;
            this.TSContainer.Location = new System.Drawing.Point(0, 0);
            this.TSContainer.Name = "TSContainer";
            this.TSContainer.RightToolStripPanelVisible = false;
            this.TSContainer.Size = new System.Drawing.Size(884, 540);
            this.TSContainer.TabIndex = 5;
            this.TSContainer.Text = "toolStripContainer1";
            
            this.IconList16B.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("IconList16B.ImageStream")));
            this.IconList16B.TransparentColor = System.Drawing.Color.Transparent;
            this.IconList16B.Images.SetKeyName(0, "Root_s.png");
            this.IconList16B.Images.SetKeyName(1, "FolderClose.png");
            this.IconList16B.Images.SetKeyName(2, "FolderOpen.png");
            this.IconList16B.Images.SetKeyName(3, "jpg.png");
            this.IconList16B.Images.SetKeyName(4, "png.png");
            this.IconList16B.Images.SetKeyName(5, "bmp.png");
            this.IconList16B.Images.SetKeyName(6, "webp.png");
            this.IconList16B.Images.SetKeyName(7, "gif.png");
            this.IconList16B.Images.SetKeyName(8, "other.png");

            this.TOTAL.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.TOTAL.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.TOTAL.Name = "TOTAL";
            this.TOTAL.Size = new System.Drawing.Size(4, 17);
            this.TOTAL.ToolTipText = "壁紙登録数";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 562);
            this.Controls.Add(this.TSContainer);
            this.Controls.Add(this.SS);
            
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainWindow";
            
            this.Opacity = 0D;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            
            this.FormClosing += new FormClosingEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.Resize += new System.EventHandler(this.OnWindowResize);
            this.SS.ResumeLayout(false);
            this.SS.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PB_DISPLAY)).EndInit();
            this.PB_SPL.Panel1.ResumeLayout(false);
            this.PB_SPL.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PB_SPL)).EndInit();
            this.PB_SPL.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PB_ORIGINAL)).EndInit();
            this.PNL_ORIGINAL.ResumeLayout(false);
            this.PNL_ORIGINAL.PerformLayout();
            this.PNL_DISPLAY.ResumeLayout(false);
            this.TREELIST_SPL.Panel1.ResumeLayout(false);
            this.TREELIST_SPL.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TREELIST_SPL)).EndInit();
            this.TREELIST_SPL.ResumeLayout(false);
            this.MWIN_SPL.Panel1.ResumeLayout(false);
            this.MWIN_SPL.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MWIN_SPL)).EndInit();
            this.MWIN_SPL.ResumeLayout(false);
            this.TSContainer.ContentPanel.ResumeLayout(false);
            this.TSContainer.ResumeLayout(false);
            this.TSContainer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
