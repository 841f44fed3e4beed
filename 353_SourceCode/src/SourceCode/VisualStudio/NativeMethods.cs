namespace SourceCode.VisualStudio
{
    /// <summary>
    /// Window styles of the user32 calls that the package makes.
    /// </summary>
    internal static class NativeMethods
    {
        internal const int WS_CHILD = 0x40000000;
        internal const int WS_VISIBLE = 0x10000000;
    }
}
