/*
 * An in-place editor that is laid over a list view item to edit its file name or a Count/Origin
 * cell. StartEdit sizes and places the box, fills and selects the text, blocks tree selection and
 * automatic focus, then moves it onto the list view's parent and takes focus. Enter hands the text
 * to mLV.AfterEdit and closes the box only if that call accepts it. Escape or losing focus closes
 * it without saving. Finish undoes the blocking, and its visibility is copied into
 * Preference.block_event.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace WPS
{
	public class RenameTextBox : TextBox
	{
		ListViewEx mLV = null;
		ColumnType mType = 0;
		/// <summary>
		/// Finish can be reached more than once per edit (Enter, Escape, lost focus), and this flag
		/// makes its restore steps run only once; StartEdit clears it.
		/// </summary>
		bool done = false; // 終了したかどうか

		/// <summary>
		/// In non-LargeIcon views the Name box is moved right and narrowed by this many pixels, so
		/// the item's icon stays uncovered.
		/// </summary>
		const int ICON_WIDTH = 18;

		//コンストラクタ
		public RenameTextBox(ListViewEx parent)
		{
			this.Parent = mLV = parent;
			this.ImeMode = ImeMode.NoControl;
			this.Multiline = false;

			//イベントハンドラ追加
			this.LostFocus += new EventHandler(OnLostFocus);
			this.KeyDown += new KeyEventHandler(OnKeyDown);
			this.KeyPress += new KeyPressEventHandler(OnKeyPress);
			this.VisibleChanged += new EventHandler(OnVisibleChanged);
		}

		// 編集開始処理
		public void StartEdit(ListViewItem item, ColumnType type)
		{
			this.mType = type;
			this.done = false;
			this.ImeMode = ImeMode.NoControl;

			int i = (int)type;

			// 文字列設定
			if (mLV.View == View.LargeIcon)
			{
				this.Multiline = true;
				this.Font = mLV.sFont;

				// In LargeIcon view the label rectangle is taken from the Parent subitem's Tag;
				// without it there is nowhere to place the box, so editing ends at once.
				if (item.SubItems[(int)ColumnType.Parent].Tag == null)
				{
					// ラベルが非表示の場合
					Finish();
					return;
				}
				else
				{
					Rectangle rect = (Rectangle)item.SubItems[(int)ColumnType.Parent].Tag;
					this.Size = rect.Size;
					this.Location = rect.Location;
				}
				this.TextAlign = HorizontalAlignment.Center;
			}
			else
			{
				this.Multiline = false;
				this.Font = mLV.Font;
			}

			// LargeIcon以外の場合はサブアイテム上に移動
			switch (type)
			{
			case ColumnType.Name:
				if (mLV.View != View.LargeIcon)
				{
					this.Size = new Size(mLV.Columns[i].Width - ICON_WIDTH, item.Bounds.Height);
					this.Location = new Point(item.SubItems[i].Bounds.X + ICON_WIDTH, item.SubItems[i].Bounds.Y);
					this.TextAlign = HorizontalAlignment.Left;
				}

				string path = ((Paper)item.Tag).path;
				this.Text = Path.GetFileName(path);
				this.SelectionStart = 0;
				// Only the base name is selected, e.g. "a.png" gives a selection of length 1
				// covering "a", so typing keeps the extension.
				this.SelectionLength = Path.GetFileNameWithoutExtension(path).Length;
				break;

			case ColumnType.Count:
				if (mLV.View != View.LargeIcon)
				{
					this.Size = new Size(mLV.Columns[i].Width, item.Bounds.Height);
					this.Location = new Point(item.SubItems[i].Bounds.X, item.SubItems[i].Bounds.Y);
					// Origin also arrives here through the goto with type still Origin, so Count
					// is right-aligned and Origin is centred.
					this.TextAlign = type == ColumnType.Count ?
						HorizontalAlignment.Right : HorizontalAlignment.Center;
				}

				this.Text = item.SubItems[i].Text;
				break;

			case ColumnType.Origin:
				goto case ColumnType.Count;
			}
			mLV.BlockSelectTree(true); // ツリー選択を抑制

			Preference.autoFocus = false; // フォーカスをとらせない
			// Mono は行を ListView の中の別のウィンドウに描くので，ListView の親の上で行に重ねる
			this.Location = mLV.Parent.PointToClient(mLV.PointToScreen(this.Location));
			// The parent is changed only after the conversion above, because Location is then read
			// in the new parent's coordinates.
			this.Parent = mLV.Parent;
			this.BringToFront();
			this.Show();
			this.Focus(); // フォーカスを取る
		}

		// 編集終了処理
		void Finish()
		{
			if (done == false)
			{
				done = true;
				this.Hide();
				mLV.Focus(); // LVにフォーカスを戻す
				mLV.BlockSelectTree(false);  // ツリー選択を有効化
				Preference.autoFocus = true; // フォーカスをとるのを解除
			}
		}

		// キーダウン時
		void OnKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			case Keys.Enter:
				// If AfterEdit rejects the text, the box stays open so the user can correct it.
				if (mLV.AfterEdit(mType, this.Text))
				{
					Finish();
				}
				break;

			case Keys.Escape:
				Finish();
				break;
			}
		}

		// キープレス時
		void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r' || e.KeyChar == (char)Keys.Escape)
			{
				// このTextBox内でビープ音が鳴らないように抑制
				e.Handled = true;
			}
		}

		// フォーカス喪失時
		void OnLostFocus(object sender, EventArgs e)
		{
			Finish();
		}

		void OnVisibleChanged(object sender, EventArgs e)
		{
			// block_event is true exactly while the editor is shown.
			Preference.block_event = this.Visible;
		}
	}
}
