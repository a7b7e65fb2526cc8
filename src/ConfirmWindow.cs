/*
 * Asks how to resolve one name clash and writes the answer into the MoveCopyParameter it was
 * given, so the caller reads Option, and Name after a rename, once the dialog closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace WPS {
	/// <summary>移動/コピー先に同じ名前があるときの確認ダイアログ</summary>
	public class ConfirmWindow : System.Windows.Forms.Form {
		private MoveCopyParameter mMCP;

		private System.Windows.Forms.Label L1;
		private System.Windows.Forms.TextBox T1;
		private System.Windows.Forms.Button B1;
		private System.Windows.Forms.Button B2;
		private System.Windows.Forms.Button B3;
		private System.Windows.Forms.Button B4;

		public ConfirmWindow(MoveCopyParameter mcp) {
			InitializeComponent();

			mMCP = mcp;

			L1.Text = "「" + mcp.Name + "」は既に存在します";
			string[] names = Utility.SeparatesNames(mcp.NewPath);
			// Prefills a name that CreateUniquePath picks as free in the destination folder.
			T1.Text = Path.GetFileName(Utility.CreateUniquePath(Path.GetDirectoryName(mcp.NewPath), names[0], names[1]));
		}

		private void OnButtonClick(object sender, EventArgs e) {
			if (sender == B1) {
				mMCP.Option = MoveCopyOption.OverWrite;
			} else if (sender == B2) {
				mMCP.Option = MoveCopyOption.Rename;
				mMCP.Name = T1.Text;
			} else if (sender == B3) {
				mMCP.Option = MoveCopyOption.Skip;
			} else {
				// Reached by B4, including Escape through CancelButton; closing from the title bar
				// skips this handler and leaves Option unchanged.
				mMCP.Option = MoveCopyOption.Abort;
			}
			Close();
		}

		private void InitializeComponent() {
			L1 = new System.Windows.Forms.Label();
			T1 = new System.Windows.Forms.TextBox();
			B1 = new System.Windows.Forms.Button();
			B2 = new System.Windows.Forms.Button();
			B3 = new System.Windows.Forms.Button();
			B4 = new System.Windows.Forms.Button();
			SuspendLayout();
			// 
			// L1
			// 
			L1.AutoEllipsis = true;
			L1.Location = new Point(10, 12);
			L1.Name = "L1";
			L1.Size = new Size(330, 20);
			L1.TabIndex = 0;
			// 
			// T1
			// 
			T1.Location = new Point(10, 40);
			T1.Name = "T1";
			T1.Size = new Size(330, 24);
			T1.TabIndex = 1;
			// 
			// B1
			// 
			B1.Location = new Point(10, 76);
			B1.Name = "B1";
			B1.Size = new Size(78, 30);
			B1.TabIndex = 2;
			B1.Text = "上書き";
			B1.UseVisualStyleBackColor = true;
			B1.Click += new EventHandler(this.OnButtonClick);
			// 
			// B2
			// 
			B2.Location = new Point(94, 76);
			B2.Name = "B2";
			B2.Size = new Size(78, 30);
			B2.TabIndex = 3;
			B2.Text = "名前を変更";
			B2.UseVisualStyleBackColor = true;
			B2.Click += new EventHandler(this.OnButtonClick);
			// 
			// B3
			// 
			B3.Location = new Point(178, 76);
			B3.Name = "B3";
			B3.Size = new Size(78, 30);
			B3.TabIndex = 4;
			B3.Text = "スキップ";
			B3.UseVisualStyleBackColor = true;
			B3.Click += new EventHandler(this.OnButtonClick);
			// 
			// B4
			// 
			B4.Location = new Point(262, 76);
			B4.Name = "B4";
			B4.Size = new Size(78, 30);
			B4.TabIndex = 5;
			B4.Text = "中止";
			B4.UseVisualStyleBackColor = true;
			B4.Click += new EventHandler(this.OnButtonClick);
			// 
			// ConfirmWindow
			// 
			this.AcceptButton = B2;
			this.AutoScaleDimensions = new SizeF(8F, 17F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = B4;
			this.ClientSize = new Size(350, 117);
			this.Controls.Add(B4);
			this.Controls.Add(B3);
			this.Controls.Add(B2);
			this.Controls.Add(B1);
			this.Controls.Add(T1);
			this.Controls.Add(L1);
			this.Font = new Font("Meiryo UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfirmWindow";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "同じ名前の項目があります";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
