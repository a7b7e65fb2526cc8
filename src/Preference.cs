/*
 * Loads and saves the program's settings, image database and group list, all held as static fields
 * that the rest of the program reads and writes directly. SetupUserPath must run first to choose
 * the user data directory. Setup then creates directories, reads WPS.XML (falling back to
 * data\default.XML beside the executable) and reads papers.TXT and groups.TXT only when the XML
 * held no matching section. LoadPref copies XML attributes into fields through the Get* helpers,
 * which leave a field unchanged when its attribute is absent, so a later file overlays an earlier
 * one. SavePref, SavePapers and SavePaperGroupsText write the state back, with image paths stored
 * relative to path_root and setting paths relative to the user directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.Diagnostics;

namespace WPS {
	/// <summary>
	/// All members are static, so there is one shared copy of every setting for the whole process,
	/// and its values are valid only after Setup has run.
	/// </summary>
	public class Preference {
		// ---------------------------------------- static フィールド

		#region フィールド
public static string userDirPath; //ユーザー設定ファイル格納ディレクトリ
/// <summary>
/// Either empty or "::" followed by the profile name given as the first command-line argument.
/// </summary>
public static string user_profile_name;
private static string prefPath; //設定ファイルのパス
/// <summary>
/// Assigned in Setup; SavePapers writes here and backs the file up to papers.bak first.
/// </summary>
private static string dbpapersPath; //画像データベースのパス
private static string papergroupsPath; //グループに登録した画像の情報のパス
		/// <summary>
		/// Built in Setup from consts_image after the settings load, so it is resolved against the
		/// user directory.
		/// </summary>
		public static string imgPath;
		/// <summary>
		/// Holds two entries, the plugins folder beside the executable and then the one under the
		/// user directory; Setup creates both if they are missing.
		/// </summary>
		public static string[] pluginsDirsPath;

		public static Point mwin_pos;
		public static Size mwin_size;
		public static int mwin_spl;
		/// <summary>
		/// Setup allocates exactly two slots; LoadPref fills at most the first two tbinfo records
		/// and SavePref writes one record per slot.
		/// </summary>
		public static ToolBarInfo[] mwin_tbInfos;

		public static int treelist_spl;
		public static int tree_indent;
		/// <summary>
		/// Read from the "columns3" attribute as a list separated by ';' or ',' and written back
		/// joined with ';'.
		/// </summary>
		public static int[] list_col_width;
		public static int[] list_col_order;
		public static Color color_fg_normal;
		public static Color color_fg_notexists;
		public static Color color_fg_notentry;
		public static Color color_fg_pending;
		public static Color color_fg_notdisp;
		public static Color color_fg_folder;
		public static Color color_fg_drag;
		public static Color color_bg_tree;
		public static Color color_bg_folder;
		public static Color color_bg_group;
		public static Color color_bg_history;
		public static Color color_bg_notdisp;
		public static Color color_bg_pending;
		public static Color color_bg_search;
		public static string default_folder_name;
		public static bool list_view_detail;
		public static int list_tb_image;
		public static int list_tb_caption;
		public static bool list_tb_clear;

		public static int pb_spl;
		public static Color color_bg_display;
		public static Color color_multi_except;
		public static Color color_multi_border;
		public static Color color_bg_original;
		public static Color color_fg_taskbar;
		public static Color color_over;
		public static Color color_under;
		public static int color_opacity;
		public static bool bool_show_taskbar;
		public static int color_opacity_taskbar;

		public static Size gwin_size;
		public static int gwin_spdx;
		public static int gwin_spdy;
		public static int[] gwin_col1_width;
		public static int[] gwin_col2_width;
		public static string default_group_name;

		public static Size swin_size;
		public static int swin_spdx;
		public static int swin_spdy;
		public static int[] swin_col_width;
		public static int swin_opt_canvasX;
		public static int swin_opt_canvasY;
		public static int swin_opt_divide;
		public static bool swin_opt_bumpy;
		public static bool swin_opt_winding;
		public static int swin_opt_brightness;
		public static int swin_opt_contrast;
		public static bool swin_opt_autoname;
		public static int swin_opt_maxlength;
		public static string swin_opt_ext;
		public static bool swin_opt_overwrite;
		public static int swin_opt_quality;

		public static bool cwin_show;
		public static int cwin_mode;
		public static Point cwin_pos;
		public static Size cwin_size;
		public static int cwin_h2;
		public static int[] cwin_col_width;
		public static Point cwin_tip_offset;
		public static double cwin_opacity1;
		public static double cwin_opacity2;
		public static bool cwin_stamp_history;
		public static bool cwin_move_neighbor;
		public static bool cwin_omit_double_click;

		/// <summary>
		/// Stored as a string of '0' and '1' characters, one per flag, through BPack and BUnpack.
		/// </summary>
		public static bool[] tooltip_enables;
		public static int tooltip_width;
		public static int tooltip_offx;
		public static int tooltip_offy;

		public static string consts_image;
		public static string consts_exts1;
		public static string consts_exts2;
		/// <summary>
		/// Widened after papers load so that it is at least the largest resize value of any paper
		/// other than 999.
		/// </summary>
		public static int consts_resize_X_max;
		/// <summary>
		/// Kept as a positive magnitude: after papers load it is at least minus the smallest resize
		/// value, with 999 ignored.
		/// </summary>
		public static int consts_resize_Y_max;
		public static int consts_auto_X_max;
		public static bool consts_stay_after_movecopy;
		public static int consts_drag_from_outside;
		/// <summary>
		/// A number of days; BackupFile refreshes a .bak copy only when the original is newer than
		/// it by more than this.
		/// </summary>
		private static int consts_backup_period;

		public static string font_name;
		public static float font_size1;
		public static float font_size2;
		public static float font_size3;
		public static string timer_period;
		public static int timer_delay;

		/// <summary>
		/// Absolute folder; the "root" element stores it relative to the user directory, and all
		/// paper, group and selection paths are stored relative to it.
		/// </summary>
		public static string path_root; //据え置きファイルの最上階層

		public static BrowseData nowBrowseData;
		public static BrowseData homeBrowseData;

		public static bool folder_tree_resume_expands;
		/// <summary>
		/// Absolute paths; SavePref stores each one relative to the user directory when it lies
		/// inside it.
		/// </summary>
		public static List<String> folder_tree_expanded;

		public static List<Paper> db_papers;
		public static List<PaperGroup> pgroups;
		/// <summary>
		/// Set true only when the groups came from a "pgroups" XML section; SavePaperGroupsText
		/// writes the text file only while it is true.
		/// </summary>
		public static bool edit_pgroups;

		public static int search_max;
		public static int search_width;
		public static string search_implicit;
		public static int search_timeout;
		public static int history_expire;
		public static List<string> search_keywords;

		public static bool block_event;
		public static bool drop_done;
		public static bool timerIsActive;

		public static bool autoFocus;
		public static bool save_tooltip_disp;
		public static bool config_dupdel;
		/// <summary>
		/// True means the XML had no "papers" section, so Setup must read papers.TXT instead;
		/// new_paper_groups plays the same role for "pgroups" and groups.TXT.
		/// </summary>
		private static bool new_db_papers;
		private static bool new_paper_groups;
		#endregion
		#region メソッド

		public static void SetupUserPath(string[] args)
		{
			if (Directory.Exists(userDirPath = GetRootPath("single"))) {
				// 本体ディレクトリにユーザー設定を置くモード
			} else if (Directory.Exists(userDirPath = GetRootPath("users"))) {
				// 本体ディレクトリにユーザーフォルダを置くモード
				userDirPath = GetUserPath(Environment.UserName);
			} else {
				// ユーザーモード
				userDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) ,"WPS");
			}

			// Only the first argument counts: with the argument "work" the directory becomes
			// <base>\_profiles\work and user_profile_name becomes "::work". Only _profiles itself
			// is created here; the profile folder is created later by Setup.
			if (args.Length != 0) {
				CreateDirectoryIfNotExists(GetUserPath("_profiles"));
				userDirPath = GetUserPath(Path.Combine("_profiles", args[0]));
				user_profile_name = "::" + args[0];
			} else {
				user_profile_name = string.Empty;
			}
		}

		/// <summary>
		/// Returns false only when the user settings file and the default file both fail the id and
		/// version check or are missing; load errors end the process instead of returning.
		/// </summary>
		public static bool Setup(){
			CreateDirectoryIfNotExists(userDirPath);

			pluginsDirsPath = new string[]{
				GetRootPath("plugins"), 
				GetUserPath("plugins")
			};
			foreach (string pluginsDirPath in pluginsDirsPath)
				CreateDirectoryIfNotExists(pluginsDirPath);

			// These are reset before LoadPref because LoadPref writes into mwin_tbInfos by index
			// and appends to db_papers.
			config_dupdel = false;
			mwin_tbInfos = new ToolBarInfo[2];
			db_papers = new List<Paper>();
			edit_pgroups = false;

			// 設定ファイルの場所
			prefPath = GetUserPath("WPS.XML");

			// 画像データベースの場所
			dbpapersPath = GetUserPath("papers.TXT");

			// グループ情報の場所
			papergroupsPath = GetUserPath("groups.TXT");

			// Assume both text files are needed until LoadPref finds a "papers" or "pgroups"
			// section and clears the matching flag.
			new_db_papers = new_paper_groups = true;

			// If the user file is missing or fails the check, the default file is loaded first and
			// the user file is then read again without the check, so any sections it does contain
			// overlay the defaults. When the user file does not exist, that second call simply
			// returns false.
			if (!LoadPref(prefPath, true)) {
				if (!LoadPref(GetRootPath(Path.Combine("data", "default.XML")), true)) { //初期設定ファイルを開く
					return false; //誤った初期設定ファイルだったら終了
				} else {
					LoadPref(prefPath, false);
				}
			}
	
			// Text files are consulted only for data the XML did not supply.
			if (new_db_papers) LoadPapers(dbpapersPath);
			if (new_paper_groups) pgroups = LoadPaperGroupsText(papergroupsPath);

			// 画像セットの場所(相対パスのみ)
			imgPath = GetUserPath(consts_image);

			// path_root comes from the "root" element, so at least one loaded file must have
			// provided it before this point.
			CreateDirectoryIfNotExists(path_root);

			return true;
		}

		/// <summary>指定したパスのディレクトリが存在していなければ作成する。</summary>
		/// <param name="path"></param>
		private static void CreateDirectoryIfNotExists(string path) {
			// Directory.CreateDirectory also creates any missing parent folders.
			if (!Directory.Exists(path)) Directory.CreateDirectory(path);
		}

		/// <summary>指定した名前のファイルまたはフォルダへのパスを実行ファイルと同じディレクトリ下に作る。</summary>
		/// <param name="name">ファイルまたはフォルダの名前</param>
		private static string GetRootPath(string name) {
			// Application.StartupPath is the folder of the running executable, so these paths are
			// shared by every user of that install.
			return Path.Combine(Application.StartupPath, name);
		}

		/// <summary>指定した名前のファイルまたはフォルダへのパスを設定ディレクトリ下に作る。</summary>
		/// <param name="name">ファイルまたはフォルダの名前</param>
		private static string GetUserPath(string name) {
			return Path.Combine(userDirPath, name);
		}

		/// <summary>ユーザーフォルダ相対パスの取得</summary>
		/// <param name="path">絶対パス</param>
		/// <returns>ユーザーフォルダ以下の相対パス。該当しない時は引数 path を返す。</returns>
		public static string GetUserRelativePath(string path) {
			// The separator is included in the prefix test, so a sibling folder whose name merely
			// starts the same way is not treated as inside. With userDirPath "C:\U\WPS",
			// "C:\U\WPS\img\a.jpg" becomes "img\a.jpg", while "C:\U\WPS2\a.jpg" is returned
			// unchanged.
			return path.StartsWith(userDirPath + Path.DirectorySeparatorChar) ? path.Substring(userDirPath.Length+1) : path;
		}

		public static string GetDisplayRelativePath(string path) {
			// Unlike the other relative-path helpers, the cut point is moved back by the length of
			// Utility.FileName(path_root), so that much of path_root's tail stays at the front of
			// the result.
			return path.StartsWith(path_root) ? path.Substring(path_root.Length - Utility.FileName(path_root).Length) : path;
		}

		private static string GetPaperRootPath(string name) {
			// Path.Combine returns the second argument unchanged when it is already rooted, so
			// absolute paths pass straight through.
			return Path.Combine(path_root, name);
		}

		private static string GetPaperRootRelativePath(string path) {
			// Strips path_root plus one character for the separator; paths outside path_root are
			// returned unchanged, and the prefix test does not require a separator after
			// path_root.
			return path.StartsWith(path_root) ? path.Substring(path_root.Length+1) : path;
		}

		/// <summary>
		/// メッセージボックスを使ってエラー表示する
		/// </summary>
		/// <param name="msg">メッセージ</param>
		public static void DispErrorMessageBox(string msg) {
			// Modal; the call returns only after the user closes the box.
			MessageBox.Show(msg, "WPS",MessageBoxButtons.OK,MessageBoxIcon.Error);
		}

		public static void ErrorExit(string msg) {
			DispErrorMessageBox(msg);
			// Environment.Exit ends the process at once with code 1, so nothing after an ErrorExit
			// call runs.
			Environment.Exit(1);	//終了を宣言
		}

		//---------- 設定ファイルのロード ----------
		private static bool LoadPref(string path, bool check){
			bool success = false; //戻り値用
			if (File.Exists(path)){ //設定ファイルがあったら
				try{
					XmlDocument ofXml = new XmlDocument();
					// With no resolver, external resources referenced by the document are not
					// fetched while loading.
					ofXml.XmlResolver = null;
					ofXml.Load(path);
					XmlElement ofRoot = ofXml.DocumentElement;
					// The id "WPS" and version "0.120b" are the same values SavePref writes, so a
					// file saved by this code always passes the check.
					if (check && (ofRoot.GetAttribute("id") != "WPS" || ofRoot.GetAttribute("version") != "0.120b")) return success; //誤った設定ファイルだったら抜ける

					XmlElement ofElem;
					string str, subText;
					str = subText = string.Empty;
					int i, subX, subY;
					// subX, subY, str and i are scratch values shared by all sections below.
					i = subX = subY = 0;

					if ((ofElem = ofRoot["config"]) != null) {
						GetBoolean(ref config_dupdel, "dupdel", ofElem);
					}
					//メインウィンドウ関係
					if ((ofElem = ofRoot["mainwin"]) != null){
						// GetInt32 short-circuits, so the Point is built only when both X and Y
						// exist; if only X exists, subX changes but mwin_pos keeps its old value.
						if (GetInt32(ref subX, "X", ofElem) && GetInt32(ref subY, "Y", ofElem)) mwin_pos = new Point(subX, subY);
						if (GetInt32(ref subX, "W", ofElem) && GetInt32(ref subY, "H", ofElem)) mwin_size = new Size(subX, subY);
						GetInt32(ref mwin_spl, "spl", ofElem);

						i = 0;
						// Each child element is read as one toolbar record, in document order.
						foreach (XmlElement ofRecord in ofElem.ChildNodes) {
							mwin_tbInfos[i] = new ToolBarInfo();
							GetInt32(ref mwin_tbInfos[i].dock, "dock", ofRecord);
							if (GetInt32(ref subX, "X", ofRecord) && GetInt32(ref subY, "Y", ofRecord)) mwin_tbInfos[i].position = new Point(subX, subY);
							i++;
							// Stops after the second record because mwin_tbInfos has exactly two
							// slots.
							if (i > 1) break;	//mwin_tbInfosの要素が2つしかないからそういうことにしておく
						}
					}
					//グループウィンドウ関係
					if ((ofElem =ofRoot["grpwin"]) != null){
						if (GetInt32(ref subX, "W", ofElem) && GetInt32(ref subY, "H", ofElem)) gwin_size=new Size(subX, subY);
						GetInt32(ref gwin_spdx, "SX", ofElem);
						GetInt32(ref gwin_spdy, "SY", ofElem);
						// IUnpack turns "60;120;80" into {60,120,80}, with any unparsable entry
						// left as 0.
						if (GetString(ref str, "columns1", ofElem)) gwin_col1_width = IUnpack(str);
						if (GetString(ref str, "columns2", ofElem)) gwin_col2_width = IUnpack(str);
						GetString(ref default_group_name, "default", ofElem);
					}
					//同期ウィンドウ関係
					if ((ofElem = ofRoot["synwin"]) != null){
						if (GetInt32(ref subX, "W", ofElem) && GetInt32(ref subY, "H", ofElem)) swin_size = new Size(subX, subY);
						GetInt32(ref swin_spdx, "SX", ofElem);
						GetInt32(ref swin_spdy, "SY", ofElem);
						if (GetString(ref str, "columns", ofElem)) swin_col_width = IUnpack(str);
						
						GetInt32(ref swin_opt_canvasX, "canvasX", ofElem);
						GetInt32(ref swin_opt_canvasY, "canvasY", ofElem);
						GetInt32(ref swin_opt_divide, "divide", ofElem);
						GetBoolean(ref swin_opt_bumpy, "bumpy", ofElem);
						GetBoolean(ref swin_opt_winding, "winding", ofElem);
						GetInt32(ref swin_opt_brightness, "brightness", ofElem);
						GetInt32(ref swin_opt_contrast, "contrast", ofElem);
						GetBoolean(ref swin_opt_autoname, "autoname", ofElem);
						GetInt32(ref swin_opt_maxlength, "length", ofElem);
						GetString(ref swin_opt_ext, "ext", ofElem);
						GetBoolean(ref swin_opt_overwrite, "overwrite", ofElem);
						GetInt32(ref swin_opt_quality, "quality", ofElem);
					}
					//コンテナウィンドウ関係
					if ((ofElem = ofRoot["contwin"]) != null){
						GetBoolean(ref cwin_show, "show", ofElem);
						GetInt32(ref cwin_mode, "mode", ofElem);
						if (GetInt32(ref subX, "X", ofElem) && GetInt32(ref subY, "Y", ofElem)) cwin_pos = new Point(subX, subY);
						// The width comes from "W" and the height from "H1"; "H2" is kept
						// separately in cwin_h2.
						if (GetInt32(ref subX, "W", ofElem) && GetInt32(ref subY, "H1", ofElem)) cwin_size = new Size(subX, subY);
						// A negative coordinate asks for a default spot near the bottom-right of
						// the working area. With a 1920×1040 working area and a width of 300, the
						// window is placed at (1615, 1035). This check uses cwin_pos even when the
						// X and Y attributes were absent.
						if (cwin_pos.X < 0 || cwin_pos.Y < 0) { //コンテナウィンドウの初期表示位置
							cwin_pos.X = SystemInformation.WorkingArea.Width - cwin_size.Width - 5;
							cwin_pos.Y = SystemInformation.WorkingArea.Height - 5;
						}
						GetInt32(ref cwin_h2, "H2", ofElem);
						if (GetString(ref str, "columns", ofElem)) cwin_col_width = IUnpack(str);
						if (GetInt32(ref subX, "TIP_OFFX", ofElem) && GetInt32(ref subY, "TIP_OFFY", ofElem)) cwin_tip_offset = new Point(subX, subY);
						GetDouble(ref cwin_opacity1, "opacity1", ofElem);
						GetDouble(ref cwin_opacity2, "opacity2", ofElem);
						GetBoolean(ref cwin_stamp_history, "stamp_history", ofElem);
						GetBoolean(ref cwin_move_neighbor, "move_neighbor", ofElem);
						GetBoolean(ref cwin_omit_double_click, "omit_double_click", ofElem);
					}
					//フォルダ･一覧関係
					if ((ofElem = ofRoot["treelist"]) != null){
						GetInt32(ref treelist_spl, "spl", ofElem);
						GetInt32(ref tree_indent, "indent", ofElem);
						if (GetString(ref str, "columns3", ofElem)) list_col_width = IUnpack(str);
						if (GetString(ref str, "orders3", ofElem)) list_col_order = IUnpack(str);
						GetColor(ref color_fg_normal, "fg_normal", ofElem);
						GetColor(ref color_fg_notexists, "fg_notexists", ofElem);
						GetColor(ref color_fg_notentry, "fg_notentry", ofElem);
						GetColor(ref color_fg_pending, "fg_pending", ofElem);
						GetColor(ref color_fg_notdisp, "fg_notdisp", ofElem);
						GetColor(ref color_fg_folder, "fg_folder", ofElem);
						GetColor(ref color_fg_drag, "fg_drag", ofElem);
						GetColor(ref color_bg_tree, "bg_tree", ofElem);
						GetColor(ref color_bg_folder, "bg_folder", ofElem);
						GetColor(ref color_bg_group, "bg_group", ofElem);
						GetColor(ref color_bg_history, "bg_history", ofElem);
						GetColor(ref color_bg_notdisp, "bg_notdisp", ofElem);
						GetColor(ref color_bg_pending, "bg_pending", ofElem);
						GetColor(ref color_bg_search, "bg_search", ofElem);
						GetString(ref default_folder_name, "default", ofElem);
						GetBoolean(ref list_view_detail, "view_detail", ofElem);
						GetInt32(ref list_tb_image, "tb_image", ofElem);
						GetInt32(ref list_tb_caption, "tb_caption", ofElem);
						GetBoolean(ref list_tb_clear, "tb_clear", ofElem);
					}
					//ツールチップ関係
					if ((ofElem = ofRoot["tooltip"]) != null){
						// Each character of "enables" becomes one flag, so "101" gives {true,
						// false, true}.
						if (GetString(ref str, "enables", ofElem)) tooltip_enables = BUnpack(str);
						GetInt32(ref tooltip_width, "width", ofElem);
						GetInt32(ref tooltip_offx, "offx", ofElem);
						GetInt32(ref tooltip_offy, "offy", ofElem);
					}
					//ビュー関係
					if ((ofElem = ofRoot["preview"]) != null){
						GetInt32(ref pb_spl, "spl", ofElem);
						GetColor(ref color_bg_display, "bg_display", ofElem);
						GetColor(ref color_multi_except, "multi_except", ofElem);
						GetColor(ref color_multi_border, "multi_border", ofElem);
						GetColor(ref color_fg_taskbar, "fg_taskbar", ofElem);
						GetColor(ref color_bg_original, "bg_original", ofElem);
						GetColor(ref color_over, "over", ofElem);
						GetColor(ref color_under, "under", ofElem);
						GetInt32(ref color_opacity, "opacity", ofElem);
						GetBoolean(ref bool_show_taskbar, "show_taskbar", ofElem);
						GetInt32(ref color_opacity_taskbar, "opacity_taskbar", ofElem);
					}
					//定数関係
					if ((ofElem = ofRoot["constants"]) != null) {
						GetString(ref consts_image, "image", ofElem);
						GetString(ref consts_exts1, "exts1", ofElem);
						GetInt32(ref consts_resize_X_max, "resizeX", ofElem);
						GetInt32(ref consts_resize_Y_max, "resizeY", ofElem);
						GetInt32(ref consts_auto_X_max, "autoX", ofElem);
						GetBoolean(ref consts_stay_after_movecopy, "stay_after_movecopy", ofElem);
						GetInt32(ref consts_drag_from_outside, "drag_from_outside", ofElem);
						GetInt32(ref consts_backup_period, "backup_period", ofElem);
					}
					//タイマー
					if ((ofElem = ofRoot["timer"]) != null) {
						GetString(ref timer_period, "period", ofElem);
						GetInt32(ref timer_delay, "delay", ofElem);
					}
					//フォント
					if ((ofElem = ofRoot["font"]) != null) {
						GetString(ref font_name, "name", ofElem);
						GetFloat(ref font_size1, "size1", ofElem);
						GetFloat(ref font_size2, "size2", ofElem);
						GetFloat(ref font_size3, "size3", ofElem);
					}
					//一番上
					if ((ofElem = ofRoot["root"]) != null) {
						// Path.Combine leaves an absolute "root" value as it is, while a relative
						// one is placed under the user directory.
						path_root = GetUserPath(ofElem.InnerText);
					}
					//一番最近に表示したやつ
					if ((ofElem = ofRoot["last_browse"]) != null) {
						nowBrowseData = LoadBrowseData(ofElem);
					}
					//トップメニューエントリに設定されたやつ
					if ((ofElem = ofRoot["home_browse"]) != null) {
						homeBrowseData = LoadBrowseData(ofElem);
					}
					//展開してたフォルダツリー
					if ((ofElem = ofRoot["folder"]) != null) {
						folder_tree_expanded = new List<string>();
						GetBoolean(ref folder_tree_resume_expands, "resume", ofElem);
						// Each child's text is a folder path, resolved against the user directory
						// unless it is absolute.
						foreach(XmlElement ofRecord in ofElem.ChildNodes) folder_tree_expanded.Add(GetUserPath(ofRecord.InnerText));
					}
					//画像データベース
					if ((ofElem = ofRoot["papers"]) != null) {
						// Reading papers from XML also means Setup will skip papers.TXT.
						new_db_papers = false;
						Paper pp;
						// The range starts from the configured limits, with the Y limit negated so
						// that Math.Min can track it. With resizeX 3, resizeY 2 and papers resized
						// to 5, -4 and 999, the result is X_max 5 and Y_max 4.
						int maxx2 = consts_resize_X_max;
						int maxy2 = -consts_resize_Y_max;
						int[] origin;
						foreach (XmlElement ofRecord in ofElem.ChildNodes) {
							string originText;
							// Reset for each record so that an attribute missing on one paper
							// yields 0, an empty string or null instead of the previous paper's
							// value.
							i = subX = subY = 0;
							str = subText = originText = string.Empty;
							origin = null;
							// Paper paths are stored relative to path_root, which this method has
							// already set from the "root" section above when it was present.
							if(GetString(ref str, "path", ofRecord)) str = GetPaperRootPath(str);
							GetInt32(ref subX, "layout", ofRecord);
							GetInt32(ref subY, "resize2", ofRecord);
							if (GetString(ref originText, "origin", ofRecord)) origin = IUnpack(originText);
							GetInt32(ref i, "count", ofRecord);
							GetString(ref subText, "display", ofRecord);
							db_papers.Add(pp = new Paper(str, subX, subY, origin, i, subText));
							// A resize value of 999 is left out of the range calculation.
							if (pp.resize == 999) continue;
							maxx2 = Math.Max(maxx2, pp.resize);
							maxy2 = Math.Min(maxy2, pp.resize);
						}
						if (maxx2 != consts_resize_X_max) consts_resize_X_max = maxx2;
						if (-maxy2 != consts_resize_Y_max) consts_resize_Y_max = -maxy2;
					}
					//画像グループ
					if ((ofElem = ofRoot["pgroups"]) != null) {
						// Groups read from XML mark the group list as editable, which lets
						// SavePaperGroupsText write groups.TXT later.
						edit_pgroups = true;
						new_paper_groups = false;
						pgroups = LoadPaperGroupsXml(ofElem);
					}
					//検索窓
					if ((ofElem = ofRoot["search"]) != null) {
						GetInt32(ref search_max, "max", ofElem);
						GetInt32(ref search_width, "width2", ofElem);
						GetString(ref search_implicit, "implicit", ofElem);
						GetInt32(ref search_timeout, "timeout", ofElem);
						GetInt32(ref history_expire, "expire", ofElem);
						// The keyword list is replaced, not appended to, and each child element
						// contributes its text in document order.
						search_keywords = new List<string>();
						foreach (XmlElement ofRecord in ofElem.ChildNodes) search_keywords.Add(ofRecord.InnerText);
					}
					success = true;
				}catch(Exception e) {
					// Ends the process, so a failed load never returns false to Setup.
					ErrorExit(e.Message+"\r\n"+e.StackTrace);
				}
			}
			return success;
		}

		//XMLのElementからブラウズデータを取り込む
		private static BrowseData LoadBrowseData(XmlElement inE) {
			string str = string.Empty;
			XmlElement ofElem;
			BrowseData of = new BrowseData();
			if (GetString(ref str, "mode", inE)) of.mode = (DispMode)(Enum.Parse(typeof(DispMode), str));
			if ((ofElem = inE["arg"]) != null) {
				if (of.mode == DispMode.フォルダ) {
					of.arg = GetPaperRootPath(ofElem.InnerText); //フォルダモードだから読み込んだ引数のパスはルート相対パスになっているはず
				} else {
					of.arg = ofElem.InnerText;
				}
			}
			if ((ofElem = inE["selects"]) != null) {
				// The array is sized to the number of child nodes, and each child's text is
				// resolved against path_root.
				of.selects = new string[ofElem.ChildNodes.Count];
				int i = 0; //受け取ったXMLには子要素が2つ以上含まれているかもしれないので対策
				foreach (XmlElement ofRecord in ofElem.ChildNodes) of.selects[i++] = GetPaperRootPath(ofRecord.InnerText); //このパスもルート相対パス
			}
			return of;
		}

		//---------- DBファイルのロード ----------
		private static void LoadPapers(string path) {
			if (File.Exists(path)){
				try{
					string str, subText = string.Empty;
					string[] array;
					int i;
					Paper pp;
					int maxx2 = consts_resize_X_max;
					int maxy2 = -consts_resize_Y_max;
					using (StreamReader sr = new StreamReader(path)) {
						if (sr.ReadLine() == "[WPS_PAPERS_1]") {
							while ((str = sr.ReadLine()) != null) {
								array = Unpack(str);
								// More than seven pieces means the path itself contained ';' or
								// ','. The last six pieces are kept, and the path is taken as the
								// start of the raw line before them. Because both separators are
								// one character long, joining with ';' gives the same length: in
								// "a;b\c.jpg;1;2;3;4;5;x" the tail "1;2;3;4;5;x" is 11 characters,
								// which leaves "a;b\c.jpg" as the path.
								if (array.Length > 7) array = new[]{ str.Substring(0, str.Length - string.Join(";", array, array.Length - 6, 6).Length - 1) }.Concat(array.Skip(array.Length - 6)).ToArray(); //パスに ; や , があったらつなぎ直す
								// Lines with fewer than seven fields are skipped without error.
								if (array.Length == 7) {
									// A leading '>' stands for the parent folder of the last line
									// that gave a full path. After "cats\a.jpg", the line
									// ">\b.jpg" becomes "cats\b.jpg".
									if (array[0].StartsWith(">")) { //> は直前の行と同じ親フォルダという印
										array[0] = array[0].Replace(">", subText);
									} else {
										// The parent is everything before the last backslash; a
										// path without a backslash, or one that starts with it,
										// resets the remembered parent to empty.
										if ((i = array[0].LastIndexOf("\\")) > 0) {
											subText = array[0].Substring(0, i);
										}else {
											subText = string.Empty;
										}
									}
									// int.Parse throws on a malformed number, and the catch below
									// then ends the process.
									db_papers.Add(pp = new Paper(
										GetPaperRootPath(array[0])
										, int.Parse(array[1])
										, int.Parse(array[2])
										, new int[]{ int.Parse( array[3] ), int.Parse( array[4] ) }
										, int.Parse(array[5])
										, array[6]
									));
									if (pp.resize==999) continue;
									maxx2 = Math.Max(maxx2, pp.resize);
									maxy2 = Math.Min(maxy2, pp.resize);
									continue;
								}
							}
							if (maxx2 != consts_resize_X_max) consts_resize_X_max = maxx2;
							if (-maxy2 != consts_resize_Y_max) consts_resize_Y_max = -maxy2;
						}
					}
				}catch(Exception e) {
					ErrorExit(e.Message+"\r\n"+e.StackTrace);
				}
			}
		}

		//テキストファイルからグループの情報を読み込む
		public static List<PaperGroup> LoadPaperGroupsText(string path) {
			List<PaperGroup> pgroups = new List<PaperGroup>();
			if (File.Exists(path)) {
				try {
					using(StreamReader sr = new StreamReader(path)) {
						if (sr.ReadLine() == "[WPS_GROUPS_1]") {
							string str;
							while ((str = sr.ReadLine()) != null) {
								// At the end of the file this id can be null, and the group is
								// then still created with it.
								string id = sr.ReadLine();
								PaperGroup pg = new PaperGroup(str, id);
								while ((str = sr.ReadLine()) != null && str.Length>0) pg.paths.Add(GetPaperRootPath(str)); //空行か nullになるまで
								pgroups.Add(pg);
							}
						}
					}
				}catch(Exception e) {
					ErrorExit(e.Message+"\r\n"+e.StackTrace);
				}
			}
			return pgroups;
		}

		//XMLファイルからグループの情報を読み込む
		public static List<PaperGroup> LoadPaperGroupsXml(string path) {
			XmlDocument ofXml = new XmlDocument();
			ofXml.XmlResolver = null;
			ofXml.Load(path);
			XmlElement ofElem = ofXml.DocumentElement;
			return ofElem!=null && ofElem.Name=="pgroups" ? LoadPaperGroupsXml(ofElem) : null;
		}

		/// <summary>
		/// str and id are declared once outside the loop, so a group element without a title or id
		/// attribute takes the value from the group before it. Each child of a group contributes
		/// one path, resolved against path_root.
		/// </summary>
		private static List<PaperGroup> LoadPaperGroupsXml(XmlElement inE) {
			string str = string.Empty;
			string id = string.Empty;
			List<PaperGroup> pgroups = new List<PaperGroup>();
			foreach(XmlElement ofElem in inE.ChildNodes) {
				GetString(ref str, "title", ofElem);
				GetString(ref id, "id", ofElem);
				PaperGroup pg = new PaperGroup(str, id);
				foreach(XmlElement ofRecord in ofElem.ChildNodes) {
					pg.paths.Add(GetPaperRootPath(ofRecord.InnerText));
				}
				pgroups.Add(pg);
			}
			return pgroups;
		}

		//---------- 設定情報の保存 ----------
		public static void SavePref() {
			XmlTextWriter ofXw = new XmlTextWriter(prefPath, Encoding.UTF8);
			ofXw.Formatting = Formatting.Indented;
			ofXw.WriteStartDocument();
			ofXw.WriteStartElement("pref");
			ofXw.WriteAttributeString("id", "WPS");
			ofXw.WriteAttributeString("version", "0.120b");

			//メインウィンドウ関係
			ofXw.WriteStartElement("mainwin");
			ofXw.WriteAttributeString("X", mwin_pos.X.ToString());
			ofXw.WriteAttributeString("Y", mwin_pos.Y.ToString());
			ofXw.WriteAttributeString("W", mwin_size.Width.ToString());
			ofXw.WriteAttributeString("H", mwin_size.Height.ToString());
			ofXw.WriteAttributeString("spl", mwin_spl.ToString());
			// One tbinfo element is written per array slot, and LoadPref reads them back in the
			// same order.
			foreach (ToolBarInfo of in mwin_tbInfos) {
				ofXw.WriteStartElement("tbinfo");
				ofXw.WriteAttributeString("dock", of.dock.ToString());
				ofXw.WriteAttributeString("X", of.position.X.ToString());
				ofXw.WriteAttributeString("Y", of.position.Y.ToString());
				ofXw.WriteEndElement();
			}
			ofXw.WriteEndElement();

			//グループウィンドウ関係
			ofXw.WriteStartElement("grpwin");
			ofXw.WriteAttributeString("W", gwin_size.Width.ToString());
			ofXw.WriteAttributeString("H", gwin_size.Height.ToString());
			ofXw.WriteAttributeString("SX", gwin_spdx.ToString());
			ofXw.WriteAttributeString("SY", gwin_spdy.ToString());
			// IPack joins with ';', which IUnpack reads back.
			ofXw.WriteAttributeString("columns1", IPack(gwin_col1_width));
			ofXw.WriteAttributeString("columns2", IPack(gwin_col2_width));
			ofXw.WriteAttributeString("default", default_group_name);
			ofXw.WriteEndElement();

			//同期ウィンドウ関係
			ofXw.WriteStartElement("synwin");
			ofXw.WriteAttributeString("W", swin_size.Width.ToString());
			ofXw.WriteAttributeString("H", swin_size.Height.ToString());
			ofXw.WriteAttributeString("SX", swin_spdx.ToString());
			ofXw.WriteAttributeString("SY", swin_spdy.ToString());
			ofXw.WriteAttributeString("columns", IPack(swin_col_width));
			
			ofXw.WriteAttributeString("canvasX", swin_opt_canvasX.ToString());
			ofXw.WriteAttributeString("canvasY", swin_opt_canvasY.ToString());
			ofXw.WriteAttributeString("divide", swin_opt_divide.ToString());
			ofXw.WriteAttributeString("bumpy", swin_opt_bumpy.ToString());
			ofXw.WriteAttributeString("winding", swin_opt_winding.ToString());
			ofXw.WriteAttributeString("brightness", swin_opt_brightness.ToString());
			ofXw.WriteAttributeString("contrast", swin_opt_contrast.ToString());
			ofXw.WriteAttributeString("autoname", swin_opt_autoname.ToString());
			ofXw.WriteAttributeString("length", swin_opt_maxlength.ToString());
			ofXw.WriteAttributeString("ext", swin_opt_ext);
			ofXw.WriteAttributeString("overwrite", swin_opt_overwrite.ToString());
			ofXw.WriteAttributeString("quality", swin_opt_quality.ToString());
			ofXw.WriteEndElement();

			//コンテナウィンドウ関係
			ofXw.WriteStartElement("contwin");
			ofXw.WriteAttributeString("show", cwin_show.ToString());
			ofXw.WriteAttributeString("mode", cwin_mode.ToString());
			ofXw.WriteAttributeString("X", cwin_pos.X.ToString());
			ofXw.WriteAttributeString("Y", cwin_pos.Y.ToString());
			ofXw.WriteAttributeString("W", cwin_size.Width.ToString());
			ofXw.WriteAttributeString("H1", cwin_size.Height.ToString());
			ofXw.WriteAttributeString("H2", cwin_h2.ToString());
			ofXw.WriteAttributeString("columns", IPack(cwin_col_width));
			ofXw.WriteAttributeString("TIP_OFFX", cwin_tip_offset.X.ToString());
			ofXw.WriteAttributeString("TIP_OFFY", cwin_tip_offset.Y.ToString());
			// Double and float values are written with the current culture's formatting, and
			// double.Parse and float.Parse in LoadPref read them back the same way.
			ofXw.WriteAttributeString("opacity1", cwin_opacity1.ToString());
			ofXw.WriteAttributeString("opacity2", cwin_opacity2.ToString());
			ofXw.WriteAttributeString("stamp_history", cwin_stamp_history.ToString());
			ofXw.WriteAttributeString("move_neighbor", cwin_move_neighbor.ToString());
			ofXw.WriteAttributeString("omit_double_click", cwin_omit_double_click.ToString());
			ofXw.WriteEndElement();

			//フォルダ・一覧関係
			ofXw.WriteStartElement("treelist");
			ofXw.WriteAttributeString("spl", treelist_spl.ToString());
			ofXw.WriteAttributeString("indent", tree_indent.ToString());
			ofXw.WriteAttributeString("columns3", IPack(list_col_width));
			ofXw.WriteAttributeString("orders3", IPack(list_col_order));
			// ColorTranslator.ToHtml produces either "#RRGGBB" or a known color name, and GetColor
			// accepts both forms.
			ofXw.WriteAttributeString("fg_normal", ColorText(color_fg_normal));
			ofXw.WriteAttributeString("fg_notexists", ColorText(color_fg_notexists));
			ofXw.WriteAttributeString("fg_notentry", ColorText(color_fg_notentry));
			ofXw.WriteAttributeString("fg_pending", ColorText(color_fg_pending));
			ofXw.WriteAttributeString("fg_notdisp", ColorText(color_fg_notdisp));
			ofXw.WriteAttributeString("fg_folder", ColorText(color_fg_folder));
			ofXw.WriteAttributeString("fg_drag", ColorText(color_fg_drag));
			ofXw.WriteAttributeString("bg_tree", ColorText(color_bg_tree));
			ofXw.WriteAttributeString("bg_folder", ColorText(color_bg_folder));
			ofXw.WriteAttributeString("bg_group", ColorText(color_bg_group));
			ofXw.WriteAttributeString("bg_history", ColorText(color_bg_history));
			ofXw.WriteAttributeString("bg_notdisp", ColorText(color_bg_notdisp));
			ofXw.WriteAttributeString("bg_pending", ColorText(color_bg_pending));
			ofXw.WriteAttributeString("bg_search", ColorText(color_bg_search));
			ofXw.WriteAttributeString("default", default_folder_name);
			ofXw.WriteAttributeString("view_detail", list_view_detail.ToString());
			ofXw.WriteAttributeString("tb_image", list_tb_image.ToString());
			ofXw.WriteAttributeString("tb_caption", list_tb_caption.ToString());
			ofXw.WriteAttributeString("tb_clear", list_tb_clear.ToString());
			ofXw.WriteEndElement();

			//ツールチップ関係
			ofXw.WriteStartElement("tooltip");
			ofXw.WriteAttributeString("enables", BPack(tooltip_enables));
			ofXw.WriteAttributeString("width", tooltip_width.ToString());
			ofXw.WriteAttributeString("offx", tooltip_offx.ToString());
			ofXw.WriteAttributeString("offy", tooltip_offy.ToString());
			ofXw.WriteEndElement();

			//画像ビュー関係
			ofXw.WriteStartElement("preview");
			ofXw.WriteAttributeString("spl", pb_spl.ToString());
			ofXw.WriteAttributeString("bg_display", ColorText(color_bg_display));
			ofXw.WriteAttributeString("multi_except", ColorText(color_multi_except));
			ofXw.WriteAttributeString("multi_border", ColorText(color_multi_border));
			ofXw.WriteAttributeString("fg_taskbar", ColorText(color_fg_taskbar));
			ofXw.WriteAttributeString("bg_original", ColorText(color_bg_original));
			ofXw.WriteAttributeString("over", ColorText(color_over));
			ofXw.WriteAttributeString("under", ColorText(color_under));
			ofXw.WriteAttributeString("opacity", color_opacity.ToString());
			ofXw.WriteAttributeString("show_taskbar", bool_show_taskbar.ToString());
			ofXw.WriteAttributeString("opacity_taskbar", color_opacity_taskbar.ToString());
			ofXw.WriteEndElement();

			//定数
			ofXw.WriteStartElement("constants");
			ofXw.WriteAttributeString("image", consts_image);
			ofXw.WriteAttributeString("exts1", consts_exts1);
			ofXw.WriteAttributeString("resizeX", consts_resize_X_max.ToString());
			ofXw.WriteAttributeString("resizeY", consts_resize_Y_max.ToString());
			ofXw.WriteAttributeString("autoX", consts_auto_X_max.ToString());
			ofXw.WriteAttributeString("stay_after_movecopy", consts_stay_after_movecopy.ToString());
			ofXw.WriteAttributeString("drag_from_outside", consts_drag_from_outside.ToString());
			ofXw.WriteAttributeString("backup_period", consts_backup_period.ToString());
			ofXw.WriteEndElement();

			//タイマー
			ofXw.WriteStartElement("timer");
			ofXw.WriteAttributeString("period", timer_period);
			ofXw.WriteAttributeString("delay", timer_delay.ToString());
			ofXw.WriteEndElement();

			//フォント
			ofXw.WriteStartElement("font");
			ofXw.WriteAttributeString("name", font_name);
			ofXw.WriteAttributeString("size1", font_size1.ToString());
			ofXw.WriteAttributeString("size2", font_size2.ToString());
			ofXw.WriteAttributeString("size3", font_size3.ToString());
			ofXw.WriteEndElement();

			//一番上
			ofXw.WriteStartElement("root");
			// Stored relative to the user directory when it lies inside it, and LoadPref combines
			// it back with the user directory.
			ofXw.WriteCData(GetUserRelativePath(path_root));
			ofXw.WriteEndElement();

			//ブラウズデータ
			if (nowBrowseData != null) SaveBrowseData(ofXw, "last_browse", nowBrowseData);
			if (homeBrowseData != null) SaveBrowseData(ofXw, "home_browse", homeBrowseData);

			//展開してたフォルダツリー
			ofXw.WriteStartElement("folder");
			ofXw.WriteAttributeString("resume", folder_tree_resume_expands.ToString());
			// folder_tree_expanded and search_keywords are created only by LoadPref when their
			// sections were present, and both are enumerated here.
			foreach (string str in folder_tree_expanded) {
				ofXw.WriteStartElement("expanded");
				ofXw.WriteCData(GetUserRelativePath(str));
				ofXw.WriteEndElement();
			}
			ofXw.WriteEndElement();

			//検索ウィンドウ
			ofXw.WriteStartElement("search");
			ofXw.WriteAttributeString("max", search_max.ToString());
			ofXw.WriteAttributeString("width2", search_width.ToString());
			ofXw.WriteAttributeString("implicit", search_implicit);
			ofXw.WriteAttributeString("timeout", search_timeout.ToString());
			ofXw.WriteAttributeString("expire", history_expire.ToString());
			foreach (string str in search_keywords) {
				ofXw.WriteStartElement("text");
				ofXw.WriteCData(str);
				ofXw.WriteEndElement();
			}
			ofXw.WriteEndElement();
			
			// Closes the root "pref" element with an explicit end tag.
			ofXw.WriteFullEndElement();
			ofXw.WriteEndDocument();
			// Close flushes the writer and releases the file.
			ofXw.Close();
		}

		//XMLファイルにブラウズデータを保存
		private static void SaveBrowseData(XmlTextWriter inXW, string name, BrowseData inData) {
			inXW.WriteStartElement(name);
			inXW.WriteAttributeString("mode", inData.mode.ToString());
			switch (inData.mode) {
				case DispMode.フォルダ:
					// path_root itself is stored as an empty arg, because
					// Substring(path_root.Length+1) on it would run past the end. On load,
					// GetPaperRootPath("") gives path_root back.
					if (inData.arg == path_root) 
						inData.arg=string.Empty; //ここの arg もまた相対パスが入っている
					else
						inData.arg = GetPaperRootRelativePath(inData.arg);
					break;
				case DispMode.グループ:
					//このモードの時のargは id などそのまま
					break;
				case DispMode.検索:
					break;
				// These modes keep no argument, so an empty one is written.
				case DispMode.履歴:
				case DispMode.未確定:
				case DispMode.未表示:
					inData.arg = string.Empty;
					break;
			}
			inXW.WriteStartElement("arg");
			inXW.WriteCData(inData.arg);
			inXW.WriteEndElement();
			inXW.WriteStartElement("selects");
			// Every selected path is written relative to path_root, matching how LoadBrowseData
			// resolves it.
			foreach (string str in inData.selects) {
				inXW.WriteStartElement("path");
				inXW.WriteCData(GetPaperRootRelativePath(str));
				inXW.WriteEndElement();
			}
			inXW.WriteEndElement();
			// Ends the element opened with the given name.
			inXW.WriteFullEndElement();
		}

		//---------- DBファイルの保存 ----------
		public static void SavePapers() {
			bool backuped = BackupFile(dbpapersPath);
			if (db_papers.Count > 0) {	//DBが空じゃなかったら保存開始
				// Sorting by path puts papers that share a folder next to each other, which the
				// '>' shorthand below depends on.
				SortDatabasePapers();
				using(StreamWriter sw = new StreamWriter(dbpapersPath)) {
					sw.WriteLine("[WPS_PAPERS_1]");
					// "*" cannot equal a real parent, so the first line always carries its full
					// path.
					string last = "*", current, parent; //同じ親を示さない値
					int i;
					foreach(Paper pp in db_papers) {
						current = GetPaperRootRelativePath(pp.path);
						if ((i = current.LastIndexOf("\\")) > 0) {
							parent = current.Substring(0, i);
							// When the parent matches the previous line's parent, it is replaced
							// by '>': "cats\a.jpg" then "cats\b.jpg" are written as "cats\a.jpg"
							// and ">\b.jpg".
							if (parent == last) current = current.Replace(parent, ">");
						} else {
							parent = string.Empty;
						}
						// Seven fields in the order LoadPapers expects, with ox and oy as the two
						// origin values.
						sw.WriteLine(string.Format("{0};{1};{2};{3};{4};{5};{6}", new object[]{ current, pp.layout, pp.resize, pp.ox, pp.oy, pp.count, pp.display}));
						// The uncompressed parent is remembered, so a run of any length keeps
						// using '>'.
						last = parent;
					}
				}
			} else if (backuped) {
				File.Delete(dbpapersPath);
			}
		}

		//---------- グループファイルの保存 ----------
		public static void SavePaperGroupsText() {
			bool backuped = BackupFile(papergroupsPath);
			if (pgroups.Count > 0) {	//グループが空じゃなかったら保存開始
				if (edit_pgroups) SavePaperGroupsText(papergroupsPath, pgroups);
			} else if (backuped) {
				File.Delete(papergroupsPath);
			}
		}

		/// <summary>
		/// Writes the format LoadPaperGroupsText reads: header, then title, id, paths relative to
		/// path_root and an empty line for each group.
		/// </summary>
		public static void SavePaperGroupsText(string path, List<PaperGroup> pgs) {
				using(StreamWriter sw = new StreamWriter(path)) {
					sw.WriteLine("[WPS_GROUPS_1]");
					foreach(PaperGroup pg in pgs) {
						sw.WriteLine(pg.title);
						sw.WriteLine(pg.id);
						foreach(string str in pg.paths) sw.WriteLine(GetPaperRootRelativePath(str));
						sw.WriteLine();
					}
				}
		}

		/// <summary>
		/// Produces a standalone document whose root element is "pgroups", the form
		/// LoadPaperGroupsXml(string) accepts.
		/// </summary>
		public static void SavePaperGroupsXml(string path, List<PaperGroup> pgs) {
			XmlTextWriter ofXw = new XmlTextWriter(path, Encoding.UTF8);
			ofXw.Formatting = Formatting.Indented;
			ofXw.WriteStartDocument();
			SavePaperGroupsXml(ofXw, pgs);
			ofXw.WriteEndDocument();
			ofXw.Close();
		}

		/// <summary>
		/// Paths are written relative to path_root, and the list element is closed with an explicit
		/// end tag.
		/// </summary>
		private static void SavePaperGroupsXml(XmlTextWriter inXW, List<PaperGroup> pgs) {
			inXW.WriteStartElement("pgroups");
			foreach(PaperGroup pg in pgs) {
				inXW.WriteStartElement("pgroup");
				inXW.WriteAttributeString("title", pg.title);
				inXW.WriteAttributeString("id", pg.id);
				foreach(string str in pg.paths) {
					inXW.WriteStartElement("path");
					inXW.WriteCData(GetPaperRootRelativePath(str));
					inXW.WriteEndElement();
				}
				inXW.WriteEndElement();
			}
			inXW.WriteFullEndElement();
		}

		//---------- ファイルのバックアップ ----------
		//papers.txtみたいに失うとマズイものもあるから作っておく
		//バックアップの作成から時間がかなり経っていれば
		//再保存前にもう一度バックアップを上書きしておく
		private static bool BackupFile(string path){
			bool origin_exists;
			if (origin_exists = File.Exists(path)) {
				string backup_path = Path.ChangeExtension(path, ".bak");
				if (!File.Exists(backup_path) || 
					FileSystem.GetFileInfo(path).LastWriteTime - FileSystem.GetFileInfo(backup_path).LastWriteTime > TimeSpan.FromDays(consts_backup_period)
				){
					File.Copy(path, backup_path, true);
				}
			}
			return origin_exists;
		}

		//XMLのエレメントからattrの値だけ取る便利関数
		private static bool GetString(ref string val, string attr, XmlElement inXE) {
			if (inXE.HasAttribute(attr)) {
				val = inXE.GetAttribute(attr);
				return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// int.Parse throws on text that is not an integer, and the exception propagates up to
		/// LoadPref.
		/// </summary>
		private static bool GetInt32(ref int val, string attr, XmlElement inXE) {
			string innerText = null;
			if (GetString(ref innerText, attr, inXE)) {
					val = int.Parse(innerText);
					return true;
			} else {
				return false;
			}
		}
		public static bool GetFloat(ref float val, string attr, XmlElement inXE) {
			string innerText = null;
			if (GetString(ref innerText, attr, inXE)) {
					val = float.Parse(innerText);
					return true;
			} else {
				return false;
			}
		}
		private static bool GetDouble(ref double val, string attr, XmlElement inXE) {
			string innerText = null;
			if (GetString(ref innerText, attr, inXE)) {
					val = double.Parse(innerText);
					return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// bool.Parse accepts "True" and "False" in any letter case, which matches what
		/// bool.ToString writes.
		/// </summary>
		private static bool GetBoolean(ref bool val, string attr, XmlElement inXE) {
			string innerText = null;
			if (GetString(ref innerText, attr, inXE)) {
					val = bool.Parse(innerText);
					return true;
			} else {
				return false;
			}
		}
		/// <summary>
		/// Returns false and leaves val unchanged when the attribute is missing or its text is not
		/// a color.
		/// </summary>
		private static bool GetColor(ref Color val, string attr, XmlElement inXE) {
			string str = string.Empty;
			return GetString(ref str, attr, inXE) ? GetColor(ref val, str) : false;
		}


		//---------- 以下雑用関数 ----------
		//"6"とか"0a"もいけるように
		//色名と区別するため、16進数字だけの時だけ # を補う
		private static bool GetColor(ref Color val, string inText) {
			bool success = false;
			try {
				// Text of three to six hex digits gets a '#' so it is read as a hex code: "ff8800"
				// becomes "#ff8800", while "Red" fails the pattern and is passed on as a color
				// name.
				if (!inText.StartsWith("#") && Regex.IsMatch(inText, "^[0-9a-f]{3,6}$", RegexOptions.IgnoreCase)) inText="#"+inText;
				val = ColorTranslator.FromHtml(inText);
				success = true;
			} catch {}
			return success;
		}
		private static string ColorText(Color inColor) {
			return ColorTranslator.ToHtml(inColor);
		}

		private static string Pack(string[] inArray) {
			// A null or empty array gives an empty string.
			return inArray != null && inArray.Length > 0 ? string.Join(";", inArray) : string.Empty;
		}

		private static string[] Unpack(string inText) {
			// Splits on both ';' and ',', so either separator is accepted on input.
			return inText.Split(';', ',');
		}
		
		private static string IPack(int[] inArray) {
			string[] array = new string[inArray.Length];
			for (int i = 0; i < inArray.Length; i++) array[i] = inArray[i].ToString();
			return Pack(array);
		}

		/// <summary>
		/// Entries that fail to parse are left as 0: "10;x;30" gives {10,0,30}, and an empty string
		/// gives {0}.
		/// </summary>
		public static int[] IUnpack(string inText) {
			string[] array = Unpack(inText);
			int[] values = new int[array.Length];
			for (int i = 0; i < array.Length; i++){
				try {
					values[i] = int.Parse(array[i]);
				} catch{
				}
			}
			return values;
		}

		public static string BPack(bool[] inArray) {
			StringBuilder sb = new StringBuilder();
			// One character per flag: {true,false,true} becomes "101".
			for (int i = 0; i < inArray.Length; i++) sb.Append(inArray[i] ? "1" : "0");
			return sb.ToString();
		}

		public static bool[] BUnpack(string inText) {
			bool[] values = new bool[inText.Length];
			// Any character other than '1' reads as false, and the array is as long as the text.
			for (int i = 0; i < values.Length; i++) values[i] = inText[i] == '1';
			return values;
		}
		
		/// <summary>
		/// db_papers をパス順に並べ替える
		/// </summary>
		public static void SortDatabasePapers() {
			// Orders papers by Utility.ComparePath on their paths; SavePapers relies on this order
			// for its '>' compression.
			db_papers.Sort((Paper x, Paper y) => Utility.ComparePath(x.path, y.path) );
		}

		/// <summary>
		/// Shows the dialog modally over owner, then clears the owner and disposes the box before
		/// returning the button the user chose.
		/// </summary>
		public static DialogResult ShowMessageBox(Form owner, string title) {
			DialogResult of;
			MyMessageBox mmb = new MyMessageBox(title);
			mmb.Owner = owner;
			of = mmb.ShowDialog();
			mmb.Owner = null;
			mmb.Dispose();
			return of;
		}
		#endregion
	}
}
