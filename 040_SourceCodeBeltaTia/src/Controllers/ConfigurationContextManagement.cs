/*
 * Builds two JSON strings for a client: one holding a fixed subset of appSettings values, and one
 * naming the first requested locale that has a strings file, the first that has a commands file,
 * and the appVersion setting. File checks go through IFileWrapper, so GetResourceInfo can be given
 * a substitute; when none is passed it uses FileWrapper.
 */
namespace SourceCode.BeltaTia.Controllers
{
    using System.Collections.Generic;
    using System.Configuration;
    using Newtonsoft.Json;
    using SourceCode.BeltaTia.Model;

    internal class ConfigurationContextManagement
    {
        public const string StringsConfigFolder = @"configs/localization/";    
        /// <summary>
        /// Only these keys are read; a key absent from appSettings is left out of the JSON rather
        /// than written as null.
        /// </summary>
        private static readonly List<string> _appSettingsNeeded = new List<string>()
        {
            "DisablePreviewFeatures",
            "EvaluateErrorInformationOnLoad",
            "InstallType",
            "SmartFormsRuntimeBaseUrl"
        };

        internal static string GetAppSettings()
        {   
            Dictionary<string, string>  dict = new Dictionary<string, string>();

            foreach (var key in _appSettingsNeeded)
            {
                var value = ConfigurationManager.AppSettings[key];

                if (value != null)
                {
                    dict.Add(key, value);
                }
            }

            // For example, with only InstallType configured the result is an object with the
            // single key "InstallType"; with none configured it is "{}".
            return JsonConvert.SerializeObject(dict);
        }

        /// <summary>
        /// Splits an Accept-Language style list on ',' and drops the quality weight from each
        /// entry. For example, "en-US,en;q=0.9,fr;q=0.8" gives "en-US", "en", "fr". Entries are
        /// not trimmed.
        /// </summary>
        internal static string[] SplitLocales(string acceptedLocales)
        {
            return System.Array.ConvertAll(acceptedLocales.Split(','), l => l.Contains(";") ? l.Substring(0, l.IndexOf(";")) : l);
        }

        internal static string GetResourceInfo(string acceptedLocales, string searchLocation, IFileWrapper fileWrapper = null)
        {
            var version = "";
            // Read before the argument check; a missing appVersion setting leaves version null.
            version = ConfigurationManager.AppSettings["appVersion"];
            if (string.IsNullOrWhiteSpace(acceptedLocales))
            {
                throw new System.ArgumentException("acceptedLocales");
            }

            if (fileWrapper == null)
            {
                fileWrapper = new FileWrapper();
            }
            
            // The quality weight is dropped from each entry, so every entry is tried, in the order
            // given.
            var locales = SplitLocales(acceptedLocales);
            var localeFile = string.Empty;

            // searchLocation is joined without a separator, so it must end in one; with "cfg/" and
            // locale "fr" the checked path is "cfg/strings.fr.json".
            var localizationSearchLocation = searchLocation + "strings.";
            var commandSearchLocation = searchLocation + "commands.";
            foreach (string locale in locales)
            {
                if (fileWrapper.Exists(localizationSearchLocation + locale + ".json"))
                {
                    localeFile = locale;
                    break;
                }
            }

            var commandsFile = string.Empty;
            // Searched independently of the strings file, so locale and commands may name
            // different entries; where nothing matches, that value stays an empty string.
            foreach (var commands in locales)
            {
                if (fileWrapper.Exists(commandSearchLocation + commands + ".json"))
                {
                    commandsFile = commands;
                    break;
                }
            }
            var resourceInfo = new ResourceInfo
            {
                locale = localeFile,
                commands = commandsFile,
                appdx = version

            };
            return JsonConvert.SerializeObject(resourceInfo);
        }
    }
}
