/*
 * Lets the user edit settings held in the static Preference class. The constructor copies each
 * setting into a control. OnCommandClick is wired to the two buttons, the color labels, the font
 * label and the alpha spinner. It either edits the controls in place or, on the 設定 button, writes
 * every control back to Preference. Each color label holds its color in BackColor, so picking a
 * color changes only the label until that write-back. The public flag fields start false and are
 * raised when a group of settings changes, so whoever opened the form can see afterwards which
 * parts need refreshing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace WPS
{
	public class OptionWindow : Form
	{
		/// <summary>
		/// Change markers read by the owner of the form. Most are raised in the 設定 branch only when
		/// a new value differs from the stored one. The color flags are raised as soon as a color
		/// is picked, and flag_preview also when N131's value changes. So these can be true even
		/// when 中止 closes the form.
		/// </summary>
		public bool
		flag_fg_color,
		flag_bg_color,
		flag_preview,
		flag_drag,
		flag_tooltip,
		flag_tree,
		flag_tb,
		flag_font0,
		flag_font1,
		flag_font2,
		flag_font3,
		flag_resize,
		flag_exts;
		public OptionWindow()
		{
			InitializeComponent();
			// Reset after InitializeComponent. Later assignments that fire a handler, such as
			// N131.Value when color_opacity differs from the designer's 250, can raise
			// flag_preview again.
			flag_fg_color=
			flag_bg_color=
			flag_preview=
			flag_drag=
			flag_tooltip=
			flag_tree=
			flag_tb=
			flag_font0=
			flag_font1=
			flag_font2=
			flag_font3=
			flag_resize=
			flag_exts=false;

			// The resize spinner ranges come from the largest and the most negative resize among
			// db_papers, skipping entries equal to 999, with floors of 4 and -3. Example: resizes
			// 2, -5 and 999 give max 4 and min -5, so N24 spans 4 to 14 and N25 spans 5 to 15,
			// because min is negated.
			int max=4;
			int min=-3;
			foreach(Paper p in Preference.db_papers){
				if(p.resize==999)continue;
				max=Math.Max(max,p.resize);
				min=Math.Min(min,p.resize);
			}
			N24.Minimum=max;
			N24.Maximum=max+10;
			N25.Minimum=-min;
			N25.Maximum=-min+10;

			// Each swatch shows its color as BackColor, and SetLabelColor picks a readable text
			// color for it.
			SetLabelColor(L111,Preference.color_fg_normal);
			SetLabelColor(L112,Preference.color_fg_folder);
			SetLabelColor(L113,Preference.color_fg_notexists);
			SetLabelColor(L114,Preference.color_fg_notentry);
			SetLabelColor(L115,Preference.color_fg_notdisp);
			SetLabelColor(L116,Preference.color_fg_pending);
			SetLabelColor(L117,Preference.color_fg_drag);
			SetLabelColor(L121,Preference.color_bg_tree);
			SetLabelColor(L122,Preference.color_bg_folder);
			SetLabelColor(L123,Preference.color_bg_group);
			SetLabelColor(L124,Preference.color_bg_history);
			SetLabelColor(L125,Preference.color_bg_notdisp);
			SetLabelColor(L126,Preference.color_bg_pending);
			SetLabelColor(L127,Preference.color_bg_search);
			SetLabelColor(L131,Preference.color_bg_display);
			SetLabelColor(L132,Preference.color_multi_except);
			SetLabelColor(L133,Preference.color_multi_border);
			SetLabelColor(L134,Preference.color_fg_taskbar);
			SetLabelColor(L135,Preference.color_bg_original);
			// The over and under colors are stored without alpha, so the shared color_opacity is
			// folded in here. The label keeps the combined ARGB, which the 設定 branch saves back as
			// is.
			SetLabelColor(L136,Color.FromArgb(Preference.color_opacity,Preference.color_over));
			SetLabelColor(L137,Color.FromArgb(Preference.color_opacity,Preference.color_under));

			N131.Value=Preference.color_opacity;
			// Window opacities are stored as fractions and shown as percent, so 0.8 appears as 80.
			N141.Value=(int)(Preference.cwin_opacity1*100);
			N142.Value=(int)(Preference.cwin_opacity2*100);

			C21.Checked=Preference.tooltip_enables[0];
			C22.Checked=Preference.tooltip_enables[1];
			C23.Checked=Preference.tooltip_enables[2];
			C24.Checked=Preference.tooltip_enables[3];

			C25.Checked=Preference.folder_tree_resume_expands;
			C26.Checked=Preference.consts_stay_after_movecopy;
			// Index into CB21's three items: 移動, コピー, メニュー.
			CB21.SelectedIndex=Preference.consts_drag_from_outside;
			N21.Value=Preference.tree_indent;
			N22.Value=Preference.list_tb_image;
			N23.Value=Preference.list_tb_caption;
			L2D.Text=Preference.font_name;
			N28.Value=(decimal)Preference.font_size1;
			N29.Value=(decimal)Preference.font_size2;
			N2A.Value=(decimal)Preference.font_size3;
			E21.Text=Preference.consts_exts1;
			E23.Text=Preference.consts_exts2;
			// Clamped because the stored limit may fall outside the range computed above, and an
			// out-of-range NumericUpDown value throws.
			N24.Value=Math.Min(N24.Maximum,Math.Max(N24.Minimum,Preference.consts_resize_X_max));
			N25.Value=Math.Min(N25.Maximum,Math.Max(N25.Minimum,Preference.consts_resize_Y_max));
			E22.Text=Preference.search_implicit;
			N26.Value=Preference.search_max;
			N27.Value=Preference.history_expire;
		}
/*
**********************************************************************
*** GUI のイベント処理
**********************************************************************
*/
		void
		OnCommandClick(object sender,EventArgs e)
		{
			// One handler serves every wired control. It dispatches on the Name string, so the
			// case labels must match the Name values set in InitializeComponent.
			Control c=(Control)sender;
			string name=c.Name;

			switch(name){
			case "GB1":		//	【設定】ボタン	//

				Preference.color_fg_normal=L111.BackColor;
				Preference.color_fg_folder=L112.BackColor;
				Preference.color_fg_notexists=L113.BackColor;
				Preference.color_fg_notentry=L114.BackColor;
				Preference.color_fg_notdisp=L115.BackColor;
				Preference.color_fg_pending=L116.BackColor;
				Preference.color_fg_drag=L117.BackColor;
				Preference.color_bg_tree=L121.BackColor;
				Preference.color_bg_folder=L122.BackColor;
				Preference.color_bg_group=L123.BackColor;
				Preference.color_bg_history=L124.BackColor;
				Preference.color_bg_notdisp=L125.BackColor;
				Preference.color_bg_pending=L126.BackColor;
				Preference.color_bg_search=L127.BackColor;
				Preference.color_bg_display=L131.BackColor;
				Preference.color_multi_except=L132.BackColor;
				Preference.color_multi_border=L133.BackColor;
				Preference.color_fg_taskbar=L134.BackColor;
				Preference.color_bg_original=L135.BackColor;
				Preference.color_over=L136.BackColor;
				Preference.color_under=L137.BackColor;
				Preference.color_opacity=(int)N131.Value;
				Preference.cwin_opacity1=(double)N141.Value/100.0;
				Preference.cwin_opacity2=(double)N142.Value/100.0;

				// Only the first tooltip switch raises flag_tooltip; the other three are stored
				// without a flag.
				if(C21.Checked!=Preference.tooltip_enables[0]){
					Preference.tooltip_enables[0]=C21.Checked;
					flag_tooltip=true;
				}

				Preference.tooltip_enables[1]=C22.Checked;
				Preference.tooltip_enables[2]=C23.Checked;
				Preference.tooltip_enables[3]=C24.Checked;

				Preference.folder_tree_resume_expands=C25.Checked;
				Preference.consts_stay_after_movecopy=C26.Checked;
				Preference.consts_drag_from_outside=CB21.SelectedIndex;

				int n;
				// Each value is compared with the stored one and its flag is raised only on a real
				// change. Both thumbnail sizes share flag_tb, and both resize limits share
				// flag_resize.
				if((n=(int)N21.Value)!=Preference.tree_indent){Preference.tree_indent=n;flag_tree=true;}
				if((n=(int)N22.Value)!=Preference.list_tb_image){Preference.list_tb_image=n;flag_tb=true;}
				if((n=(int)N23.Value)!=Preference.list_tb_caption){Preference.list_tb_caption=n;flag_tb=true;}
				if(L2D.Text!=Preference.font_name){Preference.font_name=L2D.Text;flag_font0=true;}
				float f;
				if((f=(float)N28.Value)!=Preference.font_size1){Preference.font_size1=f;flag_font1=true;}
				if((f=(float)N29.Value)!=Preference.font_size2){Preference.font_size2=f;flag_font2=true;}
				if((f=(float)N2A.Value)!=Preference.font_size3){Preference.font_size3=f;flag_font3=true;}
				// Only E21 is saved; E23 is read-only and never written back.
				if(Preference.consts_exts1!=E21.Text){Preference.consts_exts1=E21.Text;flag_exts=true;}
				if((n=(int)N24.Value)!=Preference.consts_resize_X_max){Preference.consts_resize_X_max=n;flag_resize=true;}
				if((n=(int)N25.Value)!=Preference.consts_resize_Y_max){Preference.consts_resize_Y_max=n;flag_resize=true;}
				Preference.search_implicit=E22.Text;
				Preference.search_max=(int)N26.Value;
				Preference.history_expire=(int)N27.Value;
			// Break falls through to Close() below the switch. The cases that must keep the form
			// open use return instead.
			break;
			case "GB2":		//	【中止】ボタン	//

			break;
			case "N131":	//	Ａ値更新
				// Keeps each label's RGB and swaps in the new alpha, so 230 turns L136 into (230,
				// R, G, B) at once.
				L136.BackColor=Color.FromArgb((int)N131.Value,L136.BackColor.R,L136.BackColor.G,L136.BackColor.B);
				L137.BackColor=Color.FromArgb((int)N131.Value,L137.BackColor.R,L137.BackColor.G,L137.BackColor.B);
				flag_preview=true;
			return;
			case "L2D":		//	フォント設定 //

				// ft0 holds the font built from the label text and N28's size, so it is disposed
				// whatever the dialog returns. Only the chosen family name is kept.
				Font ft=new Font(L2D.Text,(float)N28.Value),ft0=ft;
				if((ft=FontPicker(ft))!=null)L2D.Text=ft.FontFamily.Name;
				ft0.Dispose();
			return;
			default:

				// Any other Label is a color swatch. A cancelled dialog returns Color.Empty and
				// leaves the swatch unchanged.
				if(sender.GetType()==typeof(Label)){
					Color col;
					if((col=ColorPicker(c.BackColor))!=Color.Empty){
						Label lbl=(Label)c;
						// L136 and L137 carry N131's alpha, so the picked color gets that alpha
						// before it is shown and later saved.
						Color col2;
						if(name=="L136" || name=="L137")		// 超過・不足
							col2=Color.FromArgb((int)N131.Value,col);
						else
							col2=col;
						SetLabelColor(lbl,col2);
						// Flags follow the name prefix. L117 gets its own flag ahead of the other
						// L11 labels, L12x marks background colors, and every L13x, including L134
						// to L137, marks the preview.
						if(name.Equals("L117"))flag_drag=true;
						else if(name.StartsWith("L11"))flag_fg_color=true;
						if(name.StartsWith("L12"))flag_bg_color=true;
						if(name.StartsWith("L13"))flag_preview=true;
					}
				}
			return;
			}
			// Reached only from the GB1 and GB2 cases.
			Close();
		}

		private void
		SetLabelColor(Label lbl,Color bg)
		{
			lbl.BackColor=bg;
			// Text color is recomputed on every change so the label caption stays readable on its
			// new background.
			lbl.ForeColor=ChooseForeColor(bg);
		}

		private Color
		ChooseForeColor(Color color)
		{
			// Mostly transparent colors let the form show through, so black is used without
			// measuring.
			if(color.A<128)return Color.Black;/*Transparent*/
			/*
				https://www.w3.org/TR/2008/REC-WCAG20-20081211/#relativeluminancedef
			 */
			Func<byte,double> toRgb=(byte rgb)=>{
				// Linearizes one sRGB channel. Values at or below 0.03928 are scaled linearly, and
				// the rest follow the 2.4 power curve.
				double ratio=(double)rgb/255.0;
				return ratio<=0.03928?ratio/12.92:Math.Pow((ratio+0.055)/1.055,2.4);
			};
			Func<byte,byte,byte,double> getRelativeLuminance=(byte R,byte G,byte B)=>{
				return (0.2126*toRgb(R))+(0.7152*toRgb(G))+(0.0722*toRgb(B));
			};
			Func<double,double,double> getContrastRatio=(double relativeLuminance1,double relativeLuminance2)=>{
				return (Math.Max(relativeLuminance1,relativeLuminance2)+0.05)/(Math.Min(relativeLuminance1,relativeLuminance2)+0.05);
			};
			#pragma warning disable format
			// getContrastRatio(1, …) measures against white and getContrastRatio(0, …) against
			// black, and the larger ratio wins. Example: gray 128 has luminance about 0.216,
			// giving 3.95 against white and 5.32 against black, so the text is black.
			double strength=getRelativeLuminance(color.R,color.G,color.B);
			double contrastRatioForBlack=getContrastRatio(1,strength);
			double contrastRatioForWhite=getContrastRatio(0,strength);
			#pragma warning restore format
			return contrastRatioForBlack<contrastRatioForWhite?Color.Black:Color.White;
		}

		private Color
		ColorPicker(Color inColor)
		{
			// Opens fully expanded with the current color preselected. It returns Color.Empty on
			// cancel, which the caller tests.
			ColorDialog dlg=new ColorDialog();
			dlg.AnyColor=true;
			dlg.AllowFullOpen=true;
			dlg.FullOpen=true;
			dlg.Color=inColor;
			if(dlg.ShowDialog()==DialogResult.OK){
				return dlg.Color;
			}
			return Color.Empty;
		}

		private Font
		FontPicker(Font inFont)
		{
			// Returns the dialog's own font on OK and null on cancel; the caller still owns
			// inFont.
			FontDialog dlg=new FontDialog();
			dlg.ShowEffects=false;
			dlg.Font=inFont;
			if(dlg.ShowDialog()==DialogResult.OK){
				return dlg.Font;
			}
			return null;
		}

/*
**********************************************************************
*** Windows Forms Designer が作成したコード部分
**********************************************************************
*/
		private System.ComponentModel.IContainer components=null;
		/// <summary>
		/// Disposes designer components only when disposing is true, then lets the base form
		/// dispose its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null)){
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.TABC = new System.Windows.Forms.TabControl();
			this.TP1 = new System.Windows.Forms.TabPage();
			this.G14 = new System.Windows.Forms.GroupBox();
			this.N142 = new System.Windows.Forms.NumericUpDown();
			this.L142 = new System.Windows.Forms.Label();
			this.N141 = new System.Windows.Forms.NumericUpDown();
			this.L141 = new System.Windows.Forms.Label();
			this.G13 = new System.Windows.Forms.GroupBox();
			this.L134 = new System.Windows.Forms.Label();
			this.L135 = new System.Windows.Forms.Label();
			this.N131 = new System.Windows.Forms.NumericUpDown();
			this.L138 = new System.Windows.Forms.Label();
			this.L137 = new System.Windows.Forms.Label();
			this.L136 = new System.Windows.Forms.Label();
			this.L133 = new System.Windows.Forms.Label();
			this.L132 = new System.Windows.Forms.Label();
			this.L131 = new System.Windows.Forms.Label();
			this.G12 = new System.Windows.Forms.GroupBox();
			this.L127 = new System.Windows.Forms.Label();
			this.L126 = new System.Windows.Forms.Label();
			this.L125 = new System.Windows.Forms.Label();
			this.L124 = new System.Windows.Forms.Label();
			this.L123 = new System.Windows.Forms.Label();
			this.L122 = new System.Windows.Forms.Label();
			this.L121 = new System.Windows.Forms.Label();
			this.G11 = new System.Windows.Forms.GroupBox();
			this.L112 = new System.Windows.Forms.Label();
			this.L117 = new System.Windows.Forms.Label();
			this.L116 = new System.Windows.Forms.Label();
			this.L115 = new System.Windows.Forms.Label();
			this.L114 = new System.Windows.Forms.Label();
			this.L113 = new System.Windows.Forms.Label();
			this.L111 = new System.Windows.Forms.Label();
			this.TP2 = new System.Windows.Forms.TabPage();
			this.G23 = new System.Windows.Forms.GroupBox();
			this.L2B = new System.Windows.Forms.Label();
			this.N27 = new System.Windows.Forms.NumericUpDown();
			this.L2A = new System.Windows.Forms.Label();
			this.N26 = new System.Windows.Forms.NumericUpDown();
			this.L29 = new System.Windows.Forms.Label();
			this.E22 = new System.Windows.Forms.TextBox();
			this.L28 = new System.Windows.Forms.Label();
			this.G22 = new System.Windows.Forms.GroupBox();
			this.E23 = new System.Windows.Forms.TextBox();
			this.N25 = new System.Windows.Forms.NumericUpDown();
			this.L27 = new System.Windows.Forms.Label();
			this.N24 = new System.Windows.Forms.NumericUpDown();
			this.L26 = new System.Windows.Forms.Label();
			this.E21 = new System.Windows.Forms.TextBox();
			this.L25 = new System.Windows.Forms.Label();
			this.G21 = new System.Windows.Forms.GroupBox();
			this.N2A = new System.Windows.Forms.NumericUpDown();
			this.N29 = new System.Windows.Forms.NumericUpDown();
			this.N28 = new System.Windows.Forms.NumericUpDown();
			this.L2D = new System.Windows.Forms.Label();
			this.L2C = new System.Windows.Forms.Label();
			this.N23 = new System.Windows.Forms.NumericUpDown();
			this.L24 = new System.Windows.Forms.Label();
			this.L20 = new System.Windows.Forms.Label();
			this.C26 = new System.Windows.Forms.CheckBox();
			this.C24 = new System.Windows.Forms.CheckBox();
			this.C23 = new System.Windows.Forms.CheckBox();
			this.C22 = new System.Windows.Forms.CheckBox();
			this.C21 = new System.Windows.Forms.CheckBox();
			this.N22 = new System.Windows.Forms.NumericUpDown();
			this.L23 = new System.Windows.Forms.Label();
			this.N21 = new System.Windows.Forms.NumericUpDown();
			this.L22 = new System.Windows.Forms.Label();
			this.CB21 = new System.Windows.Forms.ComboBox();
			this.L21 = new System.Windows.Forms.Label();
			this.C25 = new System.Windows.Forms.CheckBox();
			this.GB1 = new System.Windows.Forms.Button();
			this.GB2 = new System.Windows.Forms.Button();
			this.TABC.SuspendLayout();
			this.TP1.SuspendLayout();
			this.G14.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.N142)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.N141)).BeginInit();
			this.G13.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.N131)).BeginInit();
			this.G12.SuspendLayout();
			this.G11.SuspendLayout();
			this.TP2.SuspendLayout();
			this.G23.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.N27)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.N26)).BeginInit();
			this.G22.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.N25)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.N24)).BeginInit();
			this.G21.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.N2A)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.N29)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.N28)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.N23)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.N22)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.N21)).BeginInit();
			this.SuspendLayout();
			// 
			// TABC
			// 
			this.TABC.Controls.Add(this.TP1);
			this.TABC.Controls.Add(this.TP2);
			this.TABC.Dock = System.Windows.Forms.DockStyle.Top;
			this.TABC.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.TABC.ItemSize = new System.Drawing.Size(60, 25);
			this.TABC.Location = new System.Drawing.Point(0, 0);
			this.TABC.Name = "TABC";
			this.TABC.SelectedIndex = 0;
			this.TABC.Size = new System.Drawing.Size(374, 365);
			this.TABC.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
			this.TABC.TabIndex = 0;
			// 
			// TP1
			// 
			this.TP1.Controls.Add(this.G14);
			this.TP1.Controls.Add(this.G13);
			this.TP1.Controls.Add(this.G12);
			this.TP1.Controls.Add(this.G11);
			this.TP1.Location = new System.Drawing.Point(4, 29);
			this.TP1.Name = "TP1";
			this.TP1.Padding = new System.Windows.Forms.Padding(3);
			this.TP1.Size = new System.Drawing.Size(366, 332);
			this.TP1.TabIndex = 0;
			this.TP1.Text = "配色";
			this.TP1.UseVisualStyleBackColor = true;
			// 
			// G14
			// 
			this.G14.Controls.Add(this.N142);
			this.G14.Controls.Add(this.L142);
			this.G14.Controls.Add(this.N141);
			this.G14.Controls.Add(this.L141);
			this.G14.Location = new System.Drawing.Point(21, 249);
			this.G14.Name = "G14";
			this.G14.Size = new System.Drawing.Size(324, 43);
			this.G14.TabIndex = 3;
			this.G14.TabStop = false;
			this.G14.Text = "操作ウィンドウ";
			// 
			// N142
			// 
			this.N142.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.N142.Location = new System.Drawing.Point(265, 16);
			this.N142.Name = "N142";
			this.N142.Size = new System.Drawing.Size(45, 19);
			this.N142.TabIndex = 3;
			this.N142.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N142.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			// 
			// L142
			// 
			this.L142.AutoSize = true;
			this.L142.Location = new System.Drawing.Point(191, 20);
			this.L142.Name = "L142";
			this.L142.Size = new System.Drawing.Size(71, 12);
			this.L142.TabIndex = 2;
			this.L142.Text = "非アクティブ時";
			// 
			// N141
			// 
			this.N141.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.N141.Location = new System.Drawing.Point(134, 16);
			this.N141.Name = "N141";
			this.N141.Size = new System.Drawing.Size(45, 19);
			this.N141.TabIndex = 1;
			this.N141.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N141.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			// 
			// L141
			// 
			this.L141.AutoSize = true;
			this.L141.Location = new System.Drawing.Point(9, 20);
			this.L141.Name = "L141";
			this.L141.Size = new System.Drawing.Size(123, 12);
			this.L141.TabIndex = 0;
			this.L141.Text = "不透明度\u3000\u3000アクティブ時";
			// 
			// G13
			// 
			this.G13.Controls.Add(this.L134);
			this.G13.Controls.Add(this.L135);
			this.G13.Controls.Add(this.N131);
			this.G13.Controls.Add(this.L138);
			this.G13.Controls.Add(this.L137);
			this.G13.Controls.Add(this.L136);
			this.G13.Controls.Add(this.L133);
			this.G13.Controls.Add(this.L132);
			this.G13.Controls.Add(this.L131);
			this.G13.Location = new System.Drawing.Point(241, 18);
			this.G13.Name = "G13";
			this.G13.Size = new System.Drawing.Size(104, 225);
			this.G13.TabIndex = 2;
			this.G13.TabStop = false;
			this.G13.Text = "プレビュー";
			// 
			// L134
			// 
			this.L134.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L134.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L134.Location = new System.Drawing.Point(11, 106);
			this.L134.Name = "L134";
			this.L134.Size = new System.Drawing.Size(80, 23);
			this.L134.TabIndex = 3;
			this.L134.Text = "タスクバー";
			this.L134.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L134.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L135
			// 
			this.L135.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L135.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L135.Location = new System.Drawing.Point(11, 134);
			this.L135.Name = "L135";
			this.L135.Size = new System.Drawing.Size(80, 23);
			this.L135.TabIndex = 4;
			this.L135.Text = "元画背景";
			this.L135.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L135.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// N131
			// 
			this.N131.Increment = new decimal(new int[] {
            20,
            0,
            0,
            0});
			this.N131.Location = new System.Drawing.Point(44, 194);
			this.N131.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
			this.N131.Name = "N131";
			this.N131.Size = new System.Drawing.Size(45, 19);
			this.N131.TabIndex = 8;
			this.N131.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N131.Value = new decimal(new int[] {
            250,
            0,
            0,
            0});
			this.N131.ValueChanged += new System.EventHandler(this.OnCommandClick);
			// 
			// L138
			// 
			this.L138.AutoSize = true;
			this.L138.Location = new System.Drawing.Point(10, 198);
			this.L138.Name = "L138";
			this.L138.Size = new System.Drawing.Size(29, 12);
			this.L138.TabIndex = 7;
			this.L138.Text = "α値";
			// 
			// L137
			// 
			this.L137.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L137.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L137.Location = new System.Drawing.Point(52, 162);
			this.L137.Name = "L137";
			this.L137.Size = new System.Drawing.Size(38, 23);
			this.L137.TabIndex = 6;
			this.L137.Text = "不足";
			this.L137.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L137.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L136
			// 
			this.L136.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L136.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L136.Location = new System.Drawing.Point(11, 162);
			this.L136.Name = "L136";
			this.L136.Size = new System.Drawing.Size(38, 23);
			this.L136.TabIndex = 5;
			this.L136.Text = "超過";
			this.L136.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L136.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L133
			// 
			this.L133.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L133.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L133.Location = new System.Drawing.Point(11, 78);
			this.L133.Name = "L133";
			this.L133.Size = new System.Drawing.Size(80, 23);
			this.L133.TabIndex = 2;
			this.L133.Text = "マルチ枠";
			this.L133.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L133.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L132
			// 
			this.L132.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L132.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L132.Location = new System.Drawing.Point(11, 50);
			this.L132.Name = "L132";
			this.L132.Size = new System.Drawing.Size(80, 23);
			this.L132.TabIndex = 1;
			this.L132.Text = "マルチ外";
			this.L132.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L132.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L131
			// 
			this.L131.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L131.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L131.Location = new System.Drawing.Point(11, 22);
			this.L131.Name = "L131";
			this.L131.Size = new System.Drawing.Size(80, 23);
			this.L131.TabIndex = 0;
			this.L131.Text = "画面背景";
			this.L131.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L131.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// G12
			// 
			this.G12.Controls.Add(this.L127);
			this.G12.Controls.Add(this.L126);
			this.G12.Controls.Add(this.L125);
			this.G12.Controls.Add(this.L124);
			this.G12.Controls.Add(this.L123);
			this.G12.Controls.Add(this.L122);
			this.G12.Controls.Add(this.L121);
			this.G12.Location = new System.Drawing.Point(131, 18);
			this.G12.Name = "G12";
			this.G12.Size = new System.Drawing.Size(104, 225);
			this.G12.TabIndex = 1;
			this.G12.TabStop = false;
			this.G12.Text = "背景色";
			// 
			// L127
			// 
			this.L127.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L127.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L127.Location = new System.Drawing.Point(11, 190);
			this.L127.Name = "L127";
			this.L127.Size = new System.Drawing.Size(80, 23);
			this.L127.TabIndex = 6;
			this.L127.Text = "検索";
			this.L127.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L127.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L126
			// 
			this.L126.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L126.Location = new System.Drawing.Point(11, 162);
			this.L126.Name = "L126";
			this.L126.Size = new System.Drawing.Size(80, 23);
			this.L126.TabIndex = 5;
			this.L126.Text = "未確定";
			this.L126.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L126.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L125
			// 
			this.L125.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L125.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L125.Location = new System.Drawing.Point(11, 134);
			this.L125.Name = "L125";
			this.L125.Size = new System.Drawing.Size(80, 23);
			this.L125.TabIndex = 4;
			this.L125.Text = "未表示";
			this.L125.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L125.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L124
			// 
			this.L124.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L124.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L124.Location = new System.Drawing.Point(11, 106);
			this.L124.Name = "L124";
			this.L124.Size = new System.Drawing.Size(80, 23);
			this.L124.TabIndex = 3;
			this.L124.Text = "表示履歴";
			this.L124.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L124.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L123
			// 
			this.L123.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L123.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L123.Location = new System.Drawing.Point(11, 78);
			this.L123.Name = "L123";
			this.L123.Size = new System.Drawing.Size(80, 23);
			this.L123.TabIndex = 2;
			this.L123.Text = "グループ";
			this.L123.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L123.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L122
			// 
			this.L122.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L122.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L122.Location = new System.Drawing.Point(11, 50);
			this.L122.Name = "L122";
			this.L122.Size = new System.Drawing.Size(80, 23);
			this.L122.TabIndex = 1;
			this.L122.Text = "フォルダ";
			this.L122.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L122.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L121
			// 
			this.L121.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L121.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L121.Location = new System.Drawing.Point(11, 22);
			this.L121.Name = "L121";
			this.L121.Size = new System.Drawing.Size(80, 23);
			this.L121.TabIndex = 0;
			this.L121.Text = "ツリー";
			this.L121.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L121.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// G11
			// 
			this.G11.Controls.Add(this.L112);
			this.G11.Controls.Add(this.L117);
			this.G11.Controls.Add(this.L116);
			this.G11.Controls.Add(this.L115);
			this.G11.Controls.Add(this.L114);
			this.G11.Controls.Add(this.L113);
			this.G11.Controls.Add(this.L111);
			this.G11.Location = new System.Drawing.Point(21, 18);
			this.G11.Name = "G11";
			this.G11.Size = new System.Drawing.Size(104, 225);
			this.G11.TabIndex = 0;
			this.G11.TabStop = false;
			this.G11.Text = "前景色";
			// 
			// L112
			// 
			this.L112.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L112.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L112.Location = new System.Drawing.Point(11, 50);
			this.L112.Name = "L112";
			this.L112.Size = new System.Drawing.Size(80, 23);
			this.L112.TabIndex = 1;
			this.L112.Text = "フォルダ";
			this.L112.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L112.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L117
			// 
			this.L117.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L117.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L117.Location = new System.Drawing.Point(11, 190);
			this.L117.Name = "L117";
			this.L117.Size = new System.Drawing.Size(80, 23);
			this.L117.TabIndex = 6;
			this.L117.Text = "ドラッグ枠";
			this.L117.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L117.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L116
			// 
			this.L116.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L116.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L116.Location = new System.Drawing.Point(11, 162);
			this.L116.Name = "L116";
			this.L116.Size = new System.Drawing.Size(80, 23);
			this.L116.TabIndex = 5;
			this.L116.Text = "未確定";
			this.L116.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L116.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L115
			// 
			this.L115.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L115.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L115.Location = new System.Drawing.Point(11, 134);
			this.L115.Name = "L115";
			this.L115.Size = new System.Drawing.Size(80, 23);
			this.L115.TabIndex = 4;
			this.L115.Text = "未表示";
			this.L115.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L115.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L114
			// 
			this.L114.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L114.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L114.Location = new System.Drawing.Point(11, 106);
			this.L114.Name = "L114";
			this.L114.Size = new System.Drawing.Size(80, 23);
			this.L114.TabIndex = 3;
			this.L114.Text = "未登録";
			this.L114.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L114.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L113
			// 
			this.L113.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L113.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L113.Location = new System.Drawing.Point(11, 78);
			this.L113.Name = "L113";
			this.L113.Size = new System.Drawing.Size(80, 23);
			this.L113.TabIndex = 2;
			this.L113.Text = "行方不明";
			this.L113.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L113.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L111
			// 
			this.L111.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L111.ForeColor = System.Drawing.SystemColors.ControlText;
			this.L111.Location = new System.Drawing.Point(11, 22);
			this.L111.Name = "L111";
			this.L111.Size = new System.Drawing.Size(80, 23);
			this.L111.TabIndex = 0;
			this.L111.Text = "ノーマル";
			this.L111.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L111.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// TP2
			// 
			this.TP2.Controls.Add(this.G23);
			this.TP2.Controls.Add(this.G22);
			this.TP2.Controls.Add(this.G21);
			this.TP2.Location = new System.Drawing.Point(4, 29);
			this.TP2.Name = "TP2";
			this.TP2.Padding = new System.Windows.Forms.Padding(3);
			this.TP2.Size = new System.Drawing.Size(366, 332);
			this.TP2.TabIndex = 1;
			this.TP2.Text = "パラメータ";
			this.TP2.UseVisualStyleBackColor = true;
			// 
			// G23
			// 
			this.G23.Controls.Add(this.L2B);
			this.G23.Controls.Add(this.N27);
			this.G23.Controls.Add(this.L2A);
			this.G23.Controls.Add(this.N26);
			this.G23.Controls.Add(this.L29);
			this.G23.Controls.Add(this.E22);
			this.G23.Controls.Add(this.L28);
			this.G23.Location = new System.Drawing.Point(18, 253);
			this.G23.Name = "G23";
			this.G23.Size = new System.Drawing.Size(332, 67);
			this.G23.TabIndex = 2;
			this.G23.TabStop = false;
			this.G23.Text = "検索";
			// 
			// L2B
			// 
			this.L2B.AutoSize = true;
			this.L2B.Location = new System.Drawing.Point(280, 45);
			this.L2B.Name = "L2B";
			this.L2B.Size = new System.Drawing.Size(41, 12);
			this.L2B.TabIndex = 6;
			this.L2B.Text = "日以内";
			// 
			// N27
			// 
			this.N27.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.N27.Location = new System.Drawing.Point(232, 41);
			this.N27.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.N27.Name = "N27";
			this.N27.Size = new System.Drawing.Size(45, 19);
			this.N27.TabIndex = 2;
			this.N27.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N27.Value = new decimal(new int[] {
            365,
            0,
            0,
            0});
			// 
			// L2A
			// 
			this.L2A.AutoSize = true;
			this.L2A.Location = new System.Drawing.Point(174, 45);
			this.L2A.Name = "L2A";
			this.L2A.Size = new System.Drawing.Size(53, 12);
			this.L2A.TabIndex = 5;
			this.L2A.Text = "表示履歴";
			// 
			// N26
			// 
			this.N26.Location = new System.Drawing.Point(118, 41);
			this.N26.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
			this.N26.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
			this.N26.Name = "N26";
			this.N26.Size = new System.Drawing.Size(45, 19);
			this.N26.TabIndex = 1;
			this.N26.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N26.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// L29
			// 
			this.L29.AutoSize = true;
			this.L29.Location = new System.Drawing.Point(13, 45);
			this.L29.Name = "L29";
			this.L29.Size = new System.Drawing.Size(99, 12);
			this.L29.TabIndex = 4;
			this.L29.Text = "検索履歴の最大数";
			// 
			// E22
			// 
			this.E22.Font = new System.Drawing.Font("ＭＳ ゴシック", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.E22.Location = new System.Drawing.Point(147, 15);
			this.E22.MaxLength = 0;
			this.E22.Name = "E22";
			this.E22.Size = new System.Drawing.Size(100, 20);
			this.E22.TabIndex = 0;
			// 
			// L28
			// 
			this.L28.AutoSize = true;
			this.L28.Location = new System.Drawing.Point(13, 19);
			this.L28.Name = "L28";
			this.L28.Size = new System.Drawing.Size(130, 12);
			this.L28.TabIndex = 3;
			this.L28.Text = "暗黙の検索オプション\u3000\u3000@";
			// 
			// G22
			// 
			this.G22.Controls.Add(this.E23);
			this.G22.Controls.Add(this.N25);
			this.G22.Controls.Add(this.L27);
			this.G22.Controls.Add(this.N24);
			this.G22.Controls.Add(this.L26);
			this.G22.Controls.Add(this.E21);
			this.G22.Controls.Add(this.L25);
			this.G22.Location = new System.Drawing.Point(18, 180);
			this.G22.Name = "G22";
			this.G22.Size = new System.Drawing.Size(332, 67);
			this.G22.TabIndex = 1;
			this.G22.TabStop = false;
			this.G22.Text = "壁紙";
			// 
			// E23
			// 
			this.E23.Font = new System.Drawing.Font("ＭＳ ゴシック", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.E23.Location = new System.Drawing.Point(224, 14);
			this.E23.MaxLength = 0;
			this.E23.Name = "E23";
			this.E23.ReadOnly = true;
			this.E23.Size = new System.Drawing.Size(100, 20);
			this.E23.TabIndex = 1;
			// 
			// N25
			// 
			this.N25.Location = new System.Drawing.Point(236, 40);
			this.N25.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.N25.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.N25.Name = "N25";
			this.N25.Size = new System.Drawing.Size(45, 19);
			this.N25.TabIndex = 3;
			this.N25.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N25.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// L27
			// 
			this.L27.AutoSize = true;
			this.L27.Location = new System.Drawing.Point(215, 43);
			this.L27.Name = "L27";
			this.L27.Size = new System.Drawing.Size(17, 12);
			this.L27.TabIndex = 6;
			this.L27.Text = "縦";
			// 
			// N24
			// 
			this.N24.Location = new System.Drawing.Point(156, 40);
			this.N24.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.N24.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
			this.N24.Name = "N24";
			this.N24.Size = new System.Drawing.Size(45, 19);
			this.N24.TabIndex = 2;
			this.N24.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N24.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// L26
			// 
			this.L26.AutoSize = true;
			this.L26.Location = new System.Drawing.Point(13, 43);
			this.L26.Name = "L26";
			this.L26.Size = new System.Drawing.Size(139, 12);
			this.L26.TabIndex = 5;
			this.L26.Text = "リサイズの最大分割数\u3000\u3000横";
			// 
			// E21
			// 
			this.E21.Font = new System.Drawing.Font("ＭＳ ゴシック", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.E21.Location = new System.Drawing.Point(81, 14);
			this.E21.MaxLength = 0;
			this.E21.Name = "E21";
			this.E21.Size = new System.Drawing.Size(140, 20);
			this.E21.TabIndex = 0;
			// 
			// L25
			// 
			this.L25.AutoSize = true;
			this.L25.Location = new System.Drawing.Point(13, 19);
			this.L25.Name = "L25";
			this.L25.Size = new System.Drawing.Size(65, 12);
			this.L25.TabIndex = 4;
			this.L25.Text = "画像拡張子";
			// 
			// G21
			// 
			this.G21.Controls.Add(this.N2A);
			this.G21.Controls.Add(this.N29);
			this.G21.Controls.Add(this.N28);
			this.G21.Controls.Add(this.L2D);
			this.G21.Controls.Add(this.L2C);
			this.G21.Controls.Add(this.N23);
			this.G21.Controls.Add(this.L24);
			this.G21.Controls.Add(this.L20);
			this.G21.Controls.Add(this.C26);
			this.G21.Controls.Add(this.C24);
			this.G21.Controls.Add(this.C23);
			this.G21.Controls.Add(this.C22);
			this.G21.Controls.Add(this.C21);
			this.G21.Controls.Add(this.N22);
			this.G21.Controls.Add(this.L23);
			this.G21.Controls.Add(this.N21);
			this.G21.Controls.Add(this.L22);
			this.G21.Controls.Add(this.CB21);
			this.G21.Controls.Add(this.L21);
			this.G21.Controls.Add(this.C25);
			this.G21.Location = new System.Drawing.Point(18, 9);
			this.G21.Name = "G21";
			this.G21.Size = new System.Drawing.Size(332, 166);
			this.G21.TabIndex = 0;
			this.G21.TabStop = false;
			this.G21.Text = "ツリー＆リスト";
			// 
			// N2A
			// 
			this.N2A.Location = new System.Drawing.Point(282, 138);
			this.N2A.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
			this.N2A.Minimum = new decimal(new int[] {
            6,
            0,
            0,
            0});
			this.N2A.Name = "N2A";
			this.N2A.Size = new System.Drawing.Size(45, 19);
			this.N2A.TabIndex = 13;
			this.N2A.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N2A.Value = new decimal(new int[] {
            9,
            0,
            0,
            0});
			// 
			// N29
			// 
			this.N29.Location = new System.Drawing.Point(229, 138);
			this.N29.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
			this.N29.Minimum = new decimal(new int[] {
            6,
            0,
            0,
            0});
			this.N29.Name = "N29";
			this.N29.Size = new System.Drawing.Size(45, 19);
			this.N29.TabIndex = 12;
			this.N29.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N29.Value = new decimal(new int[] {
            9,
            0,
            0,
            0});
			// 
			// N28
			// 
			this.N28.Location = new System.Drawing.Point(176, 138);
			this.N28.Maximum = new decimal(new int[] {
            16,
            0,
            0,
            0});
			this.N28.Minimum = new decimal(new int[] {
            6,
            0,
            0,
            0});
			this.N28.Name = "N28";
			this.N28.Size = new System.Drawing.Size(45, 19);
			this.N28.TabIndex = 11;
			this.N28.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N28.Value = new decimal(new int[] {
            9,
            0,
            0,
            0});
			// 
			// L2D
			// 
			this.L2D.BackColor = System.Drawing.Color.White;
			this.L2D.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.L2D.Location = new System.Drawing.Point(56, 137);
			this.L2D.Name = "L2D";
			this.L2D.Size = new System.Drawing.Size(112, 20);
			this.L2D.TabIndex = 10;
			this.L2D.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.L2D.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// L2C
			// 
			this.L2C.AutoSize = true;
			this.L2C.Location = new System.Drawing.Point(14, 141);
			this.L2C.Name = "L2C";
			this.L2C.Size = new System.Drawing.Size(38, 12);
			this.L2C.TabIndex = 17;
			this.L2C.Text = "フォント";
			// 
			// N23
			// 
			this.N23.Location = new System.Drawing.Point(282, 112);
			this.N23.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
			this.N23.Minimum = new decimal(new int[] {
            15,
            0,
            0,
            0});
			this.N23.Name = "N23";
			this.N23.Size = new System.Drawing.Size(45, 19);
			this.N23.TabIndex = 9;
			this.N23.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N23.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
			// 
			// L24
			// 
			this.L24.AutoSize = true;
			this.L24.Location = new System.Drawing.Point(225, 115);
			this.L24.Name = "L24";
			this.L24.Size = new System.Drawing.Size(57, 12);
			this.L24.TabIndex = 19;
			this.L24.Text = "キャプション";
			// 
			// L20
			// 
			this.L20.AutoSize = true;
			this.L20.Location = new System.Drawing.Point(14, 20);
			this.L20.Name = "L20";
			this.L20.Size = new System.Drawing.Size(83, 12);
			this.L20.TabIndex = 14;
			this.L20.Text = "ツールチップ表示";
			// 
			// C26
			// 
			this.C26.AutoSize = true;
			this.C26.Location = new System.Drawing.Point(16, 64);
			this.C26.Name = "C26";
			this.C26.Size = new System.Drawing.Size(224, 16);
			this.C26.TabIndex = 5;
			this.C26.Text = "移動/コピー後に元のフォルダツリーに留まる";
			this.C26.UseVisualStyleBackColor = true;
			// 
			// C24
			// 
			this.C24.AutoSize = true;
			this.C24.Location = new System.Drawing.Point(274, 19);
			this.C24.Name = "C24";
			this.C24.Size = new System.Drawing.Size(48, 16);
			this.C24.TabIndex = 3;
			this.C24.Text = "合成";
			this.C24.UseVisualStyleBackColor = true;
			// 
			// C23
			// 
			this.C23.AutoSize = true;
			this.C23.Location = new System.Drawing.Point(208, 19);
			this.C23.Name = "C23";
			this.C23.Size = new System.Drawing.Size(62, 16);
			this.C23.TabIndex = 2;
			this.C23.Text = "グループ";
			this.C23.UseVisualStyleBackColor = true;
			// 
			// C22
			// 
			this.C22.AutoSize = true;
			this.C22.Location = new System.Drawing.Point(155, 19);
			this.C22.Name = "C22";
			this.C22.Size = new System.Drawing.Size(48, 16);
			this.C22.TabIndex = 1;
			this.C22.Text = "操作";
			this.C22.UseVisualStyleBackColor = true;
			// 
			// C21
			// 
			this.C21.AutoSize = true;
			this.C21.Location = new System.Drawing.Point(100, 19);
			this.C21.Name = "C21";
			this.C21.Size = new System.Drawing.Size(50, 16);
			this.C21.TabIndex = 0;
			this.C21.Text = "メイン";
			this.C21.UseVisualStyleBackColor = true;
			// 
			// N22
			// 
			this.N22.Increment = new decimal(new int[] {
            8,
            0,
            0,
            0});
			this.N22.Location = new System.Drawing.Point(175, 112);
			this.N22.Maximum = new decimal(new int[] {
            256,
            0,
            0,
            0});
			this.N22.Minimum = new decimal(new int[] {
            80,
            0,
            0,
            0});
			this.N22.Name = "N22";
			this.N22.Size = new System.Drawing.Size(45, 19);
			this.N22.TabIndex = 8;
			this.N22.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.N22.Value = new decimal(new int[] {
            80,
            0,
            0,
            0});
			// 
			// L23
			// 
			this.L23.AutoSize = true;
			this.L23.Location = new System.Drawing.Point(118, 115);
			this.L23.Name = "L23";
			this.L23.Size = new System.Drawing.Size(54, 12);
			this.L23.TabIndex = 18;
			this.L23.Text = "サムネイル";
			// 
			// N21
			// 
			this.N21.Location = new System.Drawing.Point(67, 112);
			this.N21.Name = "N21";
			this.N21.Size = new System.Drawing.Size(45, 19);
			this.N21.TabIndex = 7;
			this.N21.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// L22
			// 
			this.L22.AutoSize = true;
			this.L22.Location = new System.Drawing.Point(14, 115);
			this.L22.Name = "L22";
			this.L22.Size = new System.Drawing.Size(50, 12);
			this.L22.TabIndex = 16;
			this.L22.Text = "インデント";
			// 
			// CB21
			// 
			this.CB21.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CB21.FormattingEnabled = true;
			this.CB21.Items.AddRange(new object[] {
            "移動",
            "コピー",
            "メニュー"});
			this.CB21.Location = new System.Drawing.Point(246, 83);
			this.CB21.Name = "CB21";
			this.CB21.Size = new System.Drawing.Size(70, 20);
			this.CB21.TabIndex = 6;
			// 
			// L21
			// 
			this.L21.AutoSize = true;
			this.L21.Location = new System.Drawing.Point(13, 88);
			this.L21.Name = "L21";
			this.L21.Size = new System.Drawing.Size(223, 12);
			this.L21.TabIndex = 15;
			this.L21.Text = "外部から壁紙をドラッグ＆ドロップした時の処理";
			// 
			// C25
			// 
			this.C25.AutoSize = true;
			this.C25.Location = new System.Drawing.Point(16, 41);
			this.C25.Name = "C25";
			this.C25.Size = new System.Drawing.Size(239, 16);
			this.C25.TabIndex = 4;
			this.C25.Text = "起動時に前回のツリーの開閉状態を再現する";
			this.C25.UseVisualStyleBackColor = true;
			// 
			// GB1
			// 
			this.GB1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.GB1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.GB1.Location = new System.Drawing.Point(213, 372);
			this.GB1.Name = "GB1";
			this.GB1.Size = new System.Drawing.Size(75, 23);
			this.GB1.TabIndex = 1;
			this.GB1.Text = "設定";
			this.GB1.UseVisualStyleBackColor = true;
			this.GB1.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// GB2
			// 
			this.GB2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.GB2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.GB2.Location = new System.Drawing.Point(290, 372);
			this.GB2.Name = "GB2";
			this.GB2.Size = new System.Drawing.Size(75, 23);
			this.GB2.TabIndex = 2;
			this.GB2.Text = "中止";
			this.GB2.UseVisualStyleBackColor = true;
			this.GB2.Click += new System.EventHandler(this.OnCommandClick);
			// 
			// OptionWindow
			// 
			this.AcceptButton = this.GB1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.GB2;
			this.ClientSize = new System.Drawing.Size(374, 401);
			this.Controls.Add(this.GB2);
			this.Controls.Add(this.TABC);
			this.Controls.Add(this.GB1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionWindow";
			this.ShowIcon = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "オプション設定";
			this.TABC.ResumeLayout(false);
			this.TP1.ResumeLayout(false);
			this.G14.ResumeLayout(false);
			this.G14.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.N142)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.N141)).EndInit();
			this.G13.ResumeLayout(false);
			this.G13.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.N131)).EndInit();
			this.G12.ResumeLayout(false);
			this.G11.ResumeLayout(false);
			this.TP2.ResumeLayout(false);
			this.G23.ResumeLayout(false);
			this.G23.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.N27)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.N26)).EndInit();
			this.G22.ResumeLayout(false);
			this.G22.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.N25)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.N24)).EndInit();
			this.G21.ResumeLayout(false);
			this.G21.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.N2A)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.N29)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.N28)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.N23)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.N22)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.N21)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Controls built and placed by InitializeComponent. Renaming one means updating its Name
		/// string and any case label or prefix test in OnCommandClick that matches it.
		/// </summary>
		private System.Windows.Forms.TabControl TABC;
		private System.Windows.Forms.TabPage TP1;
		private System.Windows.Forms.TabPage TP2;
		private System.Windows.Forms.GroupBox G13;
		private System.Windows.Forms.Label L137;
		private System.Windows.Forms.Label L136;
		private System.Windows.Forms.Label L133;
		private System.Windows.Forms.Label L132;
		private System.Windows.Forms.Label L131;
		private System.Windows.Forms.Label L135;
		private System.Windows.Forms.GroupBox G12;
		private System.Windows.Forms.Label L127;
		private System.Windows.Forms.Label L126;
		private System.Windows.Forms.Label L125;
		private System.Windows.Forms.Label L124;
		private System.Windows.Forms.Label L123;
		private System.Windows.Forms.Label L122;
		private System.Windows.Forms.Label L121;
		private System.Windows.Forms.GroupBox G11;
		private System.Windows.Forms.Label L117;
		private System.Windows.Forms.Label L112;
		private System.Windows.Forms.Label L116;
		private System.Windows.Forms.Label L115;
		private System.Windows.Forms.Label L114;
		private System.Windows.Forms.Label L113;
		private System.Windows.Forms.Label L111;
		private System.Windows.Forms.NumericUpDown N131;
		private System.Windows.Forms.Label L138;
		private System.Windows.Forms.Button GB1;
		private System.Windows.Forms.Button GB2;
		private System.Windows.Forms.GroupBox G21;
		private System.Windows.Forms.NumericUpDown N21;
		private System.Windows.Forms.Label L22;
		private System.Windows.Forms.ComboBox CB21;
		private System.Windows.Forms.Label L21;
		private System.Windows.Forms.CheckBox C25;
		private System.Windows.Forms.NumericUpDown N22;
		private System.Windows.Forms.Label L23;
		private System.Windows.Forms.GroupBox G22;
		private System.Windows.Forms.NumericUpDown N24;
		private System.Windows.Forms.Label L26;
		private System.Windows.Forms.TextBox E21;
		private System.Windows.Forms.Label L25;
		private System.Windows.Forms.NumericUpDown N25;
		private System.Windows.Forms.Label L27;
		private System.Windows.Forms.GroupBox G23;
		private System.Windows.Forms.NumericUpDown N26;
		private System.Windows.Forms.Label L29;
		private System.Windows.Forms.TextBox E22;
		private System.Windows.Forms.Label L28;
		private System.Windows.Forms.CheckBox C24;
		private System.Windows.Forms.CheckBox C23;
		private System.Windows.Forms.CheckBox C22;
		private System.Windows.Forms.CheckBox C21;
		private System.Windows.Forms.CheckBox C26;
		private System.Windows.Forms.GroupBox G14;
		private System.Windows.Forms.NumericUpDown N142;
		private System.Windows.Forms.Label L142;
		private System.Windows.Forms.NumericUpDown N141;
		private System.Windows.Forms.Label L141;
		private System.Windows.Forms.Label L20;
		private System.Windows.Forms.NumericUpDown N23;
		private System.Windows.Forms.Label L24;
		private System.Windows.Forms.Label L2B;
		private System.Windows.Forms.NumericUpDown N27;
		private System.Windows.Forms.Label L2A;
		private System.Windows.Forms.TextBox E23;
		private System.Windows.Forms.Label L134;
		private System.Windows.Forms.Label L2D;
		private System.Windows.Forms.Label L2C;
		private System.Windows.Forms.NumericUpDown N2A;
		private System.Windows.Forms.NumericUpDown N29;
		private System.Windows.Forms.NumericUpDown N28;
	}
}
