/*
 * Declares the program's shared vocabulary: the browse modes, list columns, commands, icon sets in
 * three sizes, move/copy choices, tooltip and search enums, and the delegate signatures its
 * classes use for events and callbacks. Enum members take values from 0 upward in the order
 * listed, so inserting or reordering a member shifts the value of every later member and of
 * anything stored or indexed by those values.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace WPS
{
    /// <summary>
    /// Utility.ReplaceBrowsePaths treats the arg of a browse entry in フォルダ mode as a folder path
    /// and rewrites it when paths change; entries in the other modes keep their arg untouched
    /// there.
    /// </summary>
    public enum DispMode
    {
        フォルダ,
        グループ,
        履歴,
        未表示,
        未確定,
        検索
    };

    /// <summary>
    /// The columns run in the same order as the SortBy members of CommandType and the matching
    /// members of SearchElement, which adds None and FullPath in front.
    /// </summary>
    public enum ColumnType
    {
        Name, Parent, Layout, Resize, Origin, Count, Display
    };

    public enum CommandType
    {
        /// <summary>
        /// Each command's numeric value depends on its place in this long list, so appending new
        /// members at the end leaves the values of existing members unchanged.
        /// </summary>
        ShowPaper, ClearPaper, SendToApp, ShowHomePaper, SetHomePaper, ResetHomePaper, ToggleTimer, Period, Layout, Resize, EditOrigin, ResetOrigin, EditCount, ResetCount, StampNow, GoBack, GoForward, BrowseHistory, RefreshAll, RefreshOnly, CleanUpDB, NewFolder, Delete, CopyName, CopyTitle, CopyPath, MoveToParent, OpenParent, Rename, GroupWindow, Synthesis, History, NotDisp, Pending, Search, RemoveKeyword, InsertOption_r, InsertOption_n, InsertOption_w, InsertOption_q, InsertOption_i, InsertOption_s, InsertOption_m, InsertOption_b, SelectAll, SelectAll2, ExpandAllTree, CollapseOtherTree, ExpandLowerTree, CollapseLowerTree, SortByName, SortByParent, SortByLayout, SortByResize, SortByOrigin, SortByCount, SortByDisplay, Shuffle, ChangeListStyle, Option, ShowHideContWindow, WakeupWindow, ExitApp, DisplayPreview, ShowTaskBar, Down, Up, Remove, InsertSkipBlock, EditSkipBlock, CanvasX, CanvasY, Divide, Bampy, Winding, Brightness, Contrast, Synthesis2, ShowPaper2, EnableAutoName, FileTitle, FileExt, EnableOverwrite, JpegQuality, SaveAndShow, DownGroup, UpGroup, Undo1, NewGroup, NewGroupByHistory, DuplicateGroup, RemoveGroup, ExportGroup, ImportGroup, Undo2, RemoveNotFound, RemoveDuplicate, SelectGroup, ShowHideList, ReturnToOrigin, StampHistory, MoveNeighbor
    };

    public enum IconType16
    {
        Base, Down, ExitApp, GoBack, GoForward, Group, History, Layout, MoveToParent, Resize, ReturnToOrigin, ShowHideList, Skip, Start, Stop, Up, Wakeup
    };

    public enum IconType16B
    {
        Root, FolderClose, FolderOpen, Jpg, Png, Bmp, Webp, Gif, Other
    };

    public enum IconType24
    {
        Display, Home, Start, Stop, Origin, Count, Refresh, GoBack, GoForward, NewFolder, Delete, OpenParent, Group, Synthesis, History, Up, Down, Undo, Copy, Export, Import, MoveToParent, Tree, Sort, Save, Skip, Thumbnail, Detail, Option
    };

    /// <summary>
    /// None is value 0, which is also the default of an unset MoveCopyOption field.
    /// </summary>
    public enum MoveCopyOption
    {
        None, OverWrite, Rename, Skip, Abort
    };

    // イベントハンドラとしてデリゲートを定義
    public delegate void PaperEventHandler(Paper p);
    public delegate void NoArgEventHandler();
    public delegate void StringEventHandler(string s);
    public delegate void BrowseData2EventHandler(BrowseData d1, BrowseData d2);
    public delegate void String2EventHandler(string s1, string s2);
    public delegate void IntegerEventHandler(int x);
    public delegate void LongEventHandler(long x);
    public delegate void BooleanEventHandler(bool b);
    public delegate void StringsEventHandler(string[] ss);
    public delegate void CommandEventHandler(CommandType t);
    /// <summary>
    /// The Ret delegates let the raiser get a value back from a handler; with several subscribers
    /// only the last handler's return value reaches the caller.
    /// </summary>
    public delegate List<string> RetListStringEventHandler();
    public delegate string[] RetStringsEventHandler();
    public delegate bool RetBooleanEventHandler();
    /// <summary>
    /// The Task-returning delegates let the raiser await the handler's asynchronous work.
    /// </summary>
    public delegate Task TaskStringEventHandler(string s);
    public delegate bool SelectTreeEventHandler(string s);
    public delegate Task<bool> RestoreBrowseDataEventHandler(BrowseData d);
    public delegate Task MoveCopyFilesEventHandler(string d, string[] s, DragDropEffects e);

    public enum ToolTipExContentType
    {
        Title, Text
    };

    // Preference.tooltip_enables の添字（0：メインウィンドウ）
    public enum ToolTipPlace
    {
        application
    };

    public enum SearchElement
    {
        None, FullPath, Name, Parent, Layout, Resize, Origin, Count, Display
    };

    /// <summary>
    /// NONE is value 0, the default of an unset SearchOperator, just as None is for SearchElement.
    /// </summary>
    public enum SearchOperator
    {
        NONE, REGEX, EQ, GT, LT, GE, LE
    };
}
