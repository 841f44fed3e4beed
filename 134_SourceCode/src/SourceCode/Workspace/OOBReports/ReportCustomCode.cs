namespace SourceCode.Workspace.OOBReports
{
    /// <summary>
    /// Text helpers of the reports' markup.
    /// </summary>
    public static class ReportCustomCode
    {
        private const int MaxLength = 30;

        /// <summary>
        /// The text cut to its first characters and "..." where it is longer than a breadcrumb shows.
        /// </summary>
        public static string DoEllipsis(string text)
        {
            if (text == null || text.Length <= MaxLength)
            {
                return text;
            }
            return text.Substring(0, MaxLength - 3) + "...";
        }
    }
}
