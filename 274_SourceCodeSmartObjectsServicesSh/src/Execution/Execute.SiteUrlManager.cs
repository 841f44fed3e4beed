/*
 * Part of the Execute class that maps a SharePoint site URL onto its configured instance and
 * sub-site path, reads and saves form settings for each content type of a list, picks an Edit form
 * for a category, and refreshes a list's service objects before generating, linking and pruning
 * its SmartObjects. Each public flow first builds a SiteUrlManager from the site URL. Its
 * InstanceSiteUrl names the management SmartObject that gets called, and its SubSiteRelativeUrl is
 * passed as K2_Int_SubSiteRelativeUrl. The flows share static state: the host connection string,
 * the settings collection, and the session context from _serverMarshalling, whose cookie every
 * opened connection uses for pass-through impersonation. A small Guid-keyed form and view lookup
 * and a lazily read app version setting sit alongside.
 */
using SourceCode.Authorization.Interfaces;
using SourceCode.Categories.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceInstance;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SmOGeneration.ServiceObjects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.WebDesigner.Management;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        private static readonly object _groupProviderLock = new object();
        private static readonly object _createServiceInstanceLock = new object();
        private static string _sqlConnectionString = @"";
        private static string _sqlDesignerConnectionString = string.Empty;
        private static string _hostServerConnectionString = @"";
        private static string _username = @"";
        private static bool _enableCommonSmartObjectCaching = false;
        /// <summary>
        /// Parsed from a resource string when the type is initialized, so a resource value that is
        /// not an integer makes the first use of Execute fail.
        /// </summary>
        private static int _commonSmartObjectCachingExpiration = int.Parse(Resources.SmartObjectCommonCachingExpirationDefaultValue);
        private static Cache<Client.SmartObject> _smartObjectCommonCache = null;
        private static bool _enableUnsupportedListCaching = false;
        private static int _unsupportedListCachingExpiration = int.Parse(Resources.UnsupportedListCachingExpirationDefaultValue);
        private static Cache<string> _isListSupportedCache = null;
        private static Cache<string> _listUnsupportedFieldsCache = null;
        private static object _sharePointSettingsLock = new object();
        /// <summary>
        /// Shared by all instances; PopulateManager writes corrected SiteRelativeUrl values back
        /// through this collection with ApplyChanges.
        /// </summary>
        private static ISharePointSettingsCollection _sharePointSettings = null;
        private static bool _missingList = false;
        private static string _k2SPVersion = string.Empty;
        private static readonly Guid _authorizationCategoryClassGuid = new Guid("2872142E-25DF-4DB9-B80E-A72DF8235E9C");
        private static readonly Guid _authorizationViewClassGuid = new Guid("45D0BFEE-408F-4762-B971-4270B980B279");
        private static readonly Guid _authorizationFormClassGuid = new Guid("2AC3C9A9-B07D-4678-A657-90DA8405BD7E");

        /// <summary>
        /// A fixed, read-only lookup of forms and views by Guid, filled once from the objects given
        /// to the constructor.
        /// </summary>
        public class GlobalRulesInfoProvider : IGlobalRulesInfoProvider
        {
            private readonly IDictionary<Guid, IBaseNamedObject> _cache;
            /// <summary>
            /// Only reachable through the public constructor, so the dictionary always exists
            /// before any object is added.
            /// </summary>
            private GlobalRulesInfoProvider()
            {
                _cache = new Dictionary<Guid, IBaseNamedObject>();
            }

            /// <summary>
            /// Creates an instance of <see cref="GlobalRulesInfoProvider"/> class with the specified cache.
            /// </summary>
            /// <param name="cache">An array of <see cref="IBaseNamedObject"/> objects.</param>
            public GlobalRulesInfoProvider(params IBaseNamedObject[] cache)
                : this()
            {
                // An empty argument list is rejected, so a provider always holds at least one
                // object. A null array is not checked here and fails on the Length access.
                if (cache.Length == 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(cache));
                }

                // Dictionary.Add throws ArgumentException when two objects share a Guid, so
                // duplicate Guids make construction fail instead of one object replacing the
                // other.
                cache.ToList().ForEach(x => _cache.Add(x.Guid, x));
            }

            /// <summary>
            /// An unknown Guid gives null, which casts to a null Form. A Guid that belongs to a
            /// View throws InvalidCastException here, and the same holds the other way for GetView.
            /// </summary>
            public Form GetForm(Guid guid) => (Form)Get(guid);

            public View GetView(Guid guid) => (View)Get(guid);

            public View GetView(Guid guid, bool excludeExecuteRights) => (View)Get(guid);

            private IBaseNamedObject Get(Guid guid)
            {
                // TryGetValue leaves the out value null on a miss, and that null is what callers
                // receive.
                _cache.TryGetValue(guid, out IBaseNamedObject baseNamedObject);

                return baseNamedObject;
            }
        }

        /// <summary>Used for management of the various URLs on a SiteCollection</summary>
        public class SiteUrlManager
        {
            /// <summary>InstanceSiteUrl</summary>
            public string InstanceSiteUrl { get; set; }

            /// <summary>Specifies whether the Site URL is for a subsite or not</summary>
            [DefaultValue(false)]
            public bool IsSubSiteUrl { get; set; }

            /// <summary>The Site URL given to the Integration Service instance and smartobject(s)</summary>
            public string OriginalSiteUrl { get; set; }

            /// <summary>The Site URL related to the Root</summary>
            public string SubSiteRelativeUrl { get; set; }

            /// <summary>
            /// Leaves every property at its default, so InstanceSiteUrl and OriginalSiteUrl stay
            /// null until PopulateManager is called.
            /// </summary>
            public SiteUrlManager() { }
            public SiteUrlManager(string siteUrl)
            {
                this.PopulateManager(siteUrl);
            }

            /// <summary>
            /// Fills the properties in three cases. With no RootSiteUrl setting, or an empty one,
            /// the trimmed URL serves as both instance and original URL. When the setting names a
            /// different root, InstanceSiteUrl becomes that root. The site is then marked as a
            /// sub-site only if a SiteRelativeUrl setting also exists. Calling it again overwrites
            /// InstanceSiteUrl and OriginalSiteUrl, but it does not reset IsSubSiteUrl or
            /// SubSiteRelativeUrl.
            /// </summary>
            public void PopulateManager(string siteUrl)
            {
                // Chop off any trailing slashes, which will mess up the comparisons down the road
                siteUrl = siteUrl.TrimEnd(new[] { '/' });

                // First, check for an instance site URL.  THe instance can be local, or can be a remote instance
                ISharePointSetting classObject = GetGeneralSetting(
                    siteUrl,
                    string.Empty,
                    "RootSiteUrl");
                InstanceSiteUrl = siteUrl;
                OriginalSiteUrl = siteUrl;

                if (classObject != null)
                {
                    // If there's a setting for RootSiteURl, then we're configured to point to a remote instance.                    
                    string instanceSiteUrl = classObject.Value;

                    // An empty RootSiteUrl value keeps the input URL as the instance URL and skips
                    // the sub-site check.
                    if (string.IsNullOrEmpty(instanceSiteUrl))
                    {
                        // Then this is the instance url -> no change to this.BaseUrl needed.
                        return;
                    }
                    InstanceSiteUrl = instanceSiteUrl;

                    // Both strings are upper-cased before comparing, so URLs that differ only in
                    // letter case count as the same site. The setting value is not trimmed, so a
                    // trailing slash on it can still make the two differ. A value that is not an
                    // absolute URI throws UriFormatException.
                    Uri rootUri = new Uri(InstanceSiteUrl.ToUpperInvariant());
                    Uri currentUri = new Uri(siteUrl.ToUpperInvariant());

                    // Check to see if the URL matches the instance -> meaning it's NOT a subsite
                    if (!rootUri.Equals(currentUri))
                    {
                        // If there's a setting for SiteRelativeUrl, then we're configured to point to a remote instance.    
                        classObject = GetGeneralSetting(
                            siteUrl,
                            string.Empty,
                            "SiteRelativeUrl");
                        // Without a SiteRelativeUrl setting, a URL that differs from the root is
                        // still not treated as a sub-site, and SubSiteRelativeUrl stays null.
                        if (classObject != null)
                        {
                            string subSiteRelativeUrl = classObject.Value;
                            var currentUrlClass = new Uri(siteUrl);
                            if (!StringComparer.OrdinalIgnoreCase.Equals(currentUrlClass.AbsolutePath, subSiteRelativeUrl))
                            {
                                subSiteRelativeUrl = currentUrlClass.AbsolutePath;
                                // A new setting is built with the same site, key and type but the
                                // corrected value, marked UPDATE, and pushed to the shared
                                // collection, so later lookups see the current path.
                                classObject = new SharePointSetting(classObject.SiteUrl, classObject.Key, classObject.Type, subSiteRelativeUrl, SettingSyncType.UPDATE, null);
                                Execute._sharePointSettings.ApplyChanges(classObject);
                            }

                            // then this is a sub-site of the instance.
                            if (!string.IsNullOrEmpty(subSiteRelativeUrl))
                            {
                                SubSiteRelativeUrl = subSiteRelativeUrl;
                                IsSubSiteUrl = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary> Get data for Sharepoint Smartform. </summary>
        /// <param name="categoryId"> The category id. </param>
        /// <returns> The form guid, the form name and whether a form is defined for the category. </returns>
        private Tuple<string, string, bool> GetDesignerDataForSmartForms(string categoryId)
        {
            // Defaults returned when the category holds no usable Edit form: empty Guid and name
            // strings, and false unless some form or the category data check sets the flag.
            string formGuid = string.Empty;
            string formName = string.Empty;
            bool isK2Defined = false;

            using (FormsManager fm = new FormsManager())
            {
                using (BaseAPIConnection connection = fm.CreateConnection())
                {
                    // Open connection with the Host server
                    connection.Open(_hostServerConnectionString);

                    // Check if the user has identity or not.
                    connection.ImpersonateIfPassThrough(this._serverMarshalling, this._serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                    CategoryServer categoryServer = new CategoryServer();
                    categoryServer.Connection = connection;
                    // Parsed with the invariant culture, so a non-numeric category id throws
                    // FormatException before any form is read.
                    int id = int.Parse(categoryId, CultureInfo.InvariantCulture);
                    SourceCode.Categories.Client.Category cat = categoryServer.GetCategoryManager(1, true).Categories.GetCategoryById(id);
                    // Only form entries of the category are listed. Each node's dataId attribute
                    // must hold a Guid, or the Guid constructor throws.
                    XmlNodeList categories = categoryServer.GetCategoryData(cat, CategoryServer.dataType.form.ToString()).SelectNodes("/categories/objects/object");

                    foreach (XmlNode node in categories)
                    {
                        Guid formId = new Guid(node.Attributes["dataId"].Value);
                        // Entries whose form no longer exists are skipped and do not set
                        // isK2Defined.
                        if (fm.CheckFormExists(formId))
                        {
                            using (Form form = new Form(fm.GetFormDefinition(formId)))
                            {
                                // A form without SPFormType still counts as defined for the
                                // category, but it can never be the returned form.
                                if (!form.Properties.Contains("SPFormType"))
                                {
                                    isK2Defined = true;
                                    continue;
                                }

                                string formType = form.Properties["SPFormType"];

                                // Report forms are skipped without setting isK2Defined, so a
                                // category with only Report forms relies on the category data
                                // check after the loop.
                                if (StringComparer.OrdinalIgnoreCase.Equals(formType, "Report"))
                                {
                                    continue;
                                }

                                // Any other non-Edit type, such as a New or Display form, marks
                                // the category as defined but is not picked.
                                if (!StringComparer.OrdinalIgnoreCase.Equals(formType, "Edit"))
                                {
                                    isK2Defined = true;
                                    continue;
                                }

                                // An Edit form marked by SPDefaultForm is chosen and stops the
                                // scan; otherwise the first Edit form found is kept while the
                                // scan continues looking for a default one.
                                if (form.Properties.Contains("SPDefaultForm"))
                                {
                                    // Only the text "true", in any letter case, marks a default.
                                    // For example, with Edit forms A (no SPDefaultForm) then B
                                    // (SPDefaultForm "TRUE"), A is kept first, then B replaces it
                                    // and ends the scan.
                                    bool isDefault = StringComparer.OrdinalIgnoreCase.Equals(form.Properties["SPDefaultForm"], "true");

                                    if (isDefault || string.IsNullOrEmpty(formGuid))
                                    {
                                        formGuid = form.Guid.ToString();
                                        formName = form.DisplayName.Replace("~", "_").Replace("|", "_"); // escape characters used in delimiters
                                    }

                                    isK2Defined = true;
                                    if (isDefault)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(formGuid))
                                    {
                                        formGuid = form.Guid.ToString();
                                        formName = form.DisplayName.Replace("~", "_").Replace("|", "_"); // escape characters used in delimiters
                                    }
                                    isK2Defined = true;
                                }
                            }
                        }
                    }

                    // When no existing form was counted, the category may still have form data
                    // recorded, such as forms that were deleted or only Report forms. That check
                    // gives the final flag.
                    if (!isK2Defined)
                    {
                        isK2Defined = categoryServer.DoesCategoryDataExist(1, id, string.Empty, CategoryServer.dataType.form.ToString());
                    }
                }
            }

            return new Tuple<string, string, bool>(formGuid, formName, isK2Defined);
        }

        /// <summary> Manages Sharepoint forms settings data. </summary>
        /// <param name="Service"> The smart object service instance. Smart Object Service Instance </param>
        /// <returns> List of all Content Types and matching urls and setting types. </returns>
        internal DataTable ManageFormsSettingsData(ServiceInstance Service)
        {
            // The caller's fully qualified name and the site URL come first, because access is
            // checked before any other property is read.
            string currentSiteCollNT = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            // Every input is read from the first service object only; its property collection
            // carries all the parameters of this call.
            string siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();

            if (!CheckAccess(string.Empty, currentSiteCollNT, siteUrl, false, false))
            {
                throw new UnauthorizedAccessException(Resources.error_unauthorized);
            }

            string formsData = Service.ServiceObjects[0].Properties["K2_Int_ManageFormsXml"].Value.ToString();
            string listId = Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString();
            string contentTypeName = Service.ServiceObjects[0].Properties["ListContentTypeName"].Value.ToString();
            // Optional properties come back as null when they have no value, and the later
            // branches test for that null to tell "not supplied" apart from an empty string.
            string currentContentType = Service.ServiceObjects[0].Properties["K2_Int_FormSettingsSaveContentType"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_FormSettingsSaveContentType"].Value.ToString() : null;
            string newFormUrl = Service.ServiceObjects[0].Properties["K2_Int_NewFormUrl"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_NewFormUrl"].Value.ToString() : null;
            string editFormUrl = Service.ServiceObjects[0].Properties["K2_Int_EditFormUrl"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_EditFormUrl"].Value.ToString() : null;
            string displayFormUrl = Service.ServiceObjects[0].Properties["K2_Int_DisplayFormUrl"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_DisplayFormUrl"].Value.ToString() : null;
            string newFormType = Service.ServiceObjects[0].Properties["K2_Int_FormSettingsNewItemType"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_FormSettingsNewItemType"].Value.ToString() : null;
            string editFormType = Service.ServiceObjects[0].Properties["K2_Int_FormSettingsEditItemType"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_FormSettingsEditItemType"].Value.ToString() : null;
            string displayFormType = Service.ServiceObjects[0].Properties["K2_Int_FormSettingsDisplayItemType"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_FormSettingsDisplayItemType"].Value.ToString() : null;
            // bool.Parse accepts only "True" or "False" in any letter case, so other text in these
            // properties throws FormatException.
            bool saveSettings = Service.ServiceObjects[0].Properties["K2_Int_FormSettingsSaveSettings"].Value != null ? bool.Parse(Service.ServiceObjects[0].Properties["K2_Int_FormSettingsSaveSettings"].Value.ToString()) : false;       // Whether to save the current settings back to the database     
            bool isSpfx = Service.ServiceObjects[0].Properties["K2_Int_FormSettingsIsSpfx"].Value != null ? bool.Parse(Service.ServiceObjects[0].Properties["K2_Int_FormSettingsIsSpfx"].Value.ToString()) : false;                // spfx param

            // create siteurl manager
            SiteUrlManager siteUrlManager = new SiteUrlManager(siteUrl);

            // Create the content type collection
            ContentTypes contentTypes = new ContentTypes();

            DataTable sharePointListFormsData;

            // The raw property is tested rather than isSpfx. An absent value passes null to the
            // URL lookup, while a supplied false passes "False", so the two cases are not the
            // same.
            if (Service.ServiceObjects[0].Properties["K2_Int_FormSettingsIsSpfx"].Value == null)
            {
                sharePointListFormsData = GetSharePointListFormsUrl(siteUrl, Guid.Parse(listId), string.Empty, contentTypeName, null);
            }
            else
            {
                sharePointListFormsData = GetSharePointListFormsUrl(siteUrl, Guid.Parse(listId), string.Empty, contentTypeName, isSpfx.ToString());
            }

            // The literal "init" (any case) skips parsing, so the collection starts empty and the
            // SharePoint-read rows below fill it. Any other value must be XML that fromXml can
            // read.
            if (!formsData.Equals("init", StringComparison.OrdinalIgnoreCase))
            {
                // Fill the contenttypes collection with data from XML.
                contentTypes.fromXml(formsData);

                // User can change default content type. In this case, no urls will be pushed to
                // SP and the current data must be saved to the destination DB.
                // Check if the default content type is changed.
                if (currentContentType != null)
                {
                    // The supplied URLs and form types are applied to the named content type
                    // before the collection is saved or returned.
                    contentTypes.Update(currentContentType, newFormUrl, newFormType, editFormUrl, editFormType, displayFormUrl, displayFormType, isSpfx);
                }
            }

            // Need to save the info for the current/default ContentType, if we don't have it yet.
            if (!contentTypes.Contains(contentTypeName))
            {
                // Each row of the SharePoint data is added under the same requested content type
                // name. An empty URL maps to the matching *Default type and a filled one to the
                // *Form type; for example, an empty K2_Int_EditFormUrl gives "EditDefault".
                foreach (DataRow row in sharePointListFormsData.Rows)
                {
                    ContentTypeInfo ct = new ContentTypeInfo
                    {
                        Name = contentTypeName,
                        NewFormUrl = row["K2_Int_NewFormUrl"].ToString(),
                        NewFormType = string.IsNullOrEmpty(row["K2_Int_NewFormUrl"].ToString()) ?
                                        "NewDefault" :
                                        "NewForm",
                        EditFormUrl = row["K2_Int_EditFormUrl"].ToString(),
                        EditFormType = string.IsNullOrEmpty(row["K2_Int_EditFormUrl"].ToString()) ?
                                        "EditDefault" :
                                        "EditForm",
                        DisplayFormUrl = row["K2_Int_DisplayFormUrl"].ToString(),
                        DisplayFormType = string.IsNullOrEmpty(row["K2_Int_DisplayFormUrl"].ToString()) ?
                                        "DisplayDefault" :
                                        "DisplayForm",
                    };

                    if (row["ListIsDefaultContentType"] != null)
                    {
                        ct.IsDefaultContentType = bool.Parse(row["ListIsDefaultContentType"].ToString());
                    }

                    if (row["K2_Int_FormSettingsIsSpfx"] != null)
                    {
                        ct.IsSpfx = bool.Parse(row["K2_Int_FormSettingsIsSpfx"].ToString());
                    }

                    contentTypes.Add(ct);
                }
            }

            // Create the data table object to be returned to CALRELIO.net
            using (DataTable formsSettings = new DataTable())
            {
                formsSettings.Locale = CultureInfo.InvariantCulture;
                formsSettings.Columns.Add("K2_Int_ManageFormsXml");
                formsSettings.Columns.Add("K2_Int_FormSettingsNewItemType");
                formsSettings.Columns.Add("K2_Int_FormSettingsEditItemType");
                formsSettings.Columns.Add("K2_Int_FormSettingsDisplayItemType");
                formsSettings.Columns.Add("K2_Int_NewFormUrl");
                formsSettings.Columns.Add("K2_Int_EditFormUrl");
                formsSettings.Columns.Add("K2_Int_DisplayFormUrl");
                formsSettings.Columns.Add("ListContentTypeName");
                formsSettings.Columns.Add("K2_Int_FormSettingsIsSpfx");

                // The result always has exactly one row, describing the requested content type,
                // plus the XML of the whole collection.
                DataRow row = formsSettings.NewRow();

                // The requested content type is expected to be in the collection at this point,
                // either from the parsed XML or from the rows added above. Its values fill the
                // returned row.
                ContentTypeInfo cti = contentTypes[contentTypeName];

                // The same XML string is both returned and, when saving, sent to the management
                // SmartObject, so both sides see identical data.
                string toXmlResult = contentTypes.toXml().ToString();

                // The data should be sent to CALRELIO.net in all cases.
                row["K2_Int_ManageFormsXml"] = toXmlResult;
                row["ListContentTypeName"] = contentTypeName;
                row["K2_Int_NewFormUrl"] = cti.NewFormUrl;
                row["K2_Int_EditFormUrl"] = cti.EditFormUrl;
                row["K2_Int_DisplayFormUrl"] = cti.DisplayFormUrl;
                row["K2_Int_FormSettingsNewItemType"] = cti.NewFormType;
                row["K2_Int_FormSettingsEditItemType"] = cti.EditFormType;
                row["K2_Int_FormSettingsDisplayItemType"] = cti.DisplayFormType;
                row["K2_Int_FormSettingsIsSpfx"] = cti.IsSpfx;

                formsSettings.Rows.Add(row);

                if (saveSettings)
                {
                    // Stores the forms XML for this list through the management SmartObject of the
                    // instance site. The sub-site path tells that SmartObject which sub-site the
                    // list is in, and is null when the site is not a sub-site.
                    ExecuteSmartObjectReadMethod(
                        ConfigHelper.GenerateSmartObjectSystemName(
                            siteUrlManager.InstanceSiteUrl,
                            "Management K2Application"),
                        "SetListFormsUrlFromXml",
                        new Dictionary<string, string>()
                        {
                            { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl },
                            { "ListId", listId.ToString() },
                            { "K2_Int_FormsUrlXml", toXmlResult },
                        },
                        false);

                    // If the current form is the default, then update the integration settings too
                    string defaultContentTypeName = contentTypes.DefaultContentTypeName;
                    // Integration settings are only updated when the content type being saved is
                    // the collection's default. The comparison ignores case, and a null or empty
                    // default never matches.
                    if (contentTypes != null && !string.IsNullOrEmpty(defaultContentTypeName) && defaultContentTypeName.Equals(currentContentType, StringComparison.OrdinalIgnoreCase))
                    {
                        // Passes only the site URL, list Guid and the new, edit and display URLs
                        // of the requested content type; every other argument is null.
                        UpdateSharePointIntegrationSetting(
                            null,
                            siteUrl,
                            new Guid(listId),
                            null,
                            null,
                            cti.NewFormUrl,
                            null,
                            cti.EditFormUrl,
                            null,
                            cti.DisplayFormUrl,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null);
                    }
                }

                return formsSettings;
            }
        }

        /// <summary> Refreshes the service objects of a list and, if requested, generates and links its SmartObjects. </summary>
        /// <param name="siteUrl"> The site url. </param>
        /// <param name="listId"> The list id. </param>
        /// <param name="linkSmOScope"> The link scope of the generated SmartObjects. </param>
        /// <param name="overwriteExistingSmartObjects"> Whether existing SmartObjects are overwritten. </param>
        /// <param name="generateSmartObjects"> Whether SmartObjects are generated. </param>
        /// <param name="createListSetting"> Whether the list setting is created. </param>
        /// <returns> The SmartObject system name and category id, or null when no SmartObjects are generated. </returns>
        public DataTable ManageSharePointListSmartObject(string siteUrl, string listId, string linkSmOScope, bool overwriteExistingSmartObjects, bool generateSmartObjects, bool createListSetting)
        {
            Guid listGuid;
            // A list id that is not a Guid ends the call before any server work is done.
            if (!Guid.TryParse(listId, out listGuid))
            {
                throw new Exception();
            }

            SiteUrlManager siteUrlManager = new SiteUrlManager(siteUrl);

            if (generateSmartObjects)
            {
                string categoryPath = string.Empty;
                long rights = 0L;
                // Reads the DocumentLibrary flag from the first row of the list details, which
                // decides whether the Libraries or Lists sub-category is checked.
                bool isDocumentLibrary = bool.Parse(GetSharePointListDetails(siteUrl, listId).Rows[0]["DocumentLibrary"].ToString());
                if (!IsAuthorizedForSP2013InstanceSubCategory(siteUrlManager, listGuid, isDocumentLibrary ? "Libraries" : "Lists", out categoryPath, out rights))
                {
                    string currentUser = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
                    // The call goes on if either the sub-category check passes or the returned
                    // rights include bit 16777216. Otherwise UnauthorizedActionException is thrown
                    // with that bit and the category path. The check runs only when SmartObjects
                    // will be generated.
                    if ((rights & 16777216L) == 0L)
                    {
                        throw new UnauthorizedActionException(currentUser, 16777216L, categoryPath, "Category", null);
                    }
                }
            }

            // The service instance is built for the instance site behind siteUrlManager and
            // carries the current session cookie for its own server calls.
            SpServiceInstance spServiceInstance = new SpServiceInstance(
                new SpServiceInstanceCreationInfo(_serverMarshalling, _serviceAssembly, _hostServerConnectionString, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie),
                siteUrlManager);
            // The order matters: service objects are built from the list and its related lists,
            // then checked for duplicate list settings, and only then refreshed.
            spServiceInstance.InitializeServiceObjects(GetRefreshLists(siteUrlManager, listId));
            ValidateDuplicateListSettings(spServiceInstance);
            spServiceInstance.Refresh();

            // The service objects are refreshed even when no SmartObjects are generated, and the
            // caller then gets null instead of a table.
            if (!generateSmartObjects)
            {
                return null;
            }

            // Generation comes before default methods and associations, since those steps work on
            // the generated SmartObject definitions.
            spServiceInstance.GenerateSmartObjects(overwriteExistingSmartObjects);
            spServiceInstance.SetDefaultMethods();
            spServiceInstance.SetAssociations();

            SmartObjectManagementServer managementServer = new SmartObjectManagementServer();
            managementServer.CreateConnection();
            managementServer.Connection.Open(_hostServerConnectionString);
            managementServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

            // Disposes the management connection when the block ends, including when one of the
            // steps throws. The link-scope work started below opens its own connection.
            using (managementServer.Connection)
            {
                CreateListSettings(managementServer, spServiceInstance, siteUrl, listId, createListSetting);
                // The category is found from the main SmartObject's Guid, so it must already be
                // generated. The same id limits which SmartObjects the next step may delete.
                int categoryId = GetCategoryID(spServiceInstance.MainServiceObject.SmartObjectDefinition.Guid);
                DeleteFieldSmartObjects(managementServer, spServiceInstance, categoryId);
                // Starts in the background and is not awaited, so the table below can be returned
                // before linking finishes.
                SetSmartObjectLinkScope(spServiceInstance, siteUrlManager, listId, linkSmOScope);

                DataTable result = new DataTable
                {
                    Locale = CultureInfo.InvariantCulture,
                    Columns =
                    {
                        { "K2_Int_SmartObjectSystemName", typeof(string) },
                        { "K2_Int_CategoryId", typeof(string) }
                    }
                };

                DataRow row = result.NewRow();
                row["K2_Int_SmartObjectSystemName"] = spServiceInstance.MainServiceObject.SmartObjectName;
                row["K2_Int_CategoryId"] = categoryId;
                result.Rows.Add(row);

                return result;
            }
        }

        /// <summary> Gets the list relationships to refresh for a list. </summary>
        private DataTable GetRefreshLists(SiteUrlManager siteUrlManager, string listId)
        {
            SmartObjectManagementServer managementServer = new SmartObjectManagementServer();
            managementServer.CreateConnection();
            managementServer.Connection.Open(_hostServerConnectionString);
            managementServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

            using (managementServer.Connection)
            {
                // Asks the management SmartObject of the instance site for the relationships to
                // refresh for this list, keyed by sub-site path and list id. The connection opened
                // above is disposed when the method returns.
                return ExecuteSmartObjectListMethod(
                    ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.K2_Int_ManagementSmartObject),
                    "GetListRelationshipsForRefresh",
                    new Dictionary<string, string>()
                    {
                        { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl },
                        { "ListId", listId },
                    },
                    false,
                    null);
            }
        }

        /// <summary> Deletes the field SmartObjects of the category that no longer belong to the service instance. </summary>
        private void DeleteFieldSmartObjects(SmartObjectManagementServer smartObjectManagementServer, ISpServiceInstance spServiceInstance, int catId)
        {
            SmartObjectExplorer categorySmartObjects = GetCategorySmartObjects(smartObjectManagementServer, catId);
            ManageSmartObjects manageSmartObjects = new ManageSmartObjects();
            // The names of the instance's current service objects are passed as the set to keep
            // when the category's field SmartObjects are handled.
            manageSmartObjects.DeleteFieldSmartObjects(
                smartObjectManagementServer,
                categorySmartObjects,
                spServiceInstance.SpServiceObjects.Select(s => s.ServiceObjectName).ToList());
        }

        /// <summary> Sets the link scope of the generated SmartObjects in the background. </summary>
        private void SetSmartObjectLinkScope(ISpServiceInstance spServiceInstance, SiteUrlManager siteUrlManager, string listId, string linkSmOScope)
        {
            // A fire-and-forget task: the caller does not wait for it, and an exception thrown
            // inside it is not passed back to the caller.
            Task.Factory.StartNew(() => SetSmartObjectLinkScopeExecution(spServiceInstance, siteUrlManager, listId, linkSmOScope));
        }

        private void SetSmartObjectLinkScopeExecution(ISpServiceInstance spServiceInstance, SiteUrlManager siteUrlManager, string listId, string linkSmOScope)
        {
            WebDesignerManagementServer webDesignerServer = new WebDesignerManagementServer();
            // Runs on a background thread with its own web designer connection, opened and
            // impersonated here, so it does not depend on connections the caller has already
            // disposed.
            using (webDesignerServer.CreateConnection())
            {
                webDesignerServer.Connection.Open(_hostServerConnectionString);
                webDesignerServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                // Several service objects can share one SmartObject definition, so Guids are
                // de-duplicated first; ToDictionary would throw on a repeated key. Each entry gets
                // the same label resource.
                Dictionary<string, string> smartObjects = spServiceInstance.SpServiceObjects
                    .Select(x => x.SmartObjectDefinition.Guid.ToString())
                    .Distinct()
                    .ToDictionary(s => s, s => Resources.label_linkSmOScopeForListLib);

                ManageSharePointListSmartObjectLinking(webDesignerServer, siteUrlManager, listId, linkSmOScope, smartObjects);
            }
        }

        internal partial class K24SPAppSettings : IDisposable
        {
            /// <summary>
            /// The owning Execute instance, used by AppVersion to run the management read method.
            /// </summary>
            private Execute _execute = null;
            /// <summary>
            /// The site whose management SmartObject supplies AppVersion; while it is null or
            /// empty, the getter never queries.
            /// </summary>
            private string _appCatSite = null;
            private string _appVersion = null;
            /// <summary>
            /// Passed to the read method as the text "True" or "False".
            /// </summary>
            private bool _settingsListExists = false;

            /// <summary><see cref="Execute.SiteUrlManager"/> object. (set via constructor)</summary>
            /// <remarks>Non-nullable</remarks>
            public SiteUrlManager SiteUrlManager { get; private set; }

            /// <summary>KeyValue Pair: K2_Int_SPSmartforms</summary>
            public string SmartFormsRuntimeURL { get; set; }

            /// <summary>KeyValue Pair: K2_Int_SolutionDesignerURL</summary>
            public string SolutionDesigners { get; set; }

            /// <summary>KeyValue Pair: K2_Int_SolutionParticipantsAndObservers</summary>
            public string SolutionParticipants { get; set; }

            /// <summary>KeyValue Pair: K2_Int_EnvLibSmartFormsDesignerField</summary>
            public string EnvLibSmartFormsDesignerFieldName { get; set; }

            /// <summary>KeyValue Pair: K2_Int_EnvLibSmartFormsRuntimeField</summary>
            public string EnvLibSmartFormsRuntimeFieldName { get; set; }

            /// <summary>KeyValue Pair: K2_Int_ApplicationFullControl</summary>
            public string ApplicationFullControl { get; set; }

            /// <summary>KeyValue Pair: K2_Int_FormsBaseURL</summary>
            public string FormsBaseURL { get; set; }

            /// <summary>KeyValue Pair: K2_Int_SPAppVersion</summary>
            public string AppVersion
            {
                get
                {
                    // Loaded on first read and kept. A value set earlier, even an empty string,
                    // blocks the query. If the read returns a null value, the next get queries
                    // again.
                    if (this._appVersion == null && !string.IsNullOrEmpty(_appCatSite))
                    {
                        this._appVersion = _execute.ExecuteSmartObjectReadMethod(
                            ConfigHelper.GenerateManagmentSmartObjectSystemName(_appCatSite, ManagmentSmartObjectType.K2_Int_ManagementSmartObject),
                            "GetVelvaDexettings",
                            new Dictionary<string, string>()
                            {
                                { "SettingsListExists", this._settingsListExists.ToString() },
                            },
                            true //Always attempt to get from spCache first...
                        )[AppVersionColumnName].Value;
                    }
                    return this._appVersion;
                }
                set
                {
                    // Setting the value replaces any loaded value, and setting null makes the next
                    // get query the server again if the site is known.
                    this._appVersion = value;
                }
            }

            /// <summary>KeyValue Pair: K2_AutoActivateFeatures</summary>
            public string SiteCollAutoActivate { get; set; }

        }
    }
}
