/*
 * Serves shared configuration and localization data: app settings, resource info for the caller's
 * locale, JSON localization files picked by Accept-Language, .resx resource sets as JSON
 * dictionaries, and a package dependency map. Locale selection follows one pattern: the
 * Accept-Language header first, then a fallback argument, then en-US. File reads are rooted at the
 * application's physical root from Server.MapPath. Three actions log failures through the injected
 * Serilog logger and rethrow, so the client still sees the original exception.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.BeltaTia.Helpers;
using SourceCode.BeltaTia.Pipeline.Http;
using ResourceManager = System.Resources.ResourceManager;
using Serilog;

#endregion

namespace SourceCode.BeltaTia.Controllers
{
    public class CoreController : ApiController {
        public const string StringsConfigFolder = "configs/localization/";
        public const string DefaultLocal = "en-US";
        private readonly ILogger _logger;

        public CoreController(ILogger logger) {
            // ForContext tags every entry written through _logger with this controller as its
            // source.
            _logger = logger.ForContext<CoreController>();
        }

        /// <summary>
        /// Gets the configuration settings.
        /// </summary>
        /// <returns>System.String.</returns>
        [HttpGet]
        [Route("api/core/getappsettings")]
        [ActionName("GetAppSettings")]
        [Description("Gets the current configuration's app settings")]
        public string GetAppSettings() {
            try {
                return ConfigurationContextManagement.GetAppSettings();
            } catch(Exception e) {
                _logger.Error(e, "Exception on retrieval of app settings");
                // throw; rethrows the caught exception with its original stack trace after
                // logging.
                throw;
            }
        }

        /// <summary>
        /// Gets the resource info.
        /// </summary>
        /// <returns>System.String.</returns>
        [HttpGet]
        [Route("api/core/getresourceinfo")]
        [ActionName("GetResourceInfo")]
        [Description("Extracts the user's locale using the request object's header information")]
        public string GetResourceInfo(string fallback) {
            try {
                var acceptLanguage = HttpContext.Current.Request.Headers.Get("Accept-Language");
                // If the header is missing or blank, the fallback query value is used, else en-US;
                // e.g. no header and fallback "de-DE" gives "de-DE".
                if(String.IsNullOrWhiteSpace(acceptLanguage)) {
                    acceptLanguage = string.IsNullOrWhiteSpace(fallback) ? DefaultLocal : fallback;
                }

                // Points the resource lookup at the configs/localization folder under the mapped
                // site root.
                var subFolderUri = HttpContext.Current.Server.MapPath("~/") + "/" + StringsConfigFolder;
                return ConfigurationContextManagement.GetResourceInfo(acceptLanguage, subFolderUri);
            } catch(Exception e) {
                _logger.Error(e, "Exception on retrieval of Resource info.");
                throw;
            }
        }

        /// <summary>
        /// Gets the resource file.
        /// </summary>
        /// <returns>System.String.</returns>
        [AuthorizeK2]
        [HttpGet]
        [Route("api/core/getresourcefile")]
        [ActionName("GetResourceFile")]
        [Description("Uses the file path provided to determine what resource file needs to be retrieved")]
        public string GetResourceFile(string filePath, string fallback) {
            try {
                if(string.IsNullOrEmpty(filePath)) {
                    throw new ArgumentNullException("filePath");
                }

                // Any filePath containing ".." is refused with an ArgumentException before it is
                // joined to the site root.
                if(filePath.Contains("..")) {
                    throw new ArgumentException(string.Format(Resources.Resources.Invalid_Format, "filePath"));
                }

                var fileText = string.Empty;
                var acceptLanuage = HttpContext.Current.Request.Headers.Get("Accept-Language");
                if (string.IsNullOrWhiteSpace(acceptLanuage))
                {
                    acceptLanuage = string.IsNullOrWhiteSpace(fallback) ? DefaultLocal : fallback;
                }

                // Remove extension
                filePath = filePath.TrimEnd("json".ToCharArray());

                // filePath has already lost its trailing j, s, o and n characters, e.g.
                // "configs/localization/strings.json" becomes "configs/localization/strings.".
                // Appending a culture and ".json" then gives "strings.en-US.json".
                var basePath = HttpContext.Current.Server.MapPath("~/") + "/";
                var fullPath = basePath + filePath;

                var found = false;
                // Tries each locale from the header in the order SplitLocales returns them and
                // stops at the first one with an existing file.
                foreach(var culture in ConfigurationContextManagement.SplitLocales(acceptLanuage)) {
                    // A locale containing any character invalid in a file name, such as a path
                    // separator, aborts the whole request instead of being skipped.
                    if(culture.IndexOfAny(Path.GetInvalidFileNameChars()) > -1) {
                        throw new ArgumentException(string.Format(Resources.Resources.Invalid_Header, "Accept-Language"));
                    }

                    if(File.Exists(fullPath + culture + ".json")) {
                        found = true;
                        fileText = File.ReadAllText(fullPath + culture + ".json");
                        break;
                    }
                }

                // When no locale file exists, the fallback order is: the unlocalized file, the
                // same file for en-US, then the general strings.en-US.json. If none exists,
                // fileText stays empty.
                if(!found) {
                    if(File.Exists(fullPath + ".json")) {
                        fileText = File.ReadAllText(fullPath + ".json");
                    } else if(File.Exists(fullPath + "en-US.json")) {
                        fileText = File.ReadAllText(fullPath + "en-US.json");
                    } else if(File.Exists(basePath + StringsConfigFolder + "strings.en-US.json")) {
                        fileText = File.ReadAllText(basePath + StringsConfigFolder + "strings.en-US.json");
                    }
                }

                // The text is serialized as a JSON string, so the client receives the file content
                // quoted and escaped rather than as a parsed object.
                return JsonConvert.SerializeObject(fileText);
            } catch(Exception e) {
                _logger.Error(e, "Exception on retrieval of Resource file.");
                throw;
            }
        }

        /// <summary>
        /// Gets the resx file based on locale
        /// </summary>
        /// <param name="resourceName">File name</param>
        /// <returns>System.String.</returns>
        [AuthorizeK2]
        [HttpGet]
        [Route("api/core/getresxfile")]
        [ActionName("GetResxFile")]
        public string GetResource(string resourceName) {
            // Loads resources named "Resources." plus resourceName from the App_GlobalResources
            // assembly.
            var resourceManager = new ResourceManager("Resources." + resourceName, Assembly.Load("App_GlobalResources"));
            var culture = new System.Globalization.CultureInfo(DefaultLocal);
            var userLanguages = HttpContext.Current.Request.UserLanguages;
            // Only the first user language is tried; if CultureInfo rejects the name, en-US stays
            // in place.
            if(userLanguages != null && userLanguages.Length > 0 && !string.IsNullOrEmpty(userLanguages[0])) {
                try {
                    culture = new System.Globalization.CultureInfo(userLanguages[0]);
                } catch(ArgumentException) {
                    // unknown culture name: keep the default culture
                }
            }
            // createIfNotExists and tryParents are true, so a missing specific culture falls back
            // through its parents to the neutral resources.
            System.Resources.ResourceSet resourceSet = resourceManager.GetResourceSet(culture, true, true);
            // Each resource key and value is turned into a string, and the result is serialized as
            // one JSON object.
            return JsonConvert.SerializeObject(resourceSet.Cast<System.Collections.DictionaryEntry>().ToDictionary(x => x.Key.ToString(), x => x.Value.ToString()));
        }

        /// <summary>
        /// Gets the package dependencies
        /// </summary>
        /// <returns>System.String.</returns>
        [AuthorizeK2]
        [HttpGet]
        [Route("api/core/getpackagedependencies")]
        [ActionName("GetPackageDependencies")]
        public string GetPackageDependencies()
        {
            var packManifestcontent = string.Empty;
            var packageManifestFileName = HttpContext.Current.Server.MapPath("~/") + "/workflow-designer-ui.json";
            if (File.Exists(packageManifestFileName))
            {
                packManifestcontent = File.ReadAllText(packageManifestFileName);
            }

            var json = JsonConvert.DeserializeObject<JObject>(packManifestcontent);
            // Reads the manifest's name and version properties as plain values.
            string name = ((JValue)json["name"]).Value.ToString();
            string version = ((JValue)json["version"]).Value.ToString();

            // Wraps them as a dependencies object using a single-quoted template that Json.NET
            // accepts, then returns only the inner object; e.g. name "ui" and version "1.2.0"
            // yield {"ui":"1.2.0"}.
            var depJson = JsonConvert.DeserializeObject<JObject>(string.Format("{{'dependencies': {{ '{0}': '{1}'}} }}", name, version));
            return JsonConvert.SerializeObject(depJson["dependencies"]);
        }

    }
}
