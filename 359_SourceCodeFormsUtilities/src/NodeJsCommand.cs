namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// The command names used for minification.
    /// </summary>
    public static class NodeJsCommand
    {
        /// <summary>
        /// These are constants, so callers compile in the value, and changing it means rebuilding
        /// them.
        /// </summary>
        public const string MinifyJs = "minifyjs";
        public const string MinifyCss = "minifycss";
    }
}
