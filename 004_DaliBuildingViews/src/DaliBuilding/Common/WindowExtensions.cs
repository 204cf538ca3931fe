/*
 * Win32 interop that removes a WPF window's system menu, and with it the title bar close button.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DaliBuilding.Common
{
    static class WindowExtensions
    {
        // from winuser.h
        private const int GWL_STYLE = -16,
                          WS_SYSMENU = 0x80000;
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// The window must already have a native handle, for example from SourceInitialized onward.
        /// Before that the helper returns a zero handle.
        /// </summary>
        internal static void HideCloseButton(this Window window)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            // Reads the current style and clears only the WS_SYSMENU bit, leaving all other style
            // bits unchanged.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }     
    }
}
