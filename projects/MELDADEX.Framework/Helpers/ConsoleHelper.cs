/*
 * Exposes the Win32 SetWindowText function from User32.dll, which sets the title of the window
 * with the given handle.
 */
using System;
using System.Runtime.InteropServices;


namespace MELDADEX.Framework.Helpers {
	public static class ConsoleHelper {
        [DllImport("User32.dll")]
        public static extern bool SetWindowText(IntPtr hwnd, string title);
    }
}
