/*
 * Holds the SCIM API's enabled flag, CORS settings and OAuth settings in one process-wide instance
 * filled from an application cache. The static Reload reads the "Settings", "CORS" and "OAuth"
 * cache entries into that instance, and the instance Reload passes it the base cache.
 */
using System.Collections.Generic;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Scim.Resources;

namespace SourceCode.Web.Api.Scim.DataContext
{
    public class ScimSettingsContext : SettingsContext, IScimSettingsContext
    {
        // Setting names may either be defined here or hard-coded where they are used
        private const string ConfigKeyApiEnabled = "scim_ENABLE";

        private static readonly ScimSettingsContext _instance;

        public static ScimSettingsContext Instance => _instance;

        public override bool IsEnabled { get; set; }
        
        static ScimSettingsContext()
        {           // Explicit static constructor to tell C# compiler not to mark type as beforefieldinit
            _instance = new ScimSettingsContext();
        }

        private ScimSettingsContext() : base()
        {
            base.ApplicationName = "Scim 2.0 API";
        }

        public static void Reload(IApplicationCache cache)
        {
            // A null cache falls back to the instance's current cache; if that is also null, the
            // settings keep their earlier values.
            if (cache == null)
            {
                DevLog.Debug("Reload received null cache object; continuing to use existing cache.");
                cache = Instance?.Cache;
                if (cache == null)
                {
                    DevLog.Warn("Failed to obtain a valid cache object. All setting lookups will likely fail!");
                    return;
                }
            }

            var settings = cache.Get("Settings", new Dictionary<string, string>());
            bool b;
            // The flag is true only when the "scim_ENABLE" entry parses as true
            // (case-insensitive): "True" gives true, while "yes", a missing key or a null
            // dictionary give false.
            bool isEnabled = settings != null
                          && settings.TryGetValue(ConfigKeyApiEnabled, out string config)
                          && bool.TryParse(config, out b) && b;

            Instance.IsEnabled = isEnabled;
            Instance.CorsSettings = cache.Get("CORS", new ApiCorsSettings());
            Instance.OAuth = cache.GetStruct("OAuth", new OAuthSettings());
        }

        /// <summary>
        /// The dataContext argument is not read; the reload always uses this object's own cache.
        /// </summary>
        public override void Reload(IDataContext dataContext)
        {
            Reload(base.Cache);
        }
    }
}
