using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
    /// <summary>
    /// Reads the cursor position through Win32, which also works where the WPF mouse position may
    /// be unavailable, such as during a drag.
    /// </summary>
    public class MouseUtilities
    {
        #region Internal Types

        /// <summary>
        /// Sequential layout keeps the two 32-bit fields in the order GetCursorPos writes them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };
        #endregion
                 
        #region Native Methods
        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);
        #endregion

        #region Static/Shared Methods

        /// <summary>
        /// Called to obtain the location of the mouse cursor relative to the given visual.
        /// </summary>
        public static Point GetMousePosition(Visual relativeTo)
        {
            // The return value of GetCursorPos is ignored, so if the call fails the point stays at
            // (0,0) on the screen.
            Win32Point mouse = new Win32Point();

            // First, we need to obtain the raw mouse location (relative to the screen).
            GetCursorPos(ref mouse);

            // In turn, we must then transform the 'actual' mouse coordinate position so that it's relative to the visual window.
            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }
        #endregion

    }
}
