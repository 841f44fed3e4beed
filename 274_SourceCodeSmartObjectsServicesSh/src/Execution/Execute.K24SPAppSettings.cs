/*
 * Loads and saves one site's general integration settings through a management SmartObject. The
 * constructor resolves the app catalog site URL and reads the settings row with
 * "GetVelvaDexettings". It copies each column into a property and can reject the site when its
 * stored app version is missing or older than the generated one. Update swaps placeholder values
 * in AppVersion and SmartFormsRuntimeURL for real ones, then writes every property back with
 * "ManageVelvaDexettings". The column-name constants are the keys for both the read and the write,
 * so the two calls stay matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;

// ReSharper disable once CheckNamespace
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        internal partial class K24SPAppSettings : IDisposable
        {
            /// <summary>
            /// These names index the read result in the constructor and name the parameters of the
            /// write in Update, so renaming one changes both sides.
            /// </summary>
            public static readonly string SmartFormsRuntimeURLName = "SmartForms_Runtime_URL";
            public static readonly string SolutionDesignersColumnName = "Solution_Designers";
            public static readonly string SolutionParticipantsColumnName = "Solution_Participants";
            public static readonly string SmartFormsEnvLibDesignerFieldNameColumnName = "SmartForms_Designer";
            public static readonly string SmartFormsEnvLibRuntimeFieldNameColumnName = "SmartForms_Runtime";
            public static readonly string ApplicationFullControlColumnName = "Application_Full_Control";
            public static readonly string FormsBaseURLColumnName = "Forms_Base_URL";
            public static readonly string AppVersionColumnName = "Application_Version";
            public static readonly string SiteCollAutoActivateColumnName = "SiteColl_AutoActivate";
            /// <summary>
            /// The caller's version string, compared against the stored version in the constructor
            /// and written in place of the "GenerateAppVersion" placeholder in Update.
            /// </summary>
            private string _generatedAppVersion = string.Empty;

            /// <summary>
            /// Throws the update-app error when doVersionCheck is true and the version check fails;
            /// settingsListExists is passed through to the read call as well as stored.
            /// </summary>
            public K24SPAppSettings(string spAppUrl, Execute execute, string siteUrl, string generatedAppVersion, bool doVersionCheck, bool settingsListExists = false)
            {
                var bool_value = false;
                SmartPropertyCollection smart_props = null;
                System.Version outVal = null;

                _execute = execute;
                _settingsListExists = settingsListExists;
                _appCatSite = string.Empty;

                try
                {
                    _generatedAppVersion = generatedAppVersion;
                    SiteUrlManager = new SiteUrlManager(siteUrl);
                    if (!string.IsNullOrEmpty(spAppUrl))
                    {
                        // When spAppUrl is null or empty, _appCatSite stays empty, and with
                        // doVersionCheck true the constructor then always throws.
                        _appCatSite = GetGeneralSetting(HttpUtility.UrlDecode(spAppUrl), string.Empty, "AppCatSiteUrl").Value;
                    }

                    // Both parameters go as strings, so settingsListExists arrives as "True" or
                    // "False".
                    smart_props = _execute.ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(SiteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.GeneralSettings), "GetVelvaDexettings", new Dictionary<string, string>
                    {
                        { "K2_Int_SubSiteRelativeUrl", SiteUrlManager.SubSiteRelativeUrl },
                        { "SettingsListExists", settingsListExists.ToString() }
                    }, true
                    );
                    SmartFormsRuntimeURL = smart_props[SmartFormsRuntimeURLName].Value;
                    SolutionDesigners = smart_props[SolutionDesignersColumnName].Value;
                    SolutionParticipants = smart_props[SolutionParticipantsColumnName].Value;
                    EnvLibSmartFormsDesignerFieldName = smart_props[SmartFormsEnvLibDesignerFieldNameColumnName].Value;
                    EnvLibSmartFormsRuntimeFieldName = smart_props[SmartFormsEnvLibRuntimeFieldNameColumnName].Value;
                    // Only a value that parses as a boolean is stored, normalised to "True" or
                    // "False"; anything else leaves ApplicationFullControl as it was.
                    if (smart_props[ApplicationFullControlColumnName].Value != null && bool.TryParse(smart_props[ApplicationFullControlColumnName].Value.ToString(), out bool_value))
                    {
                        ApplicationFullControl = bool_value.ToString();
                    }

                    FormsBaseURL = smart_props[FormsBaseURLColumnName].Value;
                    // Looked up by name instead of by indexer, so a missing property or a null
                    // value both give an empty string.
                    SiteCollAutoActivate = smart_props.Cast<SmartProperty>().FirstOrDefault(s => s.Name.Equals(SiteCollAutoActivateColumnName))?.Value ?? string.Empty;
                    // The stored version is kept only when this site is the app catalog site,
                    // compared case-insensitively; on any other site AppVersion is null, so a
                    // version check there always throws.
                    if (_appCatSite.Equals(siteUrl, StringComparison.InvariantCultureIgnoreCase))
                        AppVersion = smart_props[AppVersionColumnName].Value;
                    else
                    {
                        this.AppVersion = null;
                    }

                    // Example: generated "2.1" against stored "2.0" gives CompareTo 1 and throws;
                    // a stored "2.1" passes, and a stored value that is not a version fails
                    // TryParse and also passes.
                    if (doVersionCheck && (_appCatSite.Equals(string.Empty)
                        || smart_props.GetIndexbyName(AppVersionColumnName) == -1
                        || string.IsNullOrEmpty(AppVersion)
                        || (!string.IsNullOrEmpty(_generatedAppVersion) && System.Version.TryParse(AppVersion, out outVal) && new System.Version(_generatedAppVersion).CompareTo(outVal) > 0)))
                    {
                        throw new Exception(SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources.error_UpdateApp);
                    }
                }
                finally
                {
                    smart_props = null; 
                    outVal = null;
                }
            }

            /// <summary>
            /// AppVersion and SmartFormsRuntimeURL must be non-null here because Equals is called
            /// on them directly.
            /// </summary>
            public void Update()
            {
                // "GenerateAppVersion" becomes the caller's version, while "SkipVersionCheck" and
                // "RootSiteUpdate" are both saved as an empty string.
                if (AppVersion.Equals("GenerateAppVersion", StringComparison.InvariantCultureIgnoreCase))
                {
                    AppVersion = _generatedAppVersion;
                }
                else if (AppVersion.Equals("SkipVersionCheck", StringComparison.InvariantCultureIgnoreCase)
                    || AppVersion.Equals("RootSiteUpdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    AppVersion = string.Empty;
                }

                // This placeholder is replaced by the runtime URL of the server settings row
                // flagged IsDefault; with no such row the URL is saved empty.
                if (SmartFormsRuntimeURL.Equals("GetDefaultK2ServerSFRuntimeUrl", StringComparison.OrdinalIgnoreCase))
                {
                    var filterExpressions = new SourceCode.SmartObjects.Client.Filters.Equals(
                        new SourceCode.SmartObjects.Client.Filters.PropertyExpression("IsDefault", SourceCode.SmartObjects.Client.PropertyType.YesNo),
                        new SourceCode.SmartObjects.Client.Filters.ValueExpression("true", SourceCode.SmartObjects.Client.PropertyType.YesNo));

                    var k2SettingsList = _execute.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(SiteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.GeneralSettings),
                        "GetK2ServerTrackingSettings", null, true, filterExpressions);

                    SmartFormsRuntimeURL = k2SettingsList.Rows.Count > 0 ? k2SettingsList.Rows[0]["SmartForms Runtime URL"].ToString() : string.Empty;
                }

                // The write goes through the read-method helper with the same subsite key as the
                // constructor, sending all ten values, including any placeholders resolved above.
                _execute.ExecuteSmartObjectReadMethod(
                       ConfigHelper.GenerateManagmentSmartObjectSystemName(SiteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.GeneralSettings), "ManageVelvaDexettings",
                       new Dictionary<string, string>
                       {
                            {"K2_Int_SubSiteRelativeUrl",  SiteUrlManager.SubSiteRelativeUrl},
                            {SmartFormsRuntimeURLName,  SmartFormsRuntimeURL},
                            {SolutionDesignersColumnName, SolutionDesigners},
                            {SolutionParticipantsColumnName, SolutionParticipants},
                            {SmartFormsEnvLibDesignerFieldNameColumnName, EnvLibSmartFormsDesignerFieldName},
                            {SmartFormsEnvLibRuntimeFieldNameColumnName, EnvLibSmartFormsRuntimeFieldName},
                            {ApplicationFullControlColumnName, ApplicationFullControl},
                            {FormsBaseURLColumnName, FormsBaseURL},
                            {AppVersionColumnName, AppVersion},
                            {SiteCollAutoActivateColumnName, SiteCollAutoActivate},
                       }, true);
            }

            /// <summary>
            /// Only the SiteUrlManager reference is released; no other state is cleared.
            /// </summary>
            public void Dispose()
            {
                SiteUrlManager = null;
            }
        }

        /// <summary>
        /// Holds the outcome of comparing a list: the missing field names, the default content type
        /// match and a warning message.
        /// </summary>
        private class CompareListResult
        {
            public IEnumerable<string> MissingFields { get; set; }
            public string DefaultContentTypeMatch { get; set; }
            public string ListWarning { get; set; }
        }
    }
}
