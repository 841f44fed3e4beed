/*
 * Wraps CefSharp's process-wide startup. Initialize gets Chromium settings from the injected
 * settings service and passes them to Cef.Initialize, which CefSharp allows only once per process.
 */
using CefSharp;
using SourceCode.PdfConverter.Api.Services;

namespace SourceCode.PdfConverter.Api
{
    public class CefProvider : ICefProvider
    {
        private readonly ICefSettingsService _cefSettingsService;
        private readonly bool _performDependencyCheck;
        private readonly IBrowserProcessHandler _browserProcessHandler;

        /// <summary>
        /// Only the settings service is injected; the other two fields keep their default values
        /// when passed to Cef.Initialize.
        /// </summary>
        public CefProvider(ICefSettingsService cefSettingsService)
        {
            _cefSettingsService = cefSettingsService;
        }

        public void Initialize()
        {
            Cef.Initialize(_cefSettingsService.GetSettings(), _performDependencyCheck, _browserProcessHandler);
        }
    }
}
