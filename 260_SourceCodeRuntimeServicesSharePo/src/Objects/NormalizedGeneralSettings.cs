/*
 * Carries general settings for one site as separate named string properties instead of key and
 * value pairs, alongside the id, site URL, key and root site URL; it has no behaviour of its own.
 */
using System;
using STA = SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    internal class NormalizedGeneralSettings : STA.INormalizedGeneralSettings
    {
        public Guid Id { get; set; }
        public string SiteURL { get; set; }
        public string Key { get; set; }
        public string ActivationState { get; set; }
        public string AppCatSiteUrl { get; set; }
        public string AppSiteUrl { get; set; }
        public string RootSiteURL { get; set; }
        public string SiteAppConnection { get; set; }
        public string SiteCategoryPath { get; set; }
        public string SiteRelativeUrl { get; set; }
        public string SmartFormsDesignerFieldName { get; set; }
        public string SmartFormsRuntimeFieldName { get; set; }
    }
}
