using Microsoft.VisualStudio;

namespace SourceCode.VisualStudio
{
    /// <summary>
    /// Selection element ids the package watches through IVsMonitorSelection.
    /// </summary>
    internal static class SEC
    {
        public const uint SEID_WindowFrame = (uint)VSConstants.VSSELELEMID.SEID_WindowFrame;
        public const uint SEID_DocumentFrame = (uint)VSConstants.VSSELELEMID.SEID_DocumentFrame;
    }
}
