/*
 * Holds one general setting as key, value and type strings, with its id, site URL and root site
 * URL as plain settable properties.
 */
using System;
using STA = SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    internal class GeneralSettings : STA.IGeneralSetting
    {
        public Guid Id { get; set; }

        public string SiteURL { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }

        public string Type { get; set; }

        public string RootSiteURL { get; set; }
    }
}
