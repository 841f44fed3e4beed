/*
 * Builds the CefSettings used to initialize Chromium, based on configuration and the locale
 * service. Settings start with an empty cache path, CEF logging disabled and the certificate-error
 * flag from configuration. The method then applies a supported locale and passes the Windows
 * authentication site list as Chromium command-line switches. When configured, it also turns on a
 * CEF log file. CefProvider calls GetSettings once during startup.
 */
using CefSharp.OffScreen;
using Microsoft.Extensions.Configuration;
using Serilog;
using System;
using System.IO;
using System.Reflection;

namespace SourceCode.PdfConverter.Api.Services
{
    public class CefSettingsService : ICefSettingsService
    {
        private readonly IConfiguration _config;
        private readonly ILocaleService _localeService;

        public CefSettingsService(IConfiguration config, ILocaleService localeService)
        {
            _localeService = localeService;
            _config = config;
        }

        private IConfiguration Configuration => _config;

        private ILocaleService LocaleService => _localeService;

        public CefSettings GetSettings()
        {
            // Configuration flags are compared to the exact string "True", so "true" or "1" leave
            // the feature off.
            var settings = new CefSettings
            {
                CachePath = string.Empty,
                LogSeverity = CefSharp.LogSeverity.Disable,
                IgnoreCertificateErrors = Configuration["Configuration:IgnoreCertificateErrors"] == "True"
            };

            var locale = LocaleService.GetSystemLocale();
            // GetSystemLocale returns null when the chosen locale has no matching locale pack; in
            // that case settings.Locale keeps its default.
            if (!string.IsNullOrEmpty(locale))
            {
                settings.Locale = locale;
            }
            else if (string.IsNullOrEmpty(Configuration["Configuration:Locale"]))
            {
                // Reached only when no supported locale was found and no locale is configured, so
                // the current culture's locale had no pack; locale is null or empty here.
                Log.Information("Specified locale of {locale} is not supported ", locale);
            }
            //on default machine setups, where ntlm isn't restricted to specific sites this isn't needed
            var whiteList = Configuration["Configuration:WindowsAuth:Whitelist"];
            // The Whitelist key takes priority; WindowsAuthSiteList is read only when Whitelist is
            // missing or empty.
            if (string.IsNullOrEmpty(whiteList))
            {
                whiteList = Configuration["Configuration:WindowsAuth:WindowsAuthSiteList"];
            }
            if (!string.IsNullOrEmpty(whiteList))
            {
                // The same list is passed under three switch names.
                settings.CefCommandLineArgs.Add("auth-delegate-whitelist", whiteList);
                settings.CefCommandLineArgs.Add("auth-server-whitelist", whiteList);
                settings.CefCommandLineArgs.Add("auth-server-allowedlist", whiteList);
                Log.Information("Windows auth whiteList is set to {whiteList}", whiteList);
            }

            // The switch is added only when the setting is exactly "True", matching the
            // IgnoreCertificateErrors value set above.
            if (settings.IgnoreCertificateErrors)
            {
                settings.CefCommandLineArgs.Add("ignore-certificate-errors", string.Empty);
                Log.Warning("IgnoreCertificateErrors has been set to true");
            }

            if (Configuration["Configuration:CefLogFile:Enabled"] == "True")
            {
                // The severity is parsed case-insensitively, so "warning" works. If the value is
                // missing or unparsable, TryParse sets the out value to the enum's zero value
                // rather than keeping this initial Disable.
                var logSeverity = CefSharp.LogSeverity.Disable;
                Enum.TryParse(
                    Configuration["Configuration:CefLogFile:LogSeverity"],
                    true,
                    out logSeverity);

                settings.LogSeverity = logSeverity;
                var filename = Configuration["Configuration:CefLogFile:Filename"];
                // With no configured filename the log goes to Logs\Cef_Debug.log under the folder
                // of the executing assembly.
                var logFileName = string.IsNullOrEmpty(filename) ? "Cef_Debug.log" : filename;
                settings.LogFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Logs", logFileName);
            }

            return settings;
        }
    }
}
