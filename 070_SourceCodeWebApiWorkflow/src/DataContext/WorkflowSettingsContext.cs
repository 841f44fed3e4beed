/*
 * Keeps the workflow API settings in one process-wide instance built by the static constructor and
 * refills it from an application cache. Reload reads the enable flag from the cached "Settings"
 * dictionary, then the CORS and OAuth entries. Both Reload overloads write to that shared
 * instance, so every reader sees the latest reload.
 */
using System.Collections.Generic;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.DataContexts;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Workflow.DataContext
{
    public class WorkflowSettingsContext : SettingsContext, IWorkflowSettingsContext
    {
        private const string ConfigKeyApiEnabled = "workflow_ENABLE";

        private static readonly WorkflowSettingsContext _instance;

        public static WorkflowSettingsContext Instance => _instance;

        /// <summary>
        /// Initializes the <see cref="WorkflowSettingsContext"/> class.
        /// </summary>
        static WorkflowSettingsContext()
        {
            _instance = new WorkflowSettingsContext();
        }

        /// <summary>
        /// Private constructor, initializes defaults.
        /// </summary>
        private WorkflowSettingsContext()
        {
            ApplicationName = "CALRELIO API Workflow";
        }


        /// <summary>
        /// A null cache falls back to the singleton's current Cache. If that is also null, the
        /// method logs and returns, leaving every setting as it was.
        /// </summary>
        public static void Reload(IApplicationCache cache)
        {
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

            var rawSettings = cache.Get("Settings", new Dictionary<string, string>());
            var enablePort = false;
            // Enabled only when the dictionary exists, has the key, its value parses as a bool,
            // and that bool is true. "True" gives true, while "yes", "false" or a missing key give
            // false.
            Instance.IsEnabled = (rawSettings != null && rawSettings.TryGetValue(ConfigKeyApiEnabled, out var settingValue) &&
                                 bool.TryParse(settingValue, out enablePort)) && enablePort;
            
            // CORS and OAuth are read with fresh default objects passed as the fallback values.
            Instance.CorsSettings = cache.Get("CORS", new ApiCorsSettings());
            Instance.OAuth = cache.GetStruct("OAuth", new OAuthSettings());
        }

        public override bool IsEnabled { get; set; }


        /// <summary>
        /// Sets the properties of <see cref="WorkflowSettingsContext"/> according to the <see cref="IDataContext.Cache"/>.
        /// </summary>
        /// <param name="dataContext">The <see cref="IDataContext"/> to use to reload.</param>
        public override void Reload(IDataContext dataContext)
        {
            // The dataContext argument is not read; the reload uses this instance's own Cache.
            Reload(Cache);
        }
    }
}
