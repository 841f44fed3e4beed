using System.Runtime.InteropServices;

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// The Win32 rectangle GetWindowRect fills, in screen coordinates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
