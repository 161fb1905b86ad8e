/*
 * Declares user32 window functions and constants for finding, enumerating and inspecting top-level
 * windows and for sending them messages; every window handle is passed as an int.
 */
using System.Text;
using System.Runtime.InteropServices;

using System.Linq.Expressions;

using Tools.Utilities;

using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Tools.Utilities.Util
{
    public static class NativeWin32
    {
        public delegate int EnumWindowsProcDelegate(int hWnd, int lParam);

        /// <summary>
        /// Sent through SendMessage with WM_SYSCOMMAND, SC_CLOSE asks a window to close as its
        /// system menu's Close command would.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_CLOSE = 0xF060;

        const int GWL_EXSTYLE = -20;
        const int WS_EX_TOOLWINDOW = 0x00000080;
        const int WS_EX_APPWINDOW = 0x00040000;

        /// <summary>
        /// Values for GetWindow's wCmd argument.
        /// </summary>
        public const int GW_HWNDFIRST = 0;
        public const int GW_HWNDLAST = 1;
        public const int GW_HWNDNEXT = 2;
        public const int GW_HWNDPREV = 3;
        public const int GW_OWNER = 4;
        public const int GW_CHILD = 5;

        /// <summary>
        /// Returns 0 when no window matches; a null argument matches any class or title.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern int SendMessage(int hWnd, // handle to destination window 
            uint Msg, // message
            int wParam, // first message parameter 
            int lParam // second message parameter
        );

        [DllImport("user32.dll")]
        public static extern int SetForegroundWindow(int hWnd);

        /// <summary>
        /// Calls the delegate once per top-level window until it returns 0.
        /// </summary>
        [DllImport("user32")]
        public static extern int EnumWindows(EnumWindowsProcDelegate lpEnumFunc, int lParam);

        /// <summary>
        /// Fills the builder with at most nMaxCount - 1 characters plus a terminator; the length is
        /// not returned.
        /// </summary>
        [DllImport("User32.Dll")]
        public static extern void GetWindowText(int hWnd, StringBuilder lpString, int nMaxCount);

        /// <summary>
        /// Binds to GetWindowLongA, so it reads a 32-bit value.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetWindowLongA")]
        public static extern int GetWindowLongPtr(int hwnd, int nIndex);

        [DllImport("user32")]
        public static extern int GetParent(int hwnd);

        [DllImport("user32")]
        public static extern int GetWindow(int hwnd, int wCmd);

        [DllImport("user32")]
        public static extern int IsWindowVisible(int hwnd);

        [DllImport("user32")]
        public static extern int GetDesktopWindow();

    }
}
