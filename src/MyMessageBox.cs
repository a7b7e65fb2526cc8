/*
 * Each button closes a modal showing with its own DialogResult; Enter picks Yes and Escape Cancel,
 * and the caller supplies the title.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WPS {
	/// <summary>変更を保存するか尋ねるダイアログ（はい/いいえ/キャンセル）</summary>
	public class MyMessageBox : System.Windows.Forms.Form {
		private System.Windows.Forms.Label L1;
		private System.Windows.Forms.Button B1;
		private System.Windows.Forms.Button B2;
		private System.Windows.Forms.Button B3;

		public MyMessageBox(string title) {
			InitializeComponent();
			this.Text = title;
		}

		private void InitializeComponent() {
			L1 = new System.Windows.Forms.Label();
			B1 = new System.Windows.Forms.Button();
			B2 = new System.Windows.Forms.Button();
			B3 = new System.Windows.Forms.Button();
			SuspendLayout();
			// 
			// L1
			// 
			L1.AutoSize = true;
			L1.Location = new Point(12, 15);
			L1.Name = "L1";
			L1.TabIndex = 0;
			L1.Text = "変更を保存しますか？";
			// 
			// B1
			// 
			B1.DialogResult = DialogResult.Yes;
			B1.Location = new Point(12, 48);
			B1.Name = "B1";
			B1.Size = new Size(80, 30);
			B1.TabIndex = 1;
			B1.Text = "はい";
			B1.UseVisualStyleBackColor = true;
			// 
			// B2
			// 
			B2.DialogResult = DialogResult.No;
			B2.Location = new Point(98, 48);
			B2.Name = "B2";
			B2.Size = new Size(80, 30);
			B2.TabIndex = 2;
			B2.Text = "いいえ";
			B2.UseVisualStyleBackColor = true;
			// 
			// B3
			// 
			B3.DialogResult = DialogResult.Cancel;
			B3.Location = new Point(184, 48);
			B3.Name = "B3";
			B3.Size = new Size(80, 30);
			B3.TabIndex = 3;
			B3.Text = "キャンセル";
			B3.UseVisualStyleBackColor = true;
			// 
			// MyMessageBox
			// 
			this.AcceptButton = B1;
			this.AutoScaleDimensions = new SizeF(8F, 17F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = B3;
			this.ClientSize = new Size(276, 89);
			this.Controls.Add(B3);
			this.Controls.Add(B2);
			this.Controls.Add(B1);
			this.Controls.Add(L1);
			this.Font = new Font("Meiryo UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MyMessageBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
