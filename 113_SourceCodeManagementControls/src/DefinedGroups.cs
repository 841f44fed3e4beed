namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The command groups that the standard commands take (see DefineCommand), for the commands
    /// that join them.
    /// </summary>
    internal static class DefinedGroups
    {
        public const int Remove = 4;
        public const int AnalyzeAll = 5;
    }
}
