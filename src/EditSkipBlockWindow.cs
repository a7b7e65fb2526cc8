/*
 * Modal dialog that edits the two size values of a SynthesisParameter: the constructor loads them
 * into the two spinners, and the shared click handler writes them back only for the OK button,
 * then closes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace WPS {
	public class EditSkipBlockWindow : System.Windows.Forms.Form {
		private SynthesisParameter mSP;

		private System.Windows.Forms.NumericUpDown N1;
		private System.Windows.Forms.NumericUpDown N2;
		private System.Windows.Forms.Label L1;
		private System.Windows.Forms.Button B1;
		private System.Windows.Forms.Button B2;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		public EditSkipBlockWindow(SynthesisParameter sp) {
			InitializeComponent();

			mSP = sp;

			// Setting Value outside the spinner's 10 to 10000 range throws, so the incoming values
			// must already lie in that range.
			N1.Value = sp.Width;
			N2.Value = sp.Height;
		}

		private void OnButtonClick(object sender, EventArgs e) {
			// Both buttons share this handler; the cancel button skips the write-back, so the
			// parameter is left unchanged.
			if ((Button)sender == B1) {
				mSP.width = (int)N1.Value;
				mSP.height = (int)N2.Value;
			}

			Close();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}



		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            N1 = new System.Windows.Forms.NumericUpDown();
            N2 = new System.Windows.Forms.NumericUpDown();
            L1 = new System.Windows.Forms.Label();
            B1 = new System.Windows.Forms.Button();
            B2 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)N1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)N2).BeginInit();
            SuspendLayout();
            // 
            // N1
            // 
            N1.Font = new Font("Meiryo UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
            N1.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            N1.Location = new Point(10, 12);
            N1.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            N1.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            N1.Name = "N1";
            N1.Size = new Size(65, 24);
            N1.TabIndex = 0;
            N1.TextAlign = HorizontalAlignment.Center;
            N1.Value = new decimal(new int[] { 3840, 0, 0, 0 });
            // 
            // N2
            // 
            N2.Font = new Font("Meiryo UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
            N2.Increment = new decimal(new int[] { 100, 0, 0, 0 });
            N2.Location = new Point(96, 12);
            N2.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            N2.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            N2.Name = "N2";
            N2.Size = new Size(65, 24);
            N2.TabIndex = 1;
            N2.TextAlign = HorizontalAlignment.Center;
            N2.Value = new decimal(new int[] { 3840, 0, 0, 0 });
            // 
            // L1
            // 
            L1.AutoSize = true;
            L1.Font = new Font("Meiryo UI", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 128);
            L1.Location = new Point(78, 15);
            L1.Name = "L1";
            L1.Size = new Size(16, 17);
            L1.TabIndex = 2;
            L1.Text = "x";
            // 
            // B1
            // 
            B1.DialogResult = DialogResult.OK;
            B1.Location = new Point(50, 46);
            B1.Name = "B1";
            B1.Size = new Size(55, 30);
            B1.TabIndex = 3;
            B1.Text = "設定";
            B1.UseVisualStyleBackColor = true;
            B1.Click += new EventHandler(this.OnButtonClick);
            // 
            // B2
            // 
            B2.DialogResult = DialogResult.Cancel;
            B2.Location = new Point(107, 46);
            B2.Name = "B2";
            B2.Size = new Size(55, 30);
            B2.TabIndex = 4;
            B2.Text = "中止";
            B2.UseVisualStyleBackColor = true;
            B2.Click += new EventHandler(this.OnButtonClick);
            // 
            // EditSkipBlockWindow
            // 
            this.AcceptButton = B1;
            this.AutoScaleDimensions = new SizeF(8F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = B2;
            this.ClientSize = new Size(174, 87);
            this.Controls.Add(B2);
            this.Controls.Add(B1);
            this.Controls.Add(L1);
            this.Controls.Add(N2);
            this.Controls.Add(N1);
            this.Font = new Font("Meiryo UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 128);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditSkipBlockWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "スキップブロック編集";
            ((System.ComponentModel.ISupportInitialize)N1).EndInit();
            ((System.ComponentModel.ISupportInitialize)N2).EndInit();
            ResumeLayout(false);
            PerformLayout();
		}
	}
}
