/*
 * Shows drop-target feedback while something is dragged over a ListView or TreeView and builds the
 * image that follows the cursor. Each tracker finds the item under the cursor, starts a one-shot
 * scroll timer when the cursor is near the top or bottom edge, and reports whether the target
 * changed. UpdateTracking then erases the previous frame and draws a new one straight onto the
 * control, recording the target as prevItem or prevTree. StopTracking clears all of this when the
 * drag ends. DragTool renders a bitmap into the shared static DragImageList and wraps the comctl32
 * image-list drag calls. The drag image is hidden around every direct paint and shown again
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;


namespace WPS {
	/// <summary>
	/// Tracks the hovered item of one ListView during a drag, outlines it and scrolls the view when
	/// the cursor nears an edge.
	/// </summary>
	public class DragListItemTracker {
		public ListView mLV;					// 本管理対象のListView
		/// <summary>
		/// When true, mLV is cast to ListViewEx and only folder items get a full frame; otherwise
		/// every hovered item gets a top line.
		/// </summary>
		private bool bMain;						// mLVが本リストビューかどうか
		private ListViewItem prevItem;		// 直前のドラッグ進入項目
		private SolidBrush brush;							// 背景処理用ブラシ

		private System.Threading.Timer timer;	// リストビューの縁に乗ったときに用意した一定量のスクロールのタイマー
		private ListViewItem next;				// 現在スクロールしようとしている項目
		private bool block;						// タイマーのコールバックのスレッドが入れ子になるを防ぐスレッド間共有オブジェクト

		private const int DELAY = 50;			// スクロールタイマーの設定時間
		private const int MARGIN = 75;			// リストビューの縁の判定幅

		private const int ICONW = 18;			// アイコンの表示分の幅
		private const int LW = 2;				// 外枠線の描画幅

		public DragListItemTracker(ListView inLV, bool inMain) {
			mLV = inLV;
			bMain = inMain;

			InitPrevItem();
			SetupBrush();

			// スクロールタイマー
			timer = new System.Threading.Timer((s) => {
				// The timer is created unarmed and StartScrollTimer arms it as a one-shot. The
				// callback runs on a pool thread, so EnsureVisible is marshalled to the UI thread,
				// and block makes any callback that overlaps a running one return at once.
				if (block) return;

				block = true;
				mLV.Invoke((MethodInvoker)(() => {
					if (next != null) next.EnsureVisible();
				}));
				// block stays set for another DELAY ms, so callbacks fired in that window are
				// dropped rather than queued.
				Thread.Sleep(DELAY);
				block = false;
			});
		}

		/// <summary>
		/// Disposes the old brush and builds a new one from the current preference colour, so it
		/// must be called again after that colour changes.
		/// </summary>
		public void SetupBrush() {           // 色変更時は他のトラッカーの背景ブラシの色も見る必要がある
			brush?.Dispose();
			brush = new SolidBrush(Preference.color_fg_drag);
		}

		public void InitPrevItem() {
			prevItem = null;
		}

		/// <summary>
		/// e.X and e.Y are screen coordinates and are converted to client coordinates for
		/// GetItemAt; the result is null over empty space, and p is passed back for the edge test.
		/// </summary>
		public ListViewItem GetTargetListItem(DragEventArgs e, out Point p) {
			p = mLV.PointToClient(new Point(e.X, e.Y));
			return mLV.GetItemAt(p.X, p.Y);
		}

		public ListViewItem GetTargetListItem(DragEventArgs e) {
			return GetTargetListItem(e, out _);
		}

		// 現在カーソルが乗っている項目がタトラッカーが持っていた項目と異なるかどうか
		public bool IsOtherListItem(ListViewItem inItem, Point p) {
			// Within MARGIN px of the top the previous row is scrolled in, and near the bottom the
			// next row. Example: with a client height of 400, p.Y = 350 exceeds 325, so i = Index
			// + 1. In the middle band i stays -1, and the bounds checks below start no timer.
			if (inItem != null) {
				int i = -1;
				if (p.Y < MARGIN) {
					i = inItem.Index - 1;
				} else if (p.Y > mLV.ClientSize.Height - MARGIN) {
					i = inItem.Index + 1;
				}

				if (bMain) {
					ListViewEx lve = (ListViewEx)mLV;
					if (i >= 0 && i < lve.items.Count) StartScrollTimer(lve.items[i]);		// リストビューのItemsを取ると記録整理中に例外が出るので代わりに直接所持の記録リストを参照
				} else {
					if (i >= 0 && i < mLV.Items.Count) StartScrollTimer(mLV.Items[i]);
				}
			}

			// Compares by reference, so moving from an item to empty space (null) also counts as a
			// change.
			return inItem != prevItem;
		}

		/// <summary>
		/// Cancels any pending scroll, then draws the new frame (which erases the old one) or
		/// erases the old one when there is no target. prevItem is assigned last because the erase
		/// step reads the previous item.
		/// </summary>
		public void UpdateTracking(ListViewItem inItem) {
			StopScrollTimer();

			if (inItem != null) {
				DrawEnclosureLine(inItem);
			} else {
				DoResetTracking();
			}
			prevItem = inItem;
		}

		private void StartScrollTimer(ListViewItem inItem) {
			next = inItem;
			// The due time is DELAY ms and the period -1 means no repeat. Each call replaces the
			// target and restarts the countdown.
			timer.Change(DELAY, -1);
		}

		private void StopScrollTimer() {
			// A due time of -1 disables the timer without disposing it.
			timer.Change(-1, -1);
		}

		// 今表示している枠を消す
		public void DoResetTracking() {
			// The frame was painted outside OnPaint, so invalidating the old item's bounds and
			// forcing Update repaints it away synchronously. prevItem is left set; UpdateTracking
			// or StopTracking replaces or clears it.
			if (prevItem != null) {
				DragTool.ImageList_DragShowNolock(false);

				mLV.Invalidate(prevItem.Bounds);    // 枠はnchorされてないのでInvalidateは超えなくて平気（再描画してくれる）
				mLV.Update();

				DragTool.ImageList_DragShowNolock(true);
			}
		}

		public void StopTracking() {
			DoResetTracking();

			prevItem = null;
			StopScrollTimer();
		}

		// 項目要素の線枠を描く
		public void DrawEnclosureLine(ListViewItem inItem) {
			DoResetTracking();

			Graphics g = mLV.CreateGraphics();
			int w = Math.Min(mLV.ClientSize.Width, inItem.Bounds.Width);    // どうも本ListViewがemphasisブロックに渡ると違う値になるのでこれ

			Rectangle rect = new Rectangle(inItem.Bounds.Left, inItem.Bounds.Top, w, inItem.Bounds.Height);

			DragTool.ImageList_DragShowNolock(false);

			if (bMain) {
				if (IsFolder(inItem)) {     // フォルダー枠線は項目全体の枠線（13文字全部を含むように描画する）
					// Four LW-thick bars on the inner edges. Example: rect (0,20,300,18) gives a
					// top bar at y 20–21 and a bottom bar at y 36–37.
					g.FillRectangle(brush, rect.Left         , rect.Top          , rect.Width, LW);
					g.FillRectangle(brush, rect.Left         , rect.Top          , LW        , rect.Height);
					g.FillRectangle(brush, rect.Right - LW   , rect.Top          , LW        , rect.Height);
					g.FillRectangle(brush, rect.Left         , rect.Bottom - LW  , rect.Width, LW);
				}
			} else {						// 詳細リストビューの場合は本リストビューの各機能項目に対応する項目上下線を描く
				// Only a top line is drawn, marking the position above the hovered item.
				g.FillRectangle(brush, rect.Left, rect.Top, rect.Width, LW);
			}

			g.Dispose();
			DragTool.ImageList_DragShowNolock(true);
		}

		/// <summary>
		/// Tag must hold a Paper; a folder is any Paper whose isPaper is false, and a null item is
		/// never a folder.
		/// </summary>
		public bool IsFolder(ListViewItem inItem) {
			return inItem != null && !((Paper)inItem.Tag).isPaper;
		}
	}

	/// <summary>
	/// The static constructor calls InitCommonControls before any comctl32 drag call and creates
	/// the shared image list. Each builder clears that list first and then adds one bitmap.
	/// </summary>
	public class DragTool {			// ドラッグドロップ用の画像を作るぜ
		static DragTool() {
			InitCommonControls();
			DragImageList = new ImageList();
		}

		public static ImageList DragImageList;

		// p2 のimportに必要
		[DllImport("comctl32.dll")]
		public static extern bool InitCommonControls();
		/// <summary>
		/// Thin P/Invoke wrappers: DragEnter locks a window and shows the image, DragMove moves it
		/// in that window's coordinates, DragShowNolock hides or shows it without ending the drag.
		/// </summary>
		[DllImport("comctl32.dll", CharSet = CharSet.Auto)]
		public static extern bool ImageList_BeginDrag(IntPtr himlTrack, int iTrack, int dxHotspot, int dyHotspot);
		[DllImport("comctl32.dll", CharSet = CharSet.Auto)]
		public static extern bool ImageList_DragMove(int x, int y);
		[DllImport("comctl32.dll", CharSet = CharSet.Auto)]
		public static extern void ImageList_EndDrag();
		[DllImport("comctl32.dll", CharSet = CharSet.Auto)]
		public static extern bool ImageList_DragEnter(IntPtr hwndLock, int x, int y);
		[DllImport("comctl32.dll", CharSet = CharSet.Auto)]
		public static extern bool ImageList_DragLeave(IntPtr hwndLock);
		[DllImport("comctl32.dll", CharSet = CharSet.Auto)]
		public static extern bool ImageList_DragShowNolock(bool fShow);
		[DllImport("USER32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetDesktopWindow();

		// ドラッグイメージの画像寸法
		private const int SIZEX = 256;
		/// <summary>
		/// The image is trimmed to a SIZEX by SIZEY box whose left edge is the cursor x and which
		/// is vertically centred on the cursor; HSIZY is half the box height.
		/// </summary>
		private const int SIZEY = 256;
		private const int HSIZY = 128;
		private const int INDENT = 18 ;		// 18px の差がどうも16pxアイコンに見えるのでドラッグドロップをリストビューアイコンに重ねるにはイデンントっさせないとダメ
		private const int OFFY = 2;
		private const int SEPW = 1;

		// リストビューのドラッグイメージを作る
		public static Point CreateDragListImage(ListView lv) {
			Point offp;

			Point p = lv.PointToClient(Control.MousePosition);

			DragTool.DragImageList.Images.Clear();

			// detail or list : 項目単位
			Rectangle rect = new Rectangle();
			foreach (ListViewItem lvi in lv.SelectedItems) {
				int y = p.Y - lvi.Bounds.Y;
				// y is the cursor minus the row top, and rows are kept for -201 <= y <= 128.
				// Example: with the cursor at 300, a row at 450 gives -150 and is kept, while a
				// row at 520 gives -220 and is skipped.
				if (y < -75-SIZEY/2+OFFY || y > HSIZY) continue;  // ドラッグクリックがずれると並んだ次の項目を呼び出してしまったための処置だったが今は状況が不明
				Rectangle r = new Rectangle(p.X, lvi.Bounds.Y, lvi.Bounds.Width, lvi.Bounds.Height);
				// The first row is taken as-is because a union with the empty rectangle at (0,0)
				// would stretch the bounds to the origin.
				rect = (rect.IsEmpty) ? r : Rectangle.Union(rect, r);
			}
			rect.Width += INDENT;	// 現状以上に広がらないようにするのはフォルダーにドロップしたくなるのを避けるため
			// Example: with the cursor at (100,300), the trim box spans x 100–356 and y 172–428.
			rect.Intersect(new Rectangle(p.X, p.Y - SIZEY/2, SIZEX, SIZEY));		// 全体画像が大きすぎるのでトリムする

			// No selected rows or a fully trimmed rectangle leaves a zero size, and then no image
			// is added.
			if (rect.Width > 0 && rect.Height > 0) {
				Bitmap bmp = new Bitmap(rect.Width, rect.Height);
				// ImageSize is set before Add, because the ImageList scales added images to its
				// ImageSize.
				DragImageList.ImageSize = bmp.Size;

				Graphics g = Graphics.FromImage(bmp);
				using (SolidBrush b1 = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight))) {
					using (SolidBrush b2 = new SolidBrush(Color.FromKnownColor(KnownColor.HighlightText))) {
						foreach (ListViewItem lvi in lv.SelectedItems) {
							int y = p.Y - lvi.Bounds.Y;
							if (y < -75-SIZEY/2 || y > HSIZY) continue;     // 上に関する説明参照
							y = lvi.Bounds.Y - rect.Y;
							// Each highlight bar is one pixel shorter than the row, leaving a gap
							// between stacked rows. Rows reaching past the bitmap are clipped by
							// its edges.
							g.FillRectangle(b1, 0, y, rect.Width, lvi.Bounds.Height - 1);
							Point pt = new Point(0, y + OFFY);
							// lv.SmallImageList must be set and each ImageIndex must be valid for
							// it.
							g.DrawImage(lv.SmallImageList.Images[lvi.ImageIndex], pt);
							pt.Offset(INDENT, -OFFY);
							g.DrawString(lvi.Text, lvi.Font, b2, pt);   // フォント指定しないとDrawStringで落ちる
						}
						DragTool.DragImageList.Images.Add(bmp);

						g.Dispose();
					}
				}
				// Example: rect at (100,250) with the cursor at (100,300) gives an offset of
				// (0,50).
				offp = new Point(p.X - rect.X, p.Y - rect.Y);
			} else {
				offp = new Point(-1, -1);
			}

			return offp;
		}

		// リストビューのドラッグイメージを作る（コピーオブジェクトリスト使用）　とりあえず使わないかも
		public static Point CreateDragListImage(ListView lv, List<ListViewItem> items) {
			Point offp;

			Point p = lv.PointToClient(Control.MousePosition);

			DragTool.DragImageList.Images.Clear();

			// detail or list : 項目単位
			Rectangle rect = new Rectangle();
			foreach (int i in lv.SelectedIndices) {
				ListViewItem lvi = items[i];
				int y = p.Y - lvi.Bounds.Y;
				if (y < -75-SIZEY/2+OFFY || y > HSIZY) continue;  // ドラッグクリックがずれると並んだ次の項目を呼び出してしまったための処置だったが今は状況が不明
				Rectangle r = new Rectangle(p.X, lvi.Bounds.Y, lvi.Bounds.Width, lvi.Bounds.Height);
				rect = (rect.IsEmpty) ? r : Rectangle.Union(rect, r);
			}
			rect.Width += INDENT;	// 現状以上に広がらないようにするのはフォルダーにドロップしたくなるのを避けるため
			rect.Intersect(new Rectangle(p.X, p.Y - SIZEY/2, SIZEX, SIZEY));		// 全体画像が大きすぎるのでトリムする

			if (rect.Width > 0 && rect.Height > 0) {
				Bitmap bmp = new Bitmap(rect.Width, rect.Height);
				DragImageList.ImageSize = bmp.Size;

				Graphics g = Graphics.FromImage(bmp);
				using (SolidBrush b1 = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight))) {
					using (SolidBrush b2 = new SolidBrush(Color.FromKnownColor(KnownColor.HighlightText))) {
						foreach (int i in lv.SelectedIndices) {
							ListViewItem lvi = items[i];
							int y = p.Y - lvi.Bounds.Y;
							if (y < -75-SIZEY/2 || y > HSIZY) continue;     // 上に関する説明参照
							y = lvi.Bounds.Y - rect.Y;
							g.FillRectangle(b1, 0, y, rect.Width, lvi.Bounds.Height - 1);
							Point pt = new Point(0, y + OFFY);
							g.DrawImage(lv.SmallImageList.Images[lvi.ImageIndex], pt);
							pt.Offset(INDENT, -OFFY);
							g.DrawString(lvi.Text, lvi.Font, b2, pt);   // フォント指定しないとDrawStringで落ちる
						}
						DragTool.DragImageList.Images.Add(bmp);

						g.Dispose();
					}
				}
				offp = new Point(p.X - rect.X, p.Y - rect.Y);
			} else {
				offp = new Point(-1, -1);
			}

			return offp;
		}

		// アイコンと数値のドラッグドロップ用画像を作る
		public static Point CreateDragListImage(Image img, int size, string scount, Font font) {
			Point offp;

			DragImageList.Images.Clear();

			// シンセサイズ用の部品を投げるとき
			if (img.Width  > 0 &&
				img.Height > 0) {
				Bitmap bmp = new Bitmap(size, size);
				DragImageList.ImageSize = bmp.Size;

				Graphics g = Graphics.FromImage(bmp);
				using (SolidBrush b1 = new SolidBrush(Color.FromKnownColor(KnownColor.ControlLightLight))) {
					using (SolidBrush b2 =new SolidBrush(Color.FromKnownColor(KnownColor.HighlightText))) {
						using (SolidBrush b3 = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight))) {
							g.FillRectangle(b1, 0, 0, size, size);
							g.DrawImage(img, (size - img.Width) / 2, (size - img.Height) / 2);
							Font f = new Font(font, FontStyle.Bold);
							// With a layout width of size, text longer than the square wraps onto
							// more lines.
							SizeF sz = g.MeasureString(scount, f, size, StringFormat.GenericTypographic);
							int x, y;
							g.FillRectangle(b3, x = (size - (int)sz.Width) / 2, y = (size - (int)sz.Height) / 2, 3 + (int)sz.Width, 3 + (int)sz.Height);
							g.DrawString(scount, f, b2, new Point(x, y+3));
							f.Dispose();
							DragImageList.Images.Add(bmp);

							g.Dispose();
						}
					}
				}
				// The hotspot is bottom-centre; for size 64 it is (32,57).
				offp = new Point(size / 2, size * 9 / 10);
			} else {
				offp = new Point(-1, -1);
			}

			return offp;
		}

		// 木のドラッグイメージを作る 
		public static Point CreateDragTreeImage(TreeView tv) {
			Point offp;

			Point p = tv.PointToClient(Control.MousePosition);

			DragTool.DragImageList.Images.Clear();

			// treeview : ノード単位
			TreeNode node = tv.SelectedNode;
			Rectangle rect = new Rectangle(p.X, node.Bounds.Y, node.Bounds.Width + tv.Indent, node.Bounds.Height);
			rect.Intersect(new Rectangle(p.X, p.Y - SIZEY/2, SIZEX, SIZEY));			// 全体画像が大きすぎるのでトリムする

			if (rect.Width > 0 && rect.Height > 0) {
				Bitmap bmp = new Bitmap(rect.Width, rect.Height);
				DragImageList.ImageSize = bmp.Size;

				Graphics g = Graphics.FromImage(bmp);
				using (SolidBrush b1 = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight))) {
					using (SolidBrush b2 = new SolidBrush(Color.FromKnownColor(KnownColor.HighlightText))) {
						int y = node.Bounds.Y - rect.Y;
						g.FillRectangle(b1, 0, y, rect.Width, node.Bounds.Height - 1);
						Point pt = new Point(0, y + OFFY);
						g.DrawImage(tv.ImageList.Images[node.ImageIndex],pt);
						pt.Offset(tv.Indent, -OFFY);
						g.DrawString(node.Text, tv.Font, b2, pt);
						DragImageList.Images.Add(bmp);

						g.Dispose();
					}
				}
				offp = new Point(p.X - rect.X, p.Y - rect.Y);
			} else {
				offp = new Point(-1, -1);
			}

			return offp;
		}

		// 実際のドラッグドロップ部分
		public static void ImageDragEnter() {
			// The desktop window is locked, so its coordinates equal screen coordinates and
			// Cursor.Position can be passed unchanged.
			IntPtr handle = DragTool.GetDesktopWindow();
			DragTool.ImageList_DragEnter(handle, Cursor.Position.X, Cursor.Position.Y);
		}

		public static void ImageDragMove() {
			DragTool.ImageList_DragMove(Cursor.Position.X, Cursor.Position.Y);
		}

		/// <summary>
		/// Unlocks the desktop window and hides the image.
		/// </summary>
		public static void ImageDragLeave() {
			IntPtr handle = DragTool.GetDesktopWindow();
			DragTool.ImageList_DragLeave(handle);
		}
	}

	/// <summary>
	/// Tree counterpart of DragListItemTracker: it always draws a full frame widened ICONW px left
	/// to cover the node icon. A second timer expands a collapsed node that has children once the
	/// cursor has stayed on it for DELAY2 ms.
	/// </summary>
	class DragTreeNodeTracker {         // 以下class部はp2を参考に直接実装を作成

		private TreeViewEx mTreeView;		// 木
		private TreeNode prevTree;		// 直前のドラッグ進入項目
		private SolidBrush brush;							// 背景処理用ブラシ
		
		private System.Threading.Timer timer1;	// 木の縁に乗ったときに用意した一定量のスクロールのタイマー
		private System.Threading.Timer timer2;  // 木のノードに乗ったときにZiggyZaggy防止のためのタイマー
		private TreeNode next1;					// 現在スクロールしようとしている項目
		private TreeNode next2;					// 現在展開しようとしている項目
        private bool block;                     // タイマーのコールバックのスレッドが入れ子になるを防ぐスレッド間共有オブジェクト

        private const int DELAY1 = 50;			// スクロールタイマーの設定時間
		private const int DELAY2 = 1000;		// 木のノードに乗ったときにZiggyZaggy防止のためのタイマーの設定時間
		private const int ICONW = 24;			// アイコンの表示分の幅
		private const int MARGIN = 25;			// 木の縁の判定幅
		private const int LW = 2;               // 外枠線の描画幅

        public DragTreeNodeTracker(TreeViewEx inTV) {
			mTreeView = inTV;
			SetupBrush();

			InitPrevTree();

			// スクロールタイマー
			timer1 = new System.Threading.Timer((s) => {
				if (block) return;

				block = true;
				mTreeView.Invoke((MethodInvoker)(() => {
					// Same scroll pattern as the list tracker, invoked on the UI thread.
					if (next1 != null) mTreeView.EnsureVisibleWithoutRightScrolling(next1);
				}));
				Thread.Sleep(DELAY1);
				block = false;
			});

			// 開口タイマー
			timer2 = new System.Threading.Timer((s) => {
				// Runs once per arming with no block guard. After expanding, the frame is drawn
				// again because the expansion's repaint can wipe it out; prevTree then equals
				// next2, so the erase and redraw both hit the same node.
				mTreeView.Invoke((MethodInvoker)(() => {
					if (next2 != null && !next2.IsExpanded && next2.Nodes.Count > 0) {
						next2.Expand();
						DrawEnclosureLine(next2);
					}
				}));
			});
		}

		public void SetupBrush() {     // 色変更時は他のトラッカーの背景ブラシの色も見る必要がある
			brush?.Dispose();
			brush = new SolidBrush(Preference.color_fg_drag);
		}

		public void InitPrevTree() {
			prevTree = null;
		}

		public TreeNode GetTargetTree(DragEventArgs e, out Point p) {
			p = mTreeView.PointToClient(new Point(e.X, e.Y));
			return mTreeView.GetNodeAt(p);
		}

		public TreeNode GetTargetTree(DragEventArgs e) {
			return GetTargetTree(e, out _);
		}

		// 現在カーソルが乗っている項目がタトラッカーが持っていた項目と異なるかどうか
		public bool IsOtherTree(TreeNode inTree, Point p) {
			if (inTree != null) {
				TreeNode n = null;
				if (p.Y < MARGIN) {
					// The previous and next visible nodes are null at the ends of the tree, so no
					// scroll starts there.
					n = inTree.PrevVisibleNode;
				} else if (p.Y > mTreeView.ClientSize.Height - MARGIN) {
					n = inTree.NextVisibleNode;
				}

				if (n != null) StartScrollTimer(n);
			}

			return inTree != prevTree;
		}

		/// <summary>
		/// Restarting the expand timer here means a node opens only if no further UpdateTracking
		/// call arrives within DELAY2 ms.
		/// </summary>
		public void UpdateTracking(TreeNode inTree) {
			StopExpandTimer();
			StopScrollTimer();

			if (inTree != null) {
				DrawEnclosureLine(inTree);
				StartExpandTimer(inTree);
			} else {
				DoResetTracking();
			}
			prevTree = inTree;
		}

		private void StartScrollTimer(TreeNode inTree) {
			next1 = inTree;
			timer1.Change(DELAY1, -1);
		}

		private void StopScrollTimer() {
			timer1.Change(-1, -1);
		}

		private void StartExpandTimer(TreeNode inTree) {
			next2 = inTree;
			timer2.Change(DELAY2, -1);
		}

		private void StopExpandTimer() {
			timer2.Change(-1, -1);
		}

		// 今表示している枠を消す
		public void DoResetTracking() {
			if (prevTree != null) {
				DragTool.ImageList_DragShowNolock(false);

				// The invalidated area is widened by ICONW on the left so it covers the whole
				// frame that DrawEnclosureLine drew.
				Rectangle rect = new Rectangle(prevTree.Bounds.Left - ICONW, prevTree.Bounds.Top , prevTree.Bounds.Width + ICONW, prevTree.Bounds.Height);
				mTreeView.Invalidate(rect);
				mTreeView.Update();

				DragTool.ImageList_DragShowNolock(true);
			}
		}

		public void StopTracking() {
			DoResetTracking();

			prevTree = null;
			StopExpandTimer();
			StopScrollTimer();
		}

		// 項目要素の線枠を描く
		public void DrawEnclosureLine(TreeNode inTree) {
			DoResetTracking();

            DragTool.ImageList_DragShowNolock(false);

            Graphics g = mTreeView.CreateGraphics();
			Rectangle rect = new Rectangle(inTree.Bounds.Left - ICONW, inTree.Bounds.Top , inTree.Bounds.Width + ICONW, inTree.Bounds.Height);

			g.FillRectangle(brush, rect.Left       , rect.Top       , rect.Width, LW);
			g.FillRectangle(brush, rect.Left       , rect.Top       , LW        , rect.Height);
			g.FillRectangle(brush, rect.Right - LW , rect.Top       , LW        , rect.Height);
			g.FillRectangle(brush, rect.Left       , rect.Bottom - LW, rect.Width, LW);

			g.Dispose();

            DragTool.ImageList_DragShowNolock(true);
        }
	}
}
