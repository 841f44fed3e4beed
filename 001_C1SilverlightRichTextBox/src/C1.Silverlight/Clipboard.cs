namespace C1.Silverlight
{
    /// <summary>
    /// The system clipboard, as the rich text box reads it.
    /// </summary>
    public static class Clipboard
    {
        /// <summary>The HTML on the clipboard, or an empty string where there is none.</summary>
        public static string GetHtmlData()
        {
            return System.Windows.Clipboard.ContainsData(System.Windows.DataFormats.Html)
                ? System.Windows.Clipboard.GetData(System.Windows.DataFormats.Html) as string ?? string.Empty
                : string.Empty;
        }
    }
}
