using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace tbmgr.Service
{
    /// <summary>
    /// Win32 GetLastInputInfo needs cbSize set to the size of this struct before the call. dwTime
    /// is a tick count in milliseconds.
    /// </summary>
    internal struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }

    /// <summary>
    /// This is backed by long because WS_POPUP (0x80000000) exceeds int.MaxValue. Some values share
    /// bits: WS_TABSTOP equals WS_MAXIMIZEBOX (0x10000), and WS_GROUP equals WS_MINIMIZEBOX
    /// (0x20000). The meaning depends on whether the window is a control or a top-level window.
    /// </summary>
    public enum WindowStyles : long
    {
        /// <summary>The window has a thin-line border</summary>
        WS_BORDER = 0x800000L,

        /// <summary>The window has a title bar (includes the WS_BORDER style).</summary>
        WS_CAPTION = 0xc00000L,

        /// <summary>The window is a child window. A window with this style
        /// cannot have a menu bar. This style cannot be used with the
        /// WS_POPUP style.</summary>
        WS_CHILD = 0x40000000L,

        /// <summary>Excludes the area occupied by child windows when drawing
        /// occurs within the parent window. This style is used when creating
        /// the parent window.</summary>
        WS_CLIPCHILDREN = 0x2000000L,

        /// <summary>
        /// Clips child windows relative to each other; that is, when a
        /// particular child window receives a WM_PAINT message, the
        /// WS_CLIPSIBLINGS style clips all other overlapping child windows
        /// out of the region of the child window to be updated. If WS_CLIPSIBLINGS
        /// is not specified and child windows overlap, it is possible, when drawing
        /// within the client area of a child window, to draw within the client area
        /// of a neighboring child window.
        /// </summary>
        WS_CLIPSIBLINGS = 0x4000000L,

        /// <summary>The window is initially disabled.</summary>
        WS_DISABLED = 0x8000000L,

        /// <summary>The window has a border of a style typically used with dialog boxes.
        /// A window with this style cannot have a title bar.</summary>
        WS_DLGFRAME = 0x400000L,

        /// <summary>
        /// The window is the first control of a group of controls. The group consists of
        /// this first control and all controls defined after it, up to the next control with
        /// the WS_GROUP style. The first control in each group usually has the WS_TABSTOP style
        /// so that the user can move from group to group. The user can subsequently change the
        /// keyboard focus from one control in the group to the next control in the group by using
        /// the direction keys.
        ///
        /// You can turn this style on and off to change dialog box navigation. To change a
        /// control's grouping, use the SetWindowLong() function.
        /// </summary>
        WS_GROUP = 0x20000L,

        /// <summary>The window has a horizontal scroll bar.</summary>
        WS_HSCROLL = 0x100000L,

        /// <summary>The window is initially maximized.</summary>
        WS_MAXIMIZE = 0x1000000L,

        /// <summary>The window has a maximize button. Cannot be combined with
        /// the WS_EX_CONTEXTHELP style. The WS_SYSMENU style must also be
        /// specified.</summary>
        WS_MAXIMIZEBOX = 0x10000L,

        /// <summary>The window is initially minimized.</summary>
        WS_MINIMIZE = 0x20000000L,

        /// <summary>The window has a minimize button. Cannot be combined with
        /// the WS_EX_CONTEXTHELP style. The WS_SYSMENU style must also be
        /// specified.</summary>
        WS_MINIMIZEBOX = 0x20000L,

        /// <summary>The window is an overlapped window. An overlapped window
        /// has a title bar and a border.</summary>
        WS_OVERLAPPED = 0x0L,

        /// <summary>The window is an overlapped window.</summary>
        WS_OVERLAPPEDWINDOW = WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_SIZEFRAME | WS_MINIMIZEBOX | WS_MAXIMIZEBOX,

        /// <summary>The window is a pop-up window. This style cannot be used with
        /// the WS_CHILD style.</summary>
        WS_POPUP = 0x80000000L,

        /// <summary>The window is a pop-up window. The WS_CAPTION and
        /// WS_POPUPWINDOW styles must be combined to make the window menu visible.</summary>
        WS_POPUPWINDOW = WS_POPUP | WS_BORDER | WS_SYSMENU,

        /// <summary>The window has a sizing border.</summary>
        WS_SIZEFRAME = 0x40000L,

        /// <summary>The window has a window menu on its title bar. The WS_CAPTION
        /// style must also be specified.</summary>
        WS_SYSMENU = 0x80000L,

        /// <summary>
        /// The window is a control that can receive the keyboard focus when the user presses the TAB key.
        /// Pressing the TAB key changes the keyboard focus to the next control with the WS_TABSTOP style.
        ///
        /// You can turn this style on and off to change dialog box navigation. To change a control's
        /// keyboard navigation, use the SetWindowLong() function to turn the WS_TABSTOP style on or off
        /// after the window has been created.
        /// </summary>
        WS_TABSTOP = 0x10000L,

        /// <summary>The window is initially visible.
        /// This style can be turned on and off by using the ShowWindow() or SetWindowPos() function.</summary>
        WS_VISIBLE = 0x10000000L,

        /// <summary>The window has a vertical scroll bar.</summary>
        WS_VSCROLL = 0x200000L
    }

    /// <summary>
    /// The GWL values are negative indexes for Get/SetWindowLong. The DWLP values are byte offsets
    /// into a dialog's extra window memory.
    /// </summary>
    public enum WindowLongFlags : int
    {
        GWL_EXSTYLE = -20,
        GWLP_HINSTANCE = -6,
        GWLP_HWNDPARENT = -8,
        GWL_ID = -12,
        GWL_STYLE = -16,
        GWL_USERDATA = -21,
        GWL_WNDPROC = -4,
        DWLP_USER = 0x8,
        DWLP_MSGRESULT = 0x0,
        DWLP_DLGPROC = 0x4
    }

    public enum Placement : long
    {
        WIN_NORMAL = 0,
        WIN_MINIMIZED = 1,
        WIN_MAXIMIZED = 2,
    }


    /// <summary>
    /// Explicit layout overlays mi, ki and hi as a union. Only the member that matches type holds
    /// valid data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct INPUT
    {

        /// <summary>
        /// type selects which of the overlaid members is read.
        /// </summary>
        [FieldOffset(0)]
        public int type;

        [FieldOffset(8)]
        public MOUSEINPUT mi;

        [FieldOffset(8)]
        public KEYBDINPUT ki;

        [FieldOffset(8)]
        public HARDWAREINPUT hi;
    }

    public struct HARDWAREINPUT
    {
        uint uMsg;
        ushort wParamL;
        ushort wParamH;
    }


    public struct KEYBDINPUT
    {
        public ushort wVk;
        public ushort wScan;
        public uint dwFlags;
        public uint time;
        public IntPtr dwExtraInfo;
    }


    public struct MOUSEINPUT
    {
        int dx;
        int dy;
        uint mouseData;
        uint dwFlags;
        uint time;
        IntPtr dwExtraInfo;
    }


    /// <summary>
    /// Only D_1 is set explicitly, to 101. The rest follow as 102 through 107, so reordering them
    /// changes their values.
    /// </summary>
    public enum enDAttrinbuteAppUsageType
    {
        D_1 = 101,
        D_2,
        D_3,
        D_4,
        D_5,
        D_6,
        D_7
    }

    /// <summary>
    /// The values are fixed explicitly, so reordering the members does not change them.
    /// </summary>
    public enum SignatureTypes
    {
        HMACSHA1 = 0,
        PLAINTEXT = 1,
        RSASHA1 = 2
    }

    public enum tbEventSubscriptionType
    {
        TBEVENT_TEST_SMTP_RESULT
    }
}
