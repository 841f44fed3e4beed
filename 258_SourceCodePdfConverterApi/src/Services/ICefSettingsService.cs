using CefSharp.OffScreen;

namespace SourceCode.PdfConverter.Api.Services
{
    /// <summary>
    /// Cef settings service interface
    /// </summary>
    public interface ICefSettingsService
    {
        CefSettings GetSettings();
    }
}
