/*
 * Builds toolbar and menu items with a common look and wiring, plus hosted controls whose width or
 * key handling is adjusted. Each Add method creates an item through a matching private factory,
 * appends it to the given ToolStrip and returns it so the caller can keep a reference. Most
 * factories give the item a 2-pixel right margin, store the CommandType in Tag and take the
 * tooltip from Constants.GetMenuTitle, so one handler can read Tag to tell which command fired.
 * The Ex subclasses size themselves from the toolbar's leftover width, and the menu item subclass
 * limits context-menu shortcuts to the control that owns the menu.
 */
namespace WPS
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Drawing;

	public class ToolStripTool
	{
		public static ToolStripButton AddButton(ToolStrip mTS,CommandType type,IconType24 icon,EventHandler xevent)
		{
			ToolStripButton mButton;
			// The assignment inside Add keeps the new button so it can be returned, and the enum
			// icon is cast to an index into the owning strip's ImageList.
			mTS.Items.Add(mButton = NewToolStripButton(type,(int)icon,xevent));
			return mButton;
		}

		public static ToolStripButton AddButton(ToolStrip mTS,CommandType type,IconType16 icon,EventHandler xevent)
		{
			ToolStripButton mButton;
			mTS.Items.Add(mButton = NewToolStripButton(type,(int)icon,xevent));
			return mButton;
		}

		public static ToolStripButton AddButton(ToolStrip mTS,CommandType type,string text,bool b,EventHandler xevent)
		{
			ToolStripButton mButton;
			mTS.Items.Add(mButton = NewToolStripButton(type,text,b,xevent));
			return mButton;
		}

		public static ToolStripSplitButton AddSplitButton(ToolStrip mTS,CommandType type,IconType24 icon,ContextMenuStrip menu,EventHandler xevent)
		{
			ToolStripSplitButton mButton;
			mTS.Items.Add(mButton = NewToolStripSplitButton(type,icon,menu,xevent));
			return mButton;
		}

		public static ToolStripTextBox AddTextBox(ToolStrip mTS,CommandType type,int width,EventHandler xevent)
		{
			ToolStripTextBox mBox;
			mTS.Items.Add(mBox = NewToolStripTextBox(type,width,xevent));
			return mBox;
		}

		public static ToolStripTextBoxEx AddTextBoxEx(ToolStrip mTS,CommandType type,int width,EventHandler xevent)
		{
			ToolStripTextBoxEx mBox;
			mTS.Items.Add(mBox = NewToolStripTextBoxEx(type,width,xevent));
			return mBox;
		}

		public static ToolStripComboBox AddComboBox(ToolStrip mTS,CommandType type,string[] items,int width,EventHandler xevent)
		{
			ToolStripComboBox mBox;
			mTS.Items.Add(mBox = NewToolStripComboBox(type,items,width,xevent));
			return mBox;
		}

		public static ToolStripComboBox AddComboBox2(ToolStrip mTS,CommandType type,int width,EventHandler xevent)
		{
			ToolStripComboBox mBox;
			mTS.Items.Add(mBox = NewToolStripComboBox2(type,width,xevent));
			return mBox;
		}

		public static ToolStripComboBoxEx AddComboBox3(ToolStrip mTS,CommandType type,int width,EventHandler xevent)
		{
			ToolStripComboBoxEx mBox;
			mTS.Items.Add(mBox = NewToolStripComboBox3(type,width,xevent));
			return mBox;
		}

		public static ToolStripDropDownButton AddDropDownButton(ToolStrip mTS,CommandType type,IconType24 icon,string tip,ToolStripItem[] items)
		{
			ToolStripDropDownButton mButton;
			mTS.Items.Add(mButton = NewToolStripDropDownButton(type,(int)icon,tip,items));
			return mButton;
		}

		public static ToolStripDropDownButton AddDropDownButton(ToolStrip mTS,CommandType type,IconType16 icon,string tip,ToolStripItem[] items)
		{
			ToolStripDropDownButton mButton;
			mTS.Items.Add(mButton = NewToolStripDropDownButton(type,(int)icon,tip,items));
			return mButton;
		}

		public static ToolStripNumericUpDown AddNumericUpDown(ToolStrip mTS,CommandType type,int width,int max,int min,int step,int val,EventHandler xevent)
		{
			ToolStripNumericUpDown mBox;
			mTS.Items.Add(mBox = NewToolStripNumericUpDown(type,width,max,min,step,val,xevent));
			return mBox;
		}

		public static ToolStripLabel AddLabel(ToolStrip mTS,string text,string tip)
		{
			ToolStripLabel mLabel;
			mTS.Items.Add(mLabel = NewToolStripLabel(text,tip));
			return mLabel;
		}

		public static void AddSeparator(ToolStrip mTS)
		{
			mTS.Items.Add(NewToolStripSeparator());
		}

		private static ToolStripButton NewToolStripButton(CommandType type,int icon,EventHandler xevent)
		{
			ToolStripButton mButton = new ToolStripButton();
			mButton.Margin = new Padding(0,0,2,0);
			mButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			mButton.Tag = type;
			mButton.ImageIndex = icon;
			mButton.ToolTipText = Constants.GetMenuTitle(type);
			mButton.Click += xevent;
			return mButton;
		}

		/// <summary>
		/// This text-only variant works as a toggle: b chooses the starting background, and the
		/// caller can show a later state by assigning ToggleButtonColor(state) again.
		/// </summary>
		private static ToolStripButton NewToolStripButton(CommandType type,string text,bool b,EventHandler xevent)
		{
			ToolStripButton mButton = new ToolStripButton();
			mButton.Margin = new Padding(0,0,2,0);
			mButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
			mButton.Text = text;
			mButton.Tag = type;
			mButton.ToolTipText = Constants.GetMenuTitle(type);
			mButton.BackColor = ToggleButtonColor(b);
			mButton.Click += xevent;
			return mButton;
		}

		/// <summary>
		/// Silver marks the on state, and off falls back to the default control background so the
		/// button looks untoggled.
		/// </summary>
		public static Color ToggleButtonColor(bool b)
		{
			return b ? Color.Silver : Control.DefaultBackColor;
		}

		/// <summary>
		/// A click on the main part runs xevent through ButtonClick, while the arrow opens the
		/// given context menu as the drop-down.
		/// </summary>
		private static ToolStripSplitButton NewToolStripSplitButton(CommandType type,IconType24 icon,ContextMenuStrip menu,EventHandler xevent)
		{
			ToolStripSplitButton mButton = new ToolStripSplitButton();
			mButton.Margin = new Padding(0,0,2,0);
			mButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			mButton.Tag = type;
			mButton.ToolTipText = Constants.GetMenuTitle(type);
			mButton.ImageIndex = (int)icon;
			mButton.ButtonClick += xevent;
			mButton.DropDown = menu;
			return mButton;
		}

		private static ToolStripLabel NewToolStripLabel(string text,string tip)
		{
			ToolStripLabel mLabel = new ToolStripLabel(text);
			mLabel.DisplayStyle = ToolStripItemDisplayStyle.Text;
			mLabel.ToolTipText = tip;
			return mLabel;
		}

		private static ToolStripTextBox NewToolStripTextBox(CommandType type,int width,EventHandler xevent)
		{
			ToolStripTextBox mBox = new ToolStripTextBox();
			// AutoSize is turned off so the Width set below stays fixed instead of following the
			// content.
			mBox.AutoSize = false;
			mBox.Margin = new Padding(0,0,2,0);
			mBox.ToolTipText = Constants.GetMenuTitle(type);
			mBox.Width = width;
			mBox.Control.MinimumSize = new Size(width,0); // Mono は AutoSize = false でも中のコントロールの幅で並べる
			mBox.Tag = type;
			// A null handler is allowed and leaves the box without a TextChanged subscriber.
			if (xevent != null) mBox.TextChanged += xevent;
			return mBox;
		}

		private static ToolStripTextBoxEx NewToolStripTextBoxEx(CommandType type,int width,EventHandler xevent)
		{
			ToolStripTextBoxEx mBox = new ToolStripTextBoxEx();
			// AutoSize stays on because ToolStripTextBoxEx.GetPreferredSize works out the width
			// from the free space, and width only becomes its upper limit.
			mBox.AutoSize = true;
			mBox.Margin = new Padding(0,0,2,0);
			mBox.ToolTipText = Constants.GetMenuTitle(type);
			mBox.MaxWidth = width;
			mBox.Tag = type;
			if (xevent != null) mBox.TextChanged += xevent;
			return mBox;
		}

		private static ToolStripComboBox NewToolStripComboBox(CommandType type,string[] items,int width,EventHandler xevent)
		{
			ToolStripComboBox mBox = new ToolStripComboBox();
			// DropDownList makes the box selection-only, the handler fires on
			// SelectedIndexChanged, and items may be null for a box that is filled later.
			mBox.DropDownStyle = ComboBoxStyle.DropDownList;
			mBox.AutoSize = false;
			mBox.Margin = new Padding(0,0,2,0);
			mBox.Width = width;
			mBox.Tag = type;
			mBox.ToolTipText = Constants.GetMenuTitle(type);
			if (items != null) mBox.Items.AddRange(items);
			mBox.SelectedIndexChanged += xevent;
			return mBox;
		}

		private static ToolStripComboBox NewToolStripComboBox2(CommandType type,int width,EventHandler xevent)
		{
			ToolStripComboBox mBox = new ToolStripComboBox();
			mBox.DropDownStyle = ComboBoxStyle.DropDown;
			mBox.AutoSize = false;
			mBox.Margin = new Padding(0,0,2,0);
			mBox.Width = width;
			mBox.Tag = type;
			mBox.ToolTipText = Constants.GetMenuTitle(type);
			mBox.SelectedIndexChanged += xevent;
			// Marking the wheel event handled keeps the mouse wheel from changing the selection
			// while the pointer is over the box.
			mBox.ComboBox.MouseWheel += (s,e) => { var h = e as HandledMouseEventArgs; h.Handled = true; };
			return mBox;
		}

		private static ToolStripComboBoxEx NewToolStripComboBox3(CommandType type,int width,EventHandler xevent)
		{
			var mBox = new ToolStripComboBoxEx();
			mBox.DropDownStyle = ComboBoxStyle.DropDown;
			mBox.AutoSize = true;
			mBox.Margin = new Padding(0,0,2,0);
			mBox.MaxWidth = width;
			mBox.Tag = type;
			mBox.ToolTipText = Constants.GetMenuTitle(type);
			mBox.SelectedIndexChanged += xevent;
			// The wheel is suppressed the same way as in NewToolStripComboBox2, and AutoSize stays
			// on so ToolStripComboBoxEx can size itself.
			mBox.ComboBox.MouseWheel += (s,e) => { var h = e as HandledMouseEventArgs; h.Handled = true; };
			return mBox;
		}

		private static ToolStripDropDownButton NewToolStripDropDownButton(CommandType type,int icon,string tip,ToolStripItem[] items)
		{
			var mButton = new ToolStripDropDownButton();
			mButton.Margin = new Padding(0,0,2,0);
			mButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			mButton.Tag = type;
			mButton.ImageIndex = icon;
			// A non-empty tip wins, and a null or empty tip falls back to the command's menu
			// title.
			mButton.ToolTipText = (tip != null && tip.Length > 0) ? tip : Constants.GetMenuTitle(type);
			if (items != null) mButton.DropDownItems.AddRange(items);
			return mButton;
		}

		/// <summary>
		/// This text-style drop-down button comes with no text and no items, so the caller must set
		/// Text and fill DropDownItems.
		/// </summary>
		public static ToolStripDropDownButton NewToolStripDropDownButton(CommandType type)
		{
			var mButton = new ToolStripDropDownButton();
			mButton.Margin = new Padding(0,0,2,0);
			mButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
			mButton.Tag = type;
			mButton.ToolTipText = Constants.GetMenuTitle(type);
			return mButton;
		}

		private static ToolStripNumericUpDown NewToolStripNumericUpDown(CommandType type,int width,int max,int min,int step,int val,EventHandler xevent)
		{
			ToolStripNumericUpDown mBox = new ToolStripNumericUpDown();
			mBox.AutoSize = false;
			mBox.NumericUpDown.TextAlign = HorizontalAlignment.Center;
			mBox.Width = width;
			mBox.Control.MinimumSize = new Size(width,0); // Mono は AutoSize = false でも中のコントロールの幅で並べる
			mBox.Margin = new Padding(0,0,2,0);
			// The range is set before Value because NumericUpDown rejects a Value outside
			// Minimum..Maximum: with the default range 0..100, setting val 300 first would throw,
			// but after Maximum = 500 it is accepted.
			mBox.Maximum = max;
			mBox.Minimum = min;
			mBox.Increment = step;
			mBox.Value = val;
			mBox.Tag = type;
			mBox.ToolTipText = Constants.GetMenuTitle(type);
			mBox.ValueChanged += xevent;
			return mBox;
		}

		public static ToolStripSeparator NewToolStripSeparator()
		{
			return new ToolStripSeparator();
		}

		public static ToolStripMenuItem NewToolStripMenuItem(string name)
		{
			ToolStripMenuItem mMenu = new System.Windows.Forms.ToolStripMenuItem();
			mMenu.Text = Escape(name);
			return mMenu;
		}

		public static ToolStripMenuItem NewToolStripMenuItem(CommandType type,Keys keys,EventHandler xevent)
		{
			// ToolStripMenuItemEx is used only for these command items, the only ones given
			// shortcut keys here, so their shortcuts in a context menu respond only when focus is
			// in the control that owns that menu.
			ToolStripMenuItem mMenu = new ToolStripMenuItemEx();
			mMenu.Text = Escape(Constants.GetMenuTitle(type));
			mMenu.ToolTipText = string.Empty;
			mMenu.ShortcutKeys = keys;
			mMenu.Tag = type;
			if (xevent != null) mMenu.Click += xevent;
			return mMenu;
		}

		public static ToolStripMenuItem NewToolStripMenuItem(CommandType type,EventHandler xevent)
		{
			return NewToolStripMenuItem(type,Keys.None,xevent);
		}

		public static ToolStripMenuItem NewToolStripMenuItem(PaperGroup pg,EventHandler xevent)
		{
			ToolStripMenuItem mMenu = new ToolStripMenuItem();
			// Tag holds the whole PaperGroup, so the click handler gets it back from the sender.
			mMenu.Text = Escape(pg.title);
			mMenu.ToolTipText = string.Empty;
			mMenu.Tag = pg;
			if (xevent != null) mMenu.Click += xevent;
			return mMenu;
		}

		public static ToolStripMenuItem NewToolStripMenuItem(string name,object param,EventHandler xevent)
		{
			ToolStripMenuItem mMenu = new ToolStripMenuItem();
			mMenu.Text = Escape(name);
			mMenu.ToolTipText = string.Empty;
			mMenu.Tag = param;
			mMenu.Click += xevent;
			return mMenu;
		}

		public static string Escape(string t)
		{
			// Doubling each ampersand makes a menu show it literally instead of treating the next
			// character as an access key, so "A&B" becomes "A&&B" and displays as A&B.
			return t.Replace("&","&&");
		}

		public static void ComboBoxToMenuItem(ToolStripComboBox cb,ToolStripItemCollection items)
		{
			// Each generated menu item stores its combo index in Tag, and clicking it selects that
			// index in cb, so the combo's own SelectedIndexChanged handler does the work.
			EventHandler xevent = (s,e) => {
				ToolStripMenuItem ti = (ToolStripMenuItem)s;
				int n = (int)ti.Tag;
				// Choosing the entry that is already selected first clears the selection, so
				// SelectedIndexChanged still fires and the command runs again.
				if (n == cb.SelectedIndex) cb.SelectedIndex = -1;
				cb.SelectedIndex = n;
			};
			for (int i = 0 ; i < cb.Items.Count ; i++) items.Add(NewToolStripMenuItem(cb.Items[i].ToString(),i,xevent));
		}

		public static void SetCheckMarkToSubmenu(ToolStripItemCollection items,int index)
		{
			// Only the item at index gets a check, and -1 or an index past the end clears all of
			// them. Every item must be a ToolStripMenuItem or the cast throws, so a separator in
			// items would fail.
			for (int i = 0 ; i < items.Count ; i++) ((ToolStripMenuItem)items[i]).Checked = (i == index);
		}

		public static ContextMenuStrip CreateDragMenu(EventHandler xevent)
		{
			ContextMenuStrip m = new ContextMenuStrip();
			// The Copy and Move items carry their DragDropEffects value in Tag and the cancel item
			// carries null, so one handler can read the chosen effect from the sender's Tag.
			m.Items.AddRange(new ToolStripItem[] { NewToolStripMenuItem("コピー",DragDropEffects.Copy,xevent) , NewToolStripMenuItem("移動",DragDropEffects.Move,xevent) , NewToolStripSeparator() ,NewToolStripMenuItem("キャンセル",null,xevent)});
			return m;
		}
	}

	// コンテキストメニューのショートカットキーは，そのメニューを持つコントロール（とその子）にフォーカスがあるときだけ働く
	// （Windows と同じに．Mono はフォームのどこにフォーカスがあっても最初に登録されたものを実行する）
	public class ToolStripMenuItemEx : ToolStripMenuItem
	{
		protected override bool ProcessCmdKey(ref Message m,Keys keyData)
		{
			// The climb through OwnerItem reaches the top-level item, because only that item's
			// Owner is the strip the menu hangs from; items in submenus are owned by drop-downs.
			ToolStripItem top = this;
			while (top.OwnerItem != null) top = top.OwnerItem;
			if (top.Owner is ContextMenuStrip cms)
			{
				// The search walks up from the control that received the key message, and
				// returning false when no ancestor uses this context menu leaves the shortcut
				// unhandled by this item.
				Control c = Control.FromChildHandle(m.HWnd);
				while (c != null && c.ContextMenuStrip != cms) c = c.Parent;
				if (c == null) return false;
			}
			return base.ProcessCmdKey(ref m,keyData);
		}
	}

	public class ToolStripNumericUpDown : ToolStripControlHost
	{
		public event EventHandler ValueChanged;

		public ToolStripNumericUpDown() : base(new NumericUpDown())
		{
			NumericUpDown.KeyDown += OnNumKeyDown;
			// Mono：入力欄が上下ボタンの下まで広がらないように，入力欄を手前に置く
			foreach (Control c in NumericUpDown.Controls) if (c is TextBox) c.BringToFront();
		}

		public NumericUpDown NumericUpDown { get { return (NumericUpDown)Control; } }
		public decimal Value { get { return NumericUpDown.Value; } set { NumericUpDown.Value = value; } }
		public decimal Maximum { set { NumericUpDown.Maximum = value; } }
		public decimal Minimum { set { NumericUpDown.Minimum = value; } }
		public decimal Increment { set { NumericUpDown.Increment = value; } }

		protected override void OnSubscribeControlEvents(Control control)
		{
			base.OnSubscribeControlEvents(control);
			NumericUpDown nud = (NumericUpDown)control;
			// The hosted control's ValueChanged is forwarded through OnValueChanged, so
			// subscribers see this ToolStripNumericUpDown as the sender.
			nud.ValueChanged += new EventHandler(OnValueChanged);
		}

		protected override void OnUnsubscribeControlEvents(Control control)
		{
			base.OnUnsubscribeControlEvents(control);
			NumericUpDown nud = (NumericUpDown)control;
			// Removing with a new delegate works because delegates to the same instance and method
			// compare equal, so subscribe and unsubscribe stay paired when the hosted control
			// changes.
			nud.ValueChanged -= new EventHandler(OnValueChanged);
		}

		private void OnValueChanged(object sender,EventArgs e)
		{
			if (ValueChanged != null) ValueChanged(this,e);
		}

		private void OnNumKeyDown(object sender,KeyEventArgs e)
		{
			// Suppressing Return means Enter produces no KeyPress in the number box.
			if (e.KeyCode == Keys.Return) e.SuppressKeyPress = true;
		}
	}

	public class ToolStripComboBoxEx : ToolStripComboBox
	{
		/// <summary>
		/// Zero means no upper limit in GetPreferredSize.
		/// </summary>
		private int maxWidth = 0;

		public int MaxWidth { set { maxWidth = value; } }

		public override Size GetPreferredSize(Size constrainingSize)
		{
			// On the overflow menu or a vertical strip there is no row to share, so the default
			// size is used.
			if (IsOnOverflow || Owner.Orientation == Orientation.Vertical) return DefaultSize;

			// デフォルト幅
			int w = Owner.DisplayRectangle.Width;

			// ツールバーにはみ出しボタンがあったら、その分
			if (Owner.OverflowButton.Visible) w = w - Owner.OverflowButton.Width - Owner.OverflowButton.Margin.Horizontal;

			// 多列可幅計算用
			int n = 0;

			// 多列可で並んでるアイテム自体の幅＋マージン分を減算
			foreach (ToolStripItem item in Owner.Items)
			{
				if (item.IsOnOverflow) continue;
				// Autosized ComboBoxEx items, this one included, are counted and subtract only
				// their margins, because their widths are what is being computed. Every other
				// visible item subtracts its width plus margin, and a ToolStripTextBoxEx counts as
				// fixed here.
				if ((item is ToolStripComboBoxEx) && item.AutoSize)
				{
					n++;
					w -= item.Margin.Horizontal;
				}
				else
				{
					w = w - item.Width - item.Margin.Horizontal;
				}
			}

			// 多列可がn個あったら等分
			if (n > 1) w = w / n;

			// 最大幅以上にならないように
			if (maxWidth > 0) w = Math.Min(w,maxWidth);

			// Take a display width of 800, no overflow button, fixed items using 300 with margins,
			// and two autosized combos with a margin of 2 each: 800 − 300 − 4 = 496, halved to
			// 248, then capped at 200 if MaxWidth is 200. The height still comes from the base
			// size.
			Size size = base.GetPreferredSize(constrainingSize);
			size.Width = w;
			return size;
		}
	}

	public class ToolStripTextBoxEx : ToolStripTextBox
	{
		private int maxWidth = 0;

		public int MaxWidth { set { maxWidth = value; } }

		public override Size GetPreferredSize(Size constrainingSize)
		{
			if (IsOnOverflow || Owner.Orientation == Orientation.Vertical) return DefaultSize;

			// デフォルト幅
			int w = Owner.DisplayRectangle.Width;

			// ツールバーにはみ出しボタンがあったら、その分
			if (Owner.OverflowButton.Visible) w = w - Owner.OverflowButton.Width - Owner.OverflowButton.Margin.Horizontal;

			// 多列可幅計算用
			int n = 0;

			// 多列可で並んでるアイテム自体の幅＋マージン分を減算
			foreach (ToolStripItem item in Owner.Items)
			{
				if (item.IsOnOverflow) continue;
				// The calculation matches ToolStripComboBoxEx, except that only autosized
				// ToolStripTextBoxEx items share the space and combo boxes count as fixed.
				if ((item is ToolStripTextBoxEx) && item.AutoSize)
				{
					n++;
					w -= item.Margin.Horizontal;
				}
				else
				{
					w = w - item.Width - item.Margin.Horizontal;
				}
			}

			// 多列可がn個あったら等分
			if (n > 1) w = w / n;

			// 最大幅以上にならないように
			if (maxWidth > 0) w = Math.Min(w,maxWidth);

			Size size = base.GetPreferredSize(constrainingSize);
			size.Width = w;
			return size;
		}
	}

	public class ToolBarInfo
	{
		public int dock;
		public Point position;
	}
}
