using Newtonsoft.Json;
using SourceCode.BeltaTia.Interfaces;
using SourceCode.BeltaTia.Model;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;

namespace SourceCode.BeltaTia.Helpers
{
    /// <summary>
    /// Static methods for config and JSON file access
    /// </summary>
    internal class ConfigurationContextManagement
    {
        /// <summary>
        /// Only these keys are sent to the client; a setting not listed here never reaches the
        /// browser even if present in config.
        /// </summary>
        private static readonly List<string> _appSettingsNeeded = new List<string>()
        {
            "DisablePreviewFeatures",
            "EvaluateErrorInformationOnLoad",
            "InstallType",
            "SmartFormsRuntimeBaseUrl"
        };

        public const string StringsConfigFolder = @"configs/localization/";

        /// <summary>
        /// Gets a list of all CALRELIO app settings required by the client.
        /// </summary>
        internal static string GetAppSettings()
        {
            var appSettingsDict = new Dictionary<string, string>();

            // A key missing from config is left out of the JSON instead of being sent as null, so
            // the client must treat absence as "not set".
            foreach (var settingName in _appSettingsNeeded)
            {
                var value = ConfigurationManager.AppSettings[settingName];
                if (value != null)
                {
                    appSettingsDict.Add(settingName, value);
                }
            }

            return JsonConvert.SerializeObject(appSettingsDict);
        }

        /// <summary>
        /// Calculates the most appropriate language and commands within the search location..
        /// </summary>
        internal static string GetResourceInfo(string acceptedLocales, string searchLocation, IFileWrapper fileWrapper = null)
        {
            string fileVersion = "";
            // Read before the argument check; a missing appVersion gives appdx as null in the
            // result.
            fileVersion = ConfigurationManager.AppSettings["appVersion"];
            if (string.IsNullOrWhiteSpace(acceptedLocales))
            {
                throw new System.ArgumentException("acceptedLocales");
            }

            if (fileWrapper == null)
            {
                fileWrapper = new FileWrapper();
            }

            // The weight (bits after the semicolon) is dropped from each entry, so
            // "fr-FR,fr;q=0.9,en;q=0.8" gives "fr-FR", "fr", "en" and later locales are still tried.
            var locales = SourceCode.BeltaTia.Controllers.ConfigurationContextManagement.SplitLocales(acceptedLocales);

            var language = string.Empty;
            // The "strings." prefix decides the locale and the "commands." prefix decides
            // commands, despite the variable names.
            var commandFilePrefix = searchLocation + "strings.";
            var extensionFilePrefix = searchLocation + "commands.";

            // Locales are tried in header order and the first one whose file exists wins; if none
            // match, locale stays empty.
            foreach (var locale in locales)
            {
                // Tokens are not trimmed, so a space after a comma becomes part of the file name
                // and that locale will not match.
                if (fileWrapper.Exists(commandFilePrefix + locale + ".json"))
                {
                    language = locale;
                    break;
                }
            }
            var commands = string.Empty;

            // Chosen independently of the strings file, so locale and commands can end up as
            // different languages.
            foreach (var locale in locales)
            {
                if (fileWrapper.Exists(extensionFilePrefix + locale + ".json"))
                {
                    commands = locale;
                    break;
                }
            }

            // Build the result
            var resourceInfo = new ResourceInfo()
            {
                locale = language,
                commands = commands,
                appdx = fileVersion
            };

            return JsonConvert.SerializeObject(resourceInfo);
        }
    }
}
