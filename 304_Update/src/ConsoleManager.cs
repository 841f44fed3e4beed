using System;
using System.Runtime.InteropServices;

namespace Update
{
    /// <summary>
    /// The console window the update program starts with: hidden when the window takes over.
    /// </summary>
    public static class ConsoleManager
    {
        private const int SW_HIDE = 0;

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void Hide()
        {
            var handle = GetConsoleWindow();
            if (handle != IntPtr.Zero)
            {
                ShowWindow(handle, SW_HIDE);
            }
        }
    }
}
