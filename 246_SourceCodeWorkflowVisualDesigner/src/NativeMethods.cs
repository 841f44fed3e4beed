using System;
using System.Runtime.InteropServices;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// The Win32 calls the visual designer makes.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);
    }
}
