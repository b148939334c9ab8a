/*
 * Wraps user32, advapi32 and kernel32 calls behind two helpers. GetWindowsPlacement finds a
 * top-level window by its exact title and maps its show state to Placement. CheckAuthPassword
 * tries an interactive logon as the current Windows user with the given password and frees the
 * token right away.
 */
using System;
using System.Runtime.InteropServices;

namespace tcshext.Service
{
    /// <summary>
    /// Window lookup over user32, found by exact title, and the check of the Windows logon
    /// password over advapi32.
    /// </summary>
    public static class WinIdle
    {
        /// <summary>
        /// A null class name matches a window of any class, so only the title decides which window
        /// is found.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                                             int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order the native WINDOWPLACEMENT expects when
        /// the struct is passed by ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// A window that cannot be found counts as normal.
        /// </summary>
        public static Placement GetWindowsPlacement(string windowTitle)
        {
            WINDOWPLACEMENT wp = new WINDOWPLACEMENT();
            // GetWindowPlacement requires the length field to hold the struct size before the
            // call.
            wp.length = Marshal.SizeOf(wp);
            IntPtr hWnd = FindWindow(null, windowTitle);
            // Because of short-circuiting, GetWindowPlacement is not called when no window has
            // that title.
            if (hWnd == IntPtr.Zero || !GetWindowPlacement(hWnd, ref wp))
            {
                return Placement.WIN_NORMAL;
            }
            // Only showCmd 2 and 3 are told apart; any other value, such as 1 for a normal window,
            // gives WIN_NORMAL.
            switch (wp.showCmd)
            {
                case SW_SHOWMINIMIZED: return Placement.WIN_MINIMIZED;
                case SW_SHOWMAXIMIZED: return Placement.WIN_MAXIMIZED;
                default: return Placement.WIN_NORMAL;
            }
        }

        /// <summary>
        /// True when the password logs the current Windows user on.
        /// </summary>
        public static bool CheckAuthPassword(string password)
        {
            IntPtr token;
            // The account is the process's user and domain from Environment, so only the current
            // user's password can succeed.
            if (!LogonUser(Environment.UserName, Environment.UserDomainName, password,
                           LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                // A wrong password and any other logon failure both give false.
                return false;
            }
            // The token only proves that the logon worked, so it is closed at once and no handle
            // stays open.
            CloseHandle(token);
            return true;
        }
    }
}
