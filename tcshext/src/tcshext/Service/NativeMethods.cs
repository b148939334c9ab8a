/*
 * Constants and a struct for Win32 window and input calls, plus enums naming event subscriptions
 * and email templates. WindowStyles and Placement use long, and the rest use int.
 */
namespace tcshext.Service
{
    public enum tbEventSubscriptionType : int
    {
        /// <summary>
        /// Subscribe this to get the result of the test email sent from the TBGUI
        /// </summary>
        TBEVENT_TEST_SMTP_RESULT = 0x00,
    }


    /// <summary>
    /// Values run from 0 to 9, but the Text and HTML pairs are listed in different orders, so the
    /// HTML value is not always the Text value plus one.
    /// </summary>
    public enum EmailTemplateType : int
    {
        AcceptText,
        AcceptHTML,
        ConfirmText,
        ConfirmHTML,
        InviteText,
        InviteHTML,
        DeleteTBHTML,
        DeleteTBText,
        TestEmailHTML,
        TestEmailText
    }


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

    /// <summary>
    /// Composite styles are ORs of single bits; for example, 0xCF0000 combines caption, system
    /// menu, size frame, minimize box and maximize box.
    /// </summary>
    public enum WindowStyles : long
    {
        WS_BORDER = 0x00800000L,
        WS_CAPTION = 0x00C00000L,
        WS_CHILD = 0x40000000L,
        WS_CLIPCHILDREN = 0x02000000L,
        WS_CLIPSIBLINGS = 0x04000000L,
        WS_DISABLED = 0x08000000L,
        WS_DLGFRAME = 0x00400000L,
        WS_GROUP = 0x00020000L,
        WS_HSCROLL = 0x00100000L,
        WS_MAXIMIZE = 0x01000000L,
        WS_MAXIMIZEBOX = 0x00010000L,
        WS_MINIMIZE = 0x20000000L,
        WS_MINIMIZEBOX = 0x00020000L,
        WS_OVERLAPPED = 0x00000000L,
        WS_OVERLAPPEDWINDOW = 0xCF0000L,
        WS_POPUP = 0x80000000L,
        WS_POPUPWINDOW = 0x80880000L,
        WS_SIZEFRAME = 0x00040000L,
        WS_SYSMENU = 0x00080000L,
        WS_TABSTOP = 0x00010000L,
        WS_VISIBLE = 0x10000000L,
        WS_VSCROLL = 0x00200000L
    }

    public enum Placement : long
    {
        WIN_NORMAL = 0,
        WIN_MINIMIZED = 1,
        WIN_MAXIMIZED = 2
    }

   

    /// <summary>
    /// Same layout as the Win32 LASTINPUTINFO; cbSize must hold the struct size, 8 bytes, before
    /// the struct is passed to GetLastInputInfo to fill dwTime.
    /// </summary>
    internal struct LASTINPUTINFO
    {
        public uint cbSize;

        public uint dwTime;
    }
}
