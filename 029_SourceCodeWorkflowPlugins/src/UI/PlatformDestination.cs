namespace SourceCode.Workflow.Plugins.UI
{
    /// <summary>
    /// Specifies the destination framework.
    /// </summary>
    public enum PlatformDestination
    {
        /// <summary>
        /// The WPF destination
        /// </summary>
        WPF,
        /// <summary>
        /// The windows forms destination
        /// </summary>
        WinForms
    }
}
