/*
 * Shows an owner-drawn tooltip made of stacked text blocks in normal or bold type. ShowToolTip
 * passes the blocks to Prepare, which measures each one, stores its rectangle in the block and
 * records the window size. The Popup handler then applies that size, and the Draw handler paints
 * each block at its rectangle. Calls are ignored while disabled or while the owner's form is not
 * the active form.
 */
namespace WPS
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class ToolTipEx : ToolTip
	{
		private readonly Control mother;
		private bool enable;
		private Rectangle rScreen;
		private StringFormat format;
		private Font nFont;
		private Font bFont;
		private Size winSize;
		private ToolTipExContent[] contents;

		private const int MARGIN = 6;
		private const int SPACE = 3;

		public ToolTipEx(Control inCont)
		: base()
		{
			mother = inCont;
			enable = true;
			MyFont = Utility.GetFont9(inCont.Font);

			//全ディスプレイの外部矩形を計算する
			rScreen = new Rectangle(0,0,0,0);
			foreach (Screen s in Screen.AllScreens) rScreen = Rectangle.Union(rScreen,s.Bounds);

			//文字描画時のフォーマット
			format = new StringFormat();
			format.Alignment = StringAlignment.Near;
			format.LineAlignment = StringAlignment.Near;
			format.Trimming = StringTrimming.None;

			OwnerDraw = true;
			Popup += new PopupEventHandler(OnPopup);
			Draw += new DrawToolTipEventHandler(OnDraw);
		}

		private void OnPopup(object sender,PopupEventArgs e)
		{
			e.ToolTipSize = winSize;
		}

		private void OnDraw(object sender,DrawToolTipEventArgs e)
		{
			e.DrawBackground();
			e.DrawBorder();
			if (contents != null)
			{
				//文字を描画する
				foreach (ToolTipExContent c in contents)
				{
					if (c.text.Length > 0)
					{
						Font f = (c.type == ToolTipExContentType.Text) ? nFont : bFont;
						using (SolidBrush b = new SolidBrush(Color.Black))
						{
							e.Graphics.DrawString(c.text,f,b,c.rect,format);
						}
					}
				}
			}
		}

		private void Prepare(Point inP,ToolTipExContent[] inContents)
		{
			contents = inContents;
			int my = MARGIN;
			int mx = 0;
			//描画幅と高さを計算
			using (Graphics g = mother.CreateGraphics())
			{
				foreach (ToolTipExContent c in contents)
				{
					if (c.text.Length > 0)
					{
						// Blocks wrap at Preference.tooltip_width, and a Text block after the
						// first gets SPACE above it. For a bold block 15 high followed by a Text
						// block 14 high, the blocks sit at y 6 and 24 and the height is
						// 6+15+3+14+6 = 44.
						SizeF s = g.MeasureString(c.text,(c.type == ToolTipExContentType.Text) ? nFont : bFont,Preference.tooltip_width,format);
						if (my > MARGIN && c.type == ToolTipExContentType.Text) my += SPACE;
						c.rect = new Rectangle(MARGIN,my,(int)s.Width + 1,(int)s.Height + 1);
						if (c.rect.Width > mx) mx = c.rect.Width;
						my += c.rect.Height;
					}
				}
				//4辺にマージンをつける
				my += MARGIN;
				mx += MARGIN * 2;

				winSize = new Size(mx,my);
			}

			//表示位置を計算し、表示させる
			//初期位置
			int px = inP.X + Preference.tooltip_offx;
			// The tooltip is placed above the point. If its right edge passes the right of all
			// screens it moves left by the excess, so 2000 against 1920 moves it 80 left, and if
			// it rises above the top it moves down.
			int py = inP.Y - Preference.tooltip_offy - my;
			//親モニター内のみ表示させる。
			Point pp = mother.PointToScreen(new Point(px + mx,py));
			if (pp.X > rScreen.Right)
			{
				//x座標が画面より大ならば、座標をずらす
				px -= pp.X - rScreen.Right;
			}
			if (pp.Y < rScreen.Top)
			{
				//y座標が画面より上ならば、座標をずらす
				py += rScreen.Top - pp.Y;
			}
			Show("X",mother,px,py);
		}

		public void ShowToolTip(Point inP,ToolTipExContent[] inContents)
		{
			if (Enable)
			{
				// 非アクティブなフォームは呼び出し禁止。
				if (mother.TopLevelControl != Form.ActiveForm) return;
				// Null contents hides any shown tooltip instead of drawing an empty one.
				if (inContents == null)
				{
					HideToolTip();
				}
				else
				{
					Prepare(inP,inContents);
				}
			}
		}

		public void HideToolTip()
		{
			if (Enable)
			{
				// 非アクティブなフォームは呼び出し禁止。
				if(mother.TopLevelControl != Form.ActiveForm) return;
				if (Active) Hide(mother);
			}
		}


		public Font MyFont
		{
			get
			{
				return nFont;
			}
			set
			{
				nFont = value;
				// The bold font used for non-Text blocks is always derived from the normal font.
				bFont = new Font(nFont,FontStyle.Bold);
			}
		}

		public bool Enable
		{
			get
			{
				return enable;
			}
			set
			{
				enable = value;
			}
		}

	}

	public class ToolTipExContent
	{
		public ToolTipExContentType type;
		public string text;
		public Rectangle rect;
		public ToolTipExContent(ToolTipExContentType inType,string inText)
		{
			type = inType;
			// The text is trimmed, so a whitespace-only block is skipped by both measuring and
			// drawing.
			text = inText.Trim();
		}
	}
}
