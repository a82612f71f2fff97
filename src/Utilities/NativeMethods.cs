/*
 * Declares the Win32 functions the program calls through platform invoke. They cover reading a
 * value from an INI-style profile file, sending window messages, including a mouse move whose
 * lParam is a point, and moving a window under a new parent. They also cover putting an enhanced
 * metafile on the clipboard and releasing GDI handles. The clipboard functions follow the Win32
 * order: OpenClipboard first, then EmptyClipboard and SetClipboardData, and CloseClipboard last.
 */
namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Win32 functions called through platform invoke.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The Win32 message code for a mouse move.
        /// </summary>
        public const int WM_MOUSEMOVE = 0x0200;

        /// <summary>
        /// A point in client coordinates, passed by value as the lParam of a mouse message.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NativePoint
        {
            /// <summary>
            /// Sequential layout keeps x before y, matching the Win32 POINT structure.
            /// </summary>
            public int x;
            public int y;
        }

        /// <summary>
        /// With CharSet.Auto, the wide-character variant is called on Unicode Windows. The builder
        /// needs a capacity of at least nSize characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

        /// <summary>
        /// EntryPoint binds this second managed signature to the same user32 SendMessage, with the
        /// point struct in place of the integer lParam.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessageWithPointLParam(IntPtr hWnd, int msg, int wParam, NativePoint lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll")]
        public static extern bool EmptyClipboard();

        /// <summary>
        /// Once this call succeeds, the system owns hMem, so the caller must not free it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        [DllImport("user32.dll")]
        public static extern bool CloseClipboard();

        /// <summary>
        /// An IntPtr.Zero file name makes Win32 copy the metafile into memory rather than to a
        /// file.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, IntPtr lpszFile);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteEnhMetaFile(IntPtr hemf);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
