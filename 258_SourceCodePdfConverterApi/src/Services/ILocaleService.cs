namespace SourceCode.PdfConverter.Api.Services
{
    /// <summary>
    /// Locale service interface
    /// </summary>
    public interface ILocaleService
    {
        /// <summary>
        /// A common function used by several of the checks to establish the Browser locale
        /// </summary>
        /// <returns>Browser locale</returns>
        string GetBrowserLocale();
        /// <summary>
        /// A common function used by several of the checks to establish the system locale
        /// </summary>
        /// <returns>System locale</returns>
        string GetSystemLocale();
    }
}
