/*
 * Keeps the user-visible strings in one place: layout names indexed by layout number, the two
 * accepted path separators, a caption for each command and the window title format. GetMenuTitle
 * is a stateless switch over CommandType, and a value with no case falls back to its enum name, so
 * a command added without a caption still shows readable text.
 */
namespace WPS
{
	/// <summary>定数とメニュー・ウィンドウのタイトル</summary>
	public static class Constants
	{
		// レイアウト名（0：中央，1：並べて表示，2：拡大表示）
		public static readonly string[] LAYOUTS = { "中央", "並べて表示", "拡大表示" };

		// パスの区切り文字
		public static readonly char[] PATHDELIMS = { '\\', '/' };

		// コマンドのタイトル（メニュー文字列・ツールチップ・ステータスメッセージ）
		public static string GetMenuTitle(CommandType type)
		{
			// Several values share a caption, such as SelectAll and SelectAll2, so the mapping
			// cannot be inverted to find a command from its text.
			switch (type)
			{
				case CommandType.ShowPaper: return "壁紙表示";
				case CommandType.ClearPaper: return "壁紙を消去";
				case CommandType.SendToApp: return "関連付けられたアプリで開く";
				case CommandType.ShowHomePaper: return "ホーム画像を表示";
				case CommandType.SetHomePaper: return "ホーム画像に登録";
				case CommandType.ResetHomePaper: return "ホーム画像の登録を解除";
				case CommandType.ToggleTimer: return "タイマー表示の開始/停止";
				// This caption doubles as an input hint, with example periods in minutes, hours,
				// seconds and a combined 1h30m.
				case CommandType.Period: return "タイマー周期（例：10m，1h30m，5s）";
				case CommandType.Layout: return "レイアウト";
				case CommandType.Resize: return "リサイズ";
				case CommandType.EditOrigin: return "原点座標を編集";
				case CommandType.ResetOrigin: return "原点座標をリセット";
				case CommandType.EditCount: return "回数を編集";
				// ResetCount, StampNow and StampHistory all act on count and display time; their
				// captions differ as resetting, updating and recording, so keep the three
				// distinct.
				case CommandType.ResetCount: return "回数/表示日時をリセット";
				case CommandType.StampNow: return "回数/表示日時を更新";
				case CommandType.GoBack: return "戻る";
				case CommandType.GoForward: return "進む";
				case CommandType.BrowseHistory: return "ブラウズ履歴";
				case CommandType.RefreshAll: return "ツリーとリストを更新";
				case CommandType.RefreshOnly: return "リストのみ更新";
				case CommandType.CleanUpDB: return "データベースを整理";
				case CommandType.NewFolder: return "新しいフォルダ";
				case CommandType.Delete: return "削除";
				case CommandType.CopyName: return "名前をコピー";
				case CommandType.CopyTitle: return "タイトルをコピー";
				case CommandType.CopyPath: return "フルパスをコピー";
				case CommandType.MoveToParent: return "親フォルダに移動";
				case CommandType.OpenParent: return "親フォルダを開く";
				case CommandType.Rename: return "名前の変更";
				case CommandType.GroupWindow: return "壁紙グループ編集";
				case CommandType.Synthesis: return "壁紙合成表示";
				case CommandType.History: return "表示履歴";
				case CommandType.NotDisp: return "未表示の壁紙";
				case CommandType.Pending: return "未確定の壁紙";
				case CommandType.Search: return "検索";
				case CommandType.RemoveKeyword: return "キーワードを履歴から削除";
				// Each InsertOption value ends in the letter its caption documents, from r to b;
				// adding a search option needs both a new enum value and a matching case here.
				case CommandType.InsertOption_r: return "オプション r：正規表現";
				case CommandType.InsertOption_n: return "オプション n：正規表現を使わない";
				case CommandType.InsertOption_w: return "オプション w：ワイルドカード";
				case CommandType.InsertOption_q: return "オプション q：引用符を単語境界に";
				case CommandType.InsertOption_i: return "オプション i：大文字小文字を区別しない";
				case CommandType.InsertOption_s: return "オプション s：単一行モード";
				case CommandType.InsertOption_m: return "オプション m：複数行モード";
				case CommandType.InsertOption_b: return "オプション b：後方から検索";
				case CommandType.SelectAll: return "すべて選択";
				// Shares the caption of SelectAll, so the two commands look alike in menus.
				case CommandType.SelectAll2: return "すべて選択";
				case CommandType.ExpandAllTree: return "すべて展開";
				case CommandType.CollapseOtherTree: return "他を折りたたむ";
				case CommandType.ExpandLowerTree: return "下位を展開";
				case CommandType.CollapseLowerTree: return "下位を折りたたむ";
				case CommandType.SortByName: return "名前順";
				case CommandType.SortByParent: return "親フォルダ順";
				case CommandType.SortByLayout: return "レイアウト順";
				case CommandType.SortByResize: return "リサイズ順";
				case CommandType.SortByOrigin: return "原点座標順";
				case CommandType.SortByCount: return "回数順";
				case CommandType.SortByDisplay: return "表示日時順";
				case CommandType.Shuffle: return "シャッフル";
				case CommandType.ChangeListStyle: return "詳細/サムネイル表示の切り替え";
				case CommandType.Option: return "オプション";
				case CommandType.ShowHideContWindow: return "コントロールウィンドウの表示/非表示";
				case CommandType.WakeupWindow: return "メインウィンドウを表示";
				case CommandType.ExitApp: return "終了";
				case CommandType.DisplayPreview: return "プレビューを更新";
				case CommandType.ShowTaskBar: return "タスクバーを表示";
				case CommandType.Down: return "下に移動";
				case CommandType.Up: return "上に移動";
				// Remove's caption limits it to the list, set apart from the plain Delete caption
				// higher up.
				case CommandType.Remove: return "リストから削除";
				case CommandType.InsertSkipBlock: return "スキップブロックを作成";
				case CommandType.EditSkipBlock: return "スキップブロックを編集";
				// CanvasX, CanvasY and Divide caption the synthesis canvas width, height and
				// number of horizontal divisions.
				case CommandType.CanvasX: return "キャンバスの幅";
				case CommandType.CanvasY: return "キャンバスの高さ";
				case CommandType.Divide: return "キャンバス横幅の分割数";
				case CommandType.Bampy: return "デコボコ";
				case CommandType.Winding: return "クネクネ";
				case CommandType.Brightness: return "明るさ";
				case CommandType.Contrast: return "コントラスト";
				case CommandType.Synthesis2: return "合成";
				case CommandType.ShowPaper2: return "合成画像を壁紙表示";
				case CommandType.EnableAutoName: return "自動タイトル";
				case CommandType.FileTitle: return "ファイルのタイトル";
				case CommandType.FileExt: return "ファイルの形式";
				case CommandType.EnableOverwrite: return "上書き";
				case CommandType.JpegQuality: return "JPEG画質";
				case CommandType.SaveAndShow: return "保存して表示";
				case CommandType.DownGroup: return "グループを下に移動";
				case CommandType.UpGroup: return "グループを上に移動";
				// Undo1 covers group edits and Undo2 wallpaper edits, as their captions say.
				case CommandType.Undo1: return "グループの編集を元に戻す";
				case CommandType.NewGroup: return "グループを新規作成";
				case CommandType.NewGroupByHistory: return "表示履歴からグループを作成";
				case CommandType.DuplicateGroup: return "グループを複製";
				case CommandType.RemoveGroup: return "グループを削除";
				case CommandType.ExportGroup: return "グループをエクスポート";
				case CommandType.ImportGroup: return "グループをインポート";
				case CommandType.Undo2: return "壁紙の編集を元に戻す";
				case CommandType.RemoveNotFound: return "データベースにない壁紙を削除";
				case CommandType.RemoveDuplicate: return "重複している壁紙を削除";
				case CommandType.SelectGroup: return "グループを選択";
				case CommandType.ShowHideList: return "リストの表示/非表示";
				case CommandType.ReturnToOrigin: return "起点に戻る";
				case CommandType.StampHistory: return "回数/表示日時を記録";
				case CommandType.MoveNeighbor: return "隣のフォルダへ移動";
				// A value without a case returns its identifier from Enum.ToString, so a missing
				// caption shows as the raw enum name rather than failing.
				default: return type.ToString();
			}
		}

		// ウィンドウのタイトル（プロファイル名つき）
		public static string GetWindowTitle(string text)
		{
			// The profile name is appended right after "WPS" with no separator; with a profile
			// name of "2", the text "削除" gives "削除 - WPS2".
			return text + " - WPS" + Preference.user_profile_name;
		}
	}
}
