/*
 * Chooses the locale for Chromium and for browser language headers. The configured
 * Configuration:Locale wins; otherwise the current culture's name is used. GetSystemLocale returns
 * that locale only when a matching .pak file exists in the locales folder beside the assembly, and
 * null otherwise. The folder is scanned once and cached. GetBrowserLocale returns the locale
 * followed by English fallbacks.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
namespace SourceCode.PdfConverter.Api.Services
{
    public class LocaleService : ILocaleService
    {
        private readonly IConfiguration _config;
        private List<string> _supportedLocales;

        public LocaleService(IConfiguration config)
        {
            // A null configuration is rejected at construction.
            _config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// The list is built on first read and cached. The setter replaces it and so skips the
        /// folder scan. Enumeration throws if the locales folder does not exist.
        /// </summary>
        internal List<string> SupportedLocales
        {
            get
            {
                if (_supportedLocales == null)
                {
                    var assemblyPath = GetType().Assembly.Location;
                    var localesDirectory = Path.Combine(Directory.GetParent(assemblyPath).FullName, "locales");
                    // Entries are file names without extension, so locales/de.pak gives "de". A
                    // culture named "de-DE" would not match, because Contains is exact and
                    // case-sensitive.
                    _supportedLocales = Directory.EnumerateFiles(localesDirectory, "*.pak").ToList().Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
                }
                return _supportedLocales;
            }
            set
            {
                _supportedLocales = value;
            }
        }

        internal string GetWindowsLocale()
        {
            return CultureInfo.CurrentCulture.Name;
        }

        internal string GetLocale()
        {
            if (!string.IsNullOrEmpty(_config["Configuration:Locale"]))
            {
                return _config["Configuration:Locale"];
            }
            return GetWindowsLocale();
        }

        public string GetSystemLocale()
        {
            var locale = GetLocale();
            if (!SupportedLocales.Contains(locale))
            {
                locale = null;
            }
            return locale;
        }

        public string GetBrowserLocale()
        {
            var locale = GetLocale();
            // "en-US" gives "en-US,en", and any other value gets the fallbacks appended, so
            // "fr-FR" gives "fr-FR,en-US,en".
            if (locale == "en-US")
            {
                locale = "en-US,en";
            }
            else
            {
                locale += ",en-US,en";
            }
            return locale;
        }
    }
}
