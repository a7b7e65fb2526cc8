namespace WPS
{
	partial class GroupWindow
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.COUNT = new System.Windows.Forms.ToolStripStatusLabel();
			this.MSG = new System.Windows.Forms.ToolStripStatusLabel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.listview1 = new System.Windows.Forms.ListView();
			this.columnHeader11 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader12 = new System.Windows.Forms.ColumnHeader();
			this.listview2 = new System.Windows.Forms.ListView();
			this.columnHeader21 = new System.Windows.Forms.ColumnHeader();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.panelInfo = new System.Windows.Forms.Panel();
			this.lblInfo = new System.Windows.Forms.Label();
			System.Windows.Forms.ColumnHeader columnHeader22 = new System.Windows.Forms.ColumnHeader();
			this.statusStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			this.panelInfo.SuspendLayout();
			this.SuspendLayout();
			// 
			// columnHeader22
			// 
			columnHeader22.Text = "親フォルダ";
			columnHeader22.Width = 150;
			// 
			// toolStrip1
			// 
			this.toolStrip1.Font = new System.Drawing.Font("Meiryo UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "TS1";
			this.toolStrip1.Padding = new System.Windows.Forms.Padding(5, 5, 20, 5);
			this.toolStrip1.Size = new System.Drawing.Size(536, 25);
			this.toolStrip1.Stretch = true;
			this.toolStrip1.TabIndex = 0;
			// 
			// statusStrip
			// 
			this.statusStrip.Font = new System.Drawing.Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.COUNT,
			this.MSG});
			this.statusStrip.Location = new System.Drawing.Point(0, 439);
			this.statusStrip.Name = "SS";
			this.statusStrip.Padding = new System.Windows.Forms.Padding(1, 0, 10, 0);
			this.statusStrip.ShowItemToolTips = true;
			this.statusStrip.Size = new System.Drawing.Size(784, 22);
			this.statusStrip.TabIndex = 1;
			// 
			// COUNT
			// 
			this.COUNT.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
			this.COUNT.Name = "COUNT";
			this.COUNT.Size = new System.Drawing.Size(4, 17);
			this.COUNT.ToolTipText = "選択 / 総数";
			// 
			// MSG
			// 
			this.MSG.Name = "MSG";
			this.MSG.Size = new System.Drawing.Size(0, 17);
			this.MSG.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// splitContainer1
			// 
			this.splitContainer1.BackColor = System.Drawing.Color.Transparent;
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Margin = new System.Windows.Forms.Padding(2);
			this.splitContainer1.Name = "SP1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.pictureBox);
			this.splitContainer1.Panel2.Controls.Add(this.panelInfo);
			this.splitContainer1.Size = new System.Drawing.Size(784, 439);
			this.splitContainer1.SplitterDistance = 536;
			this.splitContainer1.SplitterWidth = 5;
			this.splitContainer1.TabIndex = 2;
			// 
			// splitContainer2
			// 
			this.splitContainer2.BackColor = System.Drawing.Color.Transparent;
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "SP2";
			this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.listview1);
			this.splitContainer2.Panel1.Controls.Add(this.toolStrip1);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.listview2);
			this.splitContainer2.Panel2.Controls.Add(this.toolStrip2);
			this.splitContainer2.Size = new System.Drawing.Size(536, 439);
			this.splitContainer2.SplitterDistance = 200;
			this.splitContainer2.SplitterWidth = 5;
			this.splitContainer2.TabIndex = 1;
			// 
			// listview1
			// 
			this.listview1.AllowDrop = true;
			this.listview1.AutoArrange = false;
			this.listview1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader11,
			this.columnHeader12});
			this.listview1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listview1.FullRowSelect = true;
			this.listview1.GridLines = true;
			this.listview1.HideSelection = false;
			this.listview1.Location = new System.Drawing.Point(0, 25);
			this.listview1.Margin = new System.Windows.Forms.Padding(2);
			this.listview1.Name = "LV1";
			this.listview1.ShowGroups = false;
			this.listview1.ShowItemToolTips = true;
			this.listview1.Size = new System.Drawing.Size(536, 175);
			this.listview1.TabIndex = 1;
			this.listview1.UseCompatibleStateImageBehavior = false;
			this.listview1.View = System.Windows.Forms.View.Details;
			this.listview1.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.OnAfterLabelEdit);
			this.listview1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListColumnClick);
			this.listview1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnListItemDrag);
			this.listview1.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnListDragDrop);
			this.listview1.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnListDragEnter);
			this.listview1.DragOver += new System.Windows.Forms.DragEventHandler(this.OnListDragOver);
			this.listview1.DragLeave += new System.EventHandler(this.OnListDragLeave);
			this.listview1.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.OnListGiveFeedback);
			this.listview1.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.OnListQueryContinueDrag);
			this.listview1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnListKeyDown);
			this.listview1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnListKeyUp);
			this.listview1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnListMouseDown);
			this.listview1.MouseEnter += new System.EventHandler(this.OnListMouseEnter);
			this.listview1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnListMouseUp);
			// 
			// columnHeader11
			// 
			this.columnHeader11.Text = "グループ名";
			this.columnHeader11.Width = 200;
			// 
			// columnHeader12
			// 
			this.columnHeader12.Text = "GUID";
			this.columnHeader12.Width = 300;
			// 
			// listview2
			// 
			this.listview2.AllowDrop = true;
			this.listview2.AutoArrange = false;
			this.listview2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader21,
			columnHeader22});
			this.listview2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listview2.FullRowSelect = true;
			this.listview2.GridLines = true;
			this.listview2.HideSelection = false;
			this.listview2.Location = new System.Drawing.Point(0, 25);
			this.listview2.Margin = new System.Windows.Forms.Padding(2);
			this.listview2.Name = "LV2";
			this.listview2.ShowGroups = false;
			this.listview2.Size = new System.Drawing.Size(536, 209);
			this.listview2.TabIndex = 0;
			this.listview2.UseCompatibleStateImageBehavior = false;
			this.listview2.View = System.Windows.Forms.View.Details;
			this.listview2.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnListColumnClick);
			this.listview2.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.OnListItemDrag);
			this.listview2.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnListDragDrop);
			this.listview2.DragEnter += new System.Windows.Forms.DragEventHandler(this.OnListDragEnter);
			this.listview2.DragOver += new System.Windows.Forms.DragEventHandler(this.OnListDragOver);
			this.listview2.DragLeave += new System.EventHandler(this.OnListDragLeave);
			this.listview2.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.OnListGiveFeedback);
			this.listview2.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.OnListQueryContinueDrag);
			this.listview2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnListKeyDown);
			this.listview2.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnListKeyUp);
			this.listview2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnListMouseDown);
			this.listview2.MouseEnter += new System.EventHandler(this.OnListMouseEnter);
			this.listview2.MouseLeave += new System.EventHandler(this.OnListMouseLeave);
			this.listview2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnListMouseMove);
			this.listview2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnListMouseUp);
			// 
			// columnHeader21
			// 
			this.columnHeader21.Text = "なまえ";
			this.columnHeader21.Width = 200;
			// 
			// toolStrip2
			// 
			this.toolStrip2.Font = new System.Drawing.Font("Meiryo UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip2.Location = new System.Drawing.Point(0, 0);
			this.toolStrip2.Name = "TS2";
			this.toolStrip2.Padding = new System.Windows.Forms.Padding(5, 5, 20, 5);
			this.toolStrip2.Size = new System.Drawing.Size(536, 25);
			this.toolStrip2.TabIndex = 1;
			// 
			// pictureBox
			// 
			this.pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBox.Location = new System.Drawing.Point(0, 35);
			this.pictureBox.Margin = new System.Windows.Forms.Padding(2);
			this.pictureBox.Name = "PB";
			this.pictureBox.Size = new System.Drawing.Size(243, 404);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 0;
			this.pictureBox.TabStop = false;
			// 
			// panelInfo
			// 
			this.panelInfo.Controls.Add(this.lblInfo);
			this.panelInfo.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelInfo.Location = new System.Drawing.Point(0, 0);
			this.panelInfo.Name = "PNL_PB";
			this.panelInfo.Size = new System.Drawing.Size(243, 35);
			this.panelInfo.TabIndex = 1;
			// 
			// lblInfo
			// 
			this.lblInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lblInfo.Font = new System.Drawing.Font("Meiryo UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.lblInfo.Location = new System.Drawing.Point(7, 4);
			this.lblInfo.Margin = new System.Windows.Forms.Padding(0);
			this.lblInfo.Name = "LBL_PB";
			this.lblInfo.Size = new System.Drawing.Size(228, 25);
			this.lblInfo.TabIndex = 0;
			this.lblInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// GroupWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 461);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.statusStrip);
			this.MinimumSize = new System.Drawing.Size(800, 300);
			this.Name = "GroupWindow";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Activated += new System.EventHandler(this.OnWindowActivated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnWindowClosing);
			this.Load += new System.EventHandler(this.OnWindowLoad);
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel1.PerformLayout();
			this.splitContainer2.Panel2.ResumeLayout(false);
			this.splitContainer2.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			this.panelInfo.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ListView listview2;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.ColumnHeader columnHeader21;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.ListView listview1;
		private System.Windows.Forms.ColumnHeader columnHeader11;
		private System.Windows.Forms.ToolStrip toolStrip2;
		private System.Windows.Forms.Panel panelInfo;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.ToolStripStatusLabel MSG;
		private System.Windows.Forms.ToolStripStatusLabel COUNT;
		private System.Windows.Forms.ColumnHeader columnHeader12;
	}
}
