using System;
using System.Runtime.InteropServices;

namespace EvsaNia
{
    /// <summary>
    /// The user32 calls that a second launch uses to hand its file to the running copy.
    /// </summary>
    internal static class SafeNativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool ShowWindow(IntPtr hWnd, ShowWindowFlag nCmdShow);
    }

    /// <summary>
    /// The nCmdShow values of ShowWindow.
    /// </summary>
    internal enum ShowWindowFlag
    {
        Restore = 9
    }
}
