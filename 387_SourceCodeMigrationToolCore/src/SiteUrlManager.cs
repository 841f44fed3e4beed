/*
 * Resolves a site URL to its instance root URL and, when the two differ, to a subsite-relative
 * path, using general settings fetched from Core. PopulateManager trims the URL, resets state,
 * looks up "RootSiteUrl" and, if that differs, "SiteRelativeUrl". Settings load once and are
 * cached, so Core must be set before the first lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SourceCode.MigrationTool.Core
{
    public class SiteUrlManager
    {
        /// <summary>
        /// Each tuple is read as site URL, setting value, setting type. It stays null until Core
        /// returns a list.
        /// </summary>
        private List<Tuple<string, string, string>> _settings;

        public string InstanceSiteUrl { get; set; }
        [DefaultValue(false)]
        public bool IsSubSiteUrl { get; set; }
        public string OriginalSiteUrl { get; set; }
        public string SubSiteRelativeUrl { get; set; }
        public Execute Core { get; set; }

        public SiteUrlManager() { }

        public SiteUrlManager(string siteUrl)
        {
            // Core cannot be set yet here, so lookups find nothing and both URLs equal the trimmed
            // input.
            PopulateManager(siteUrl);
        }

        public void PopulateManager(string siteUrl)
        {
            // Lookups use the form without trailing slashes. A null siteUrl throws here.
            siteUrl = siteUrl.TrimEnd('/');
            var defaultValues = GetGeneralSetting(siteUrl, "RootSiteUrl");
            // These are reset before any early return so a repeated call drops earlier subsite
            // state.
            SubSiteRelativeUrl = string.Empty;
            IsSubSiteUrl = false;

            InstanceSiteUrl = siteUrl;
            OriginalSiteUrl = siteUrl;

            if (defaultValues == null) return;
                
            var realSiteUrl = defaultValues.Item2;
            if (string.IsNullOrEmpty(realSiteUrl)) return;
                
            InstanceSiteUrl = realSiteUrl;

            // Upper-casing makes this check case-insensitive. An equal root means no subsite path
            // applies. Both strings must parse as absolute URIs.
            if (new Uri(InstanceSiteUrl.ToUpperInvariant()).Equals(new Uri(siteUrl.ToUpperInvariant()))) return;

            defaultValues = GetGeneralSetting(siteUrl, "SiteRelativeUrl");
            if (defaultValues == null) return;

            var subSiteRelativeUrlValues = defaultValues.Item2;
            var testUrl = new Uri(siteUrl);

            if (string.IsNullOrEmpty(subSiteRelativeUrlValues)) return;

            SubSiteRelativeUrl = subSiteRelativeUrlValues;
            IsSubSiteUrl = true;
        }
            
        /// <summary>
        /// Loads the settings once Core is set and caches them. Returns the first match or null,
        /// also while Core is not set.
        /// </summary>
        private Tuple<string, string, string> GetGeneralSetting(string siteUrl, string type)
        {
            if (_settings == null && Core != null)
                _settings = Core.GetSharePointGeneralSettings();

            if(_settings == null) return null;

            foreach (var setting in _settings)
            {
                // This is an exact, case-sensitive string match, unlike the Uri check in
                // PopulateManager.
                if (setting.Item1 != siteUrl || setting.Item3 != type) continue;
                return setting;
            }

            return null;
        }
    }
}
