/*
 * One site's integration settings as named properties, keyed by Key and Id: activation state, app
 * and app-catalog URLs, root and relative site URLs, site-app connection, category path, and
 * SmartForms designer and runtime field names.
 */
using System;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface INormalizedGeneralSettings
    {
        string Key { set; get; }
        Guid Id { set; get; }
        string SiteURL { set; get; }
        string ActivationState { set; get; }
        string AppCatSiteUrl { set; get; }
        string AppSiteUrl { set; get; }
        string RootSiteURL { set; get; }
        string SiteAppConnection { set; get; }
        string SiteCategoryPath { set; get; }
        string SiteRelativeUrl { set; get; }
        string SmartFormsDesignerFieldName { set; get; }
        string SmartFormsRuntimeFieldName { set; get; }
    }
}
