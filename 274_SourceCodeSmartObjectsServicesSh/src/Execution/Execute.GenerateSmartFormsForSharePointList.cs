/*
 * Generates SmartForms views and forms for a SharePoint list or document library from its
 * SmartObject, and handles reading, setting and resetting the list's stored form URLs. The main
 * generator resets the instance collections and GenerationProperties, then reads list details
 * through a management SmartObject. It builds one content-type container for each qualifying
 * update method, or one for the list default, then runs the Manage* helpers over each container
 * and deploys the views and forms they queue in a single call. The result is a one-row table
 * holding XML that lists, for each content type, its name and its generated form URLs. The
 * remaining methods read arguments from the first service object and pass them to overloads that
 * do the storage work.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using SourceCode.Data.SmartObjectsClient;
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Management;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.Forms.Management;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Xml.Linq;
    using SFGeneration;
    using SFGeneration.Management;
    using SFGeneration.Objects;
    using SourceCode.SmartObjects.Client;
    using SourceCode.Forms.Authoring;
    using SourceCode.Forms.Management.ConfiguratorIntegration;
    using System.Linq;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
    using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Interfaces;
    using Resources = SourceCode.SmartObjects.Services.SharePoint.Integration.Properties.Resources;

    public partial class Execute
    {
        #region Public Methods

        /// <summary>
        /// Generates the form pages for a sharepoint list as per specified content types associated with it
        /// </summary>
        /// <param name="Service"></param>
        /// <returns></returns>
        internal DataTable GenerateSmartFormsForSharePointList(ServiceInstance Service, string smartObjectName)
        {
            // These instance members are reset on every call because the helpers called below read
            // and add to them through this, so each run only deploys what it queued itself.
            this.FormViewCollection = new ContextCollection();
            this.ViewsToDeploy = new ViewCollection();
            this.FormsToDeploy = new FormCollection();

            this.ContentTypeFormsContainerCollection = new List<ISFContentTypeContainer>();
            this.GenerationProperties = new GenerationProperties();

            // The configuration manager is only used later, to check the modern forms feature flag
            // when building the result XML.
            IConfigurationManager configManager = _serverMarshalling.GetConfigurationManagerContext();
            string subscriptionId = string.Empty;
            XDocument contentTypeFormsUrlXml = null;

            try
            {
                // The forms manager is disposed at the end of the block, so it and the connection
                // made from it last only for one generation run.
                using (FormsManager formsManager = new FormsManager())
                {
                    // Get and cache list properties in variables
                    GenerationProperties.SmartObjectName = string.IsNullOrEmpty(smartObjectName) ? Service.ServiceObjects[0].Properties["K2_Int_SmartObjectSystemName"].Value.ToString() : smartObjectName;
                    GenerationProperties.Site.Url = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
                    // SiteUrlManager splits the site URL into the instance URL and the
                    // subsite-relative URL that the management SmartObject calls below need.
                    GenerationProperties.SiteUrlManager = new SiteUrlManager(GenerationProperties.Site.Url);
                    GenerationProperties.Site.Title = Service.ServiceObjects[0].Properties["K2_Int_SiteTitle"].Value.ToString();
                    GenerationProperties.SourceUrl = Service.ServiceObjects[0].Properties["K2_Int_SourceUrl"].Value.ToString();
                    GenerationProperties.List.Id = Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString();
                    subscriptionId = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();

                    // Get list properties (Smart Forms Details).
                    var smartFormDetails = ExecuteSmartObjectReadMethod(
                        smartObjectSystemName: ConfigHelper.GenerateManagmentSmartObjectSystemName(GenerationProperties.SiteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.SPSite),
                        methodName: "GetSmartFormsDetails",
                        inputParameters: new Dictionary<string, string>
                        {
                            { "K2_Int_SubSiteRelativeUrl", GenerationProperties.SiteUrlManager.SubSiteRelativeUrl },
                            { "ListId", GenerationProperties.List.Id },
                        },
                        true);

                    // See GetSmartFormsDetails.cs
                    GenerationProperties.ServerVersion = Convert.ToInt32(smartFormDetails["SPServerVersion"].Value);
                    // The category path is derived from the SmartObject name, so this line must
                    // follow the name assignment above; the path is later used as the deploy
                    // target.
                    GenerationProperties.CategoryPath = this.GetCategoryPath(GenerationProperties.SmartObjectName);
                    GenerationProperties.List.Title = smartFormDetails["Title"].Value;
                    GenerationProperties.List.DefaultOrFirstSupportedContentType = smartFormDetails["ListDefaultContentType"].Value;
                    // bool.Parse accepts only "True" or "False" (case-insensitive, surrounding
                    // whitespace ignored), so any other returned text ends the run with a
                    // FormatException.
                    GenerationProperties.List.AttachmentsEnabled = bool.Parse(smartFormDetails["ListEnableAttachments"].Value);
                    GenerationProperties.List.EntityTypeName = smartFormDetails["EntityTypeName"].Value;
                    GenerationProperties.List.ServerRelativeUrl = smartFormDetails["ListServerRelativeUrl"].Value;
                    GenerationProperties.List.ContentTypesEnabled = bool.Parse(smartFormDetails["ListContentTypesEnabled"].Value);

                    // The attachments SmartObject name is built from the list title,
                    // server-relative URL and entity type name, so it must come after those three
                    // are filled in from the details row.
                    GenerationProperties.Attachments.SmartObjectName = ConfigHelper.GenerateAttachmentsSmartObjectSystemName(GenerationProperties.SiteUrlManager.InstanceSiteUrl, GenerationProperties.List.Title, GenerationProperties.List.ServerRelativeUrl, GenerationProperties.List.EntityTypeName);

                    // This starting content type uses the list's default content type id and name,
                    // with the last argument true. It is used as is when the SmartObject has no
                    // per-content-type update methods.
                    SFContentType defaultSFContentType = new SFContentType(smartFormDetails["ListContentTypeId"].Value, GenerationProperties.List.DefaultOrFirstSupportedContentType, true);

                    // Only a base type of DocumentLibrary marks the list as a library. That flag
                    // later chooses which lookup method must exist, which update method names
                    // count, and which label is stripped from display names.
                    if (StringComparer.OrdinalIgnoreCase.Equals(smartFormDetails["ListBaseType"].Value.ToUpper(), "DOCUMENTLIBRARY"))
                    {
                        GenerationProperties.List.IsDocLib = true;
                    }

                    // The connection, generator and SmartObject share one using scope, so all
                    // three are disposed together even when a check or deploy below throws.
                    using (BaseAPIConnection conn = formsManager.CreateConnection())
                    using (FormsGeneration frmGen = new FormsGeneration(_hostServerConnectionString))
                    using (GenerationProperties.SmartObject = ConfigHelper.GetSmartObject(GenerationProperties.SmartObjectName, _hostServerConnectionString))
                    {
                        // These lookups exist only for their side effect. Indexing a missing
                        // property or list method throws KeyNotFoundException, which shows the
                        // SmartObject lacks the time zone property or the lookup method for its
                        // list kind. That is turned into an ArgumentException before any
                        // connection is opened or anything is deployed.
                        try
                        {
                            // Intended to cause KeyNotFoundException.
                            _ = GenerationProperties.SmartObject.Properties["SharePoint_TimeZone"];

                            if (GenerationProperties.List.IsDocLib)
                            {
                                // Intended to cause KeyNotFoundException.
                                _ = GenerationProperties.SmartObject.ListMethods["GetDocumentsMetaDataForLookup"];
                            }
                            else
                            {
                                // Intended to cause KeyNotFoundException.
                                _ = GenerationProperties.SmartObject.ListMethods["GetListItemsForLookup"];
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            throw new ArgumentException(Resources.error_RegenerateSmartObjectBeforeSmartForms);
                        }

                        // The connection is opened and impersonation is applied before any helper
                        // receives conn, so all view and form work runs under the session that was
                        // set up here.
                        conn.Open(_hostServerConnectionString);
                        conn.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                        bool isAttachmentsViewsCreated = false;
                        // The attachment view manager is created whether or not attachments are
                        // enabled, so the RemoveViews call after deployment always has an instance
                        // to use.
                        ViewManager attachmentsViews = new AttachmentViewManager(this, formsManager, conn);
                        // With attachments enabled, the attachments SmartObject is loaded and its
                        // views are generated. Without them, only the list view name is computed,
                        // the attachments SmartObject is deleted, and the flag is set so that
                        // RemoveViews runs after deployment.
                        if (GenerationProperties.List.AttachmentsEnabled)
                        {
                            // build attachment view related properties
                            GenerationProperties.Attachments.SmartObject = ConfigHelper.GetSmartObject(GenerationProperties.Attachments.SmartObjectName, _hostServerConnectionString);
                            attachmentsViews.GenerateViews();
                        }
                        else
                        {
                            GenerationProperties.Attachments.ListViewName = GenerateSFObjectSystemName(ViewFormType.AttachmentsList, GenerationProperties.Attachments.SmartObjectName, string.Empty, SmartFormObjectType.View);
                            DeleteSmartObject(GenerationProperties.Attachments.SmartObjectName);
                            isAttachmentsViewsCreated = true;
                        }
                        var contentTypeMethodsCollection = new List<SmartMethod>();

                        // Only List-type methods whose names extend one of the two base update
                        // names are kept. For example, "UpdateListItemTask" or
                        // "UpdateDocumentMetadataByIdInvoice" is kept, while the plain
                        // "UpdateListItem" is not.
                        foreach (SmartMethod method in GenerationProperties.SmartObject.Methods)
                        {
                            MethodType methodType = method.Type;
                            if (methodType.Equals(MethodType.List))
                            {
                                if ((method.Name.StartsWith("UpdateListItem", StringComparison.OrdinalIgnoreCase) && !method.Name.Equals("UpdateListItem", StringComparison.OrdinalIgnoreCase))
                                    || (method.Name.StartsWith("UpdateDocumentMetadataById", StringComparison.OrdinalIgnoreCase) && !method.Name.Equals("UpdateDocumentMetadataById", StringComparison.OrdinalIgnoreCase)))
                                {
                                    contentTypeMethodsCollection.Add(method);
                                }
                            }
                        }

                        // This count includes every matching method, including ones skipped below
                        // for having one input property or fewer.
                        GenerationProperties.List.ContentTypesCount = contentTypeMethodsCollection.Count;

                        if (contentTypeMethodsCollection.Count > 0)
                        {
                            foreach (SmartMethod updateMethod in contentTypeMethodsCollection)
                            {
                                // Methods with a single input property are skipped, so no
                                // container is built for them.
                                if (updateMethod.InputProperties.Count > 1)
                                {
                                    GenerationProperties.List.UpdateMethodNames(updateMethod.Name);

                                    // The content type name is recovered by stripping the update
                                    // label prefix and the list item or document suffix from the
                                    // display name. If the labels were "Update" and "List Item",
                                    // then "Update Task List Item" would become "Task".
                                    string contentTypeName = updateMethod.Metadata.DisplayName.Replace(string.Format("{0} ", Resources.label_MethodNamingUpdate), string.Empty).Replace($" {(GenerationProperties.List.IsDocLib ? Resources.labe_MethodNamingDocument : Resources.label_MethodNamingListItem)}", string.Empty);

                                    DataTable contentTypesById = this.ExecuteSmartObjectListMethod(
                                        smartObjectSystemName: ConfigHelper.GenerateManagmentSmartObjectSystemName(GenerationProperties.SiteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.SPList),
                                        methodName: "GetContentTypesByListId",
                                        inputParameters: new Dictionary<string, string>
                                        {
                                            { "K2_Int_SubSiteRelativeUrl", GenerationProperties.SiteUrlManager.SubSiteRelativeUrl },
                                            { "Id", GenerationProperties.List.Id },
                                            { "ContentTypeName", contentTypeName }
                                        },
                                        true,
                                        null);

                                    // Some content types not belonging to the list may be returned from the API
                                    if (contentTypesById.Rows.Count > 0)
                                    {
                                        // When the API returns rows, the first row's id is paired
                                        // with the recovered name, and the default flag is set
                                        // when that name matches the list default, ignoring case.
                                        // With no rows, the value from the previous iteration, or
                                        // the list default, is passed on unchanged.
                                        defaultSFContentType = new SFContentType(
                                            contentTypesById.Rows[0]["Content Type ID"].ToString(),
                                            contentTypeName,
                                            contentTypeName.Equals(GenerationProperties.List.DefaultOrFirstSupportedContentType, StringComparison.InvariantCultureIgnoreCase));
                                    }

                                    // This runs once for each qualifying update method, so one
                                    // container is added per content type.
                                    this.InitializeNewEditDisplayForms(defaultSFContentType);
                                }
                            }
                        }
                        else
                        {
                            // With no per-content-type update methods, exactly one container is
                            // built, from the list's default content type.
                            this.InitializeNewEditDisplayForms(defaultSFContentType);
                        }

                        // Process forms and views
                        foreach (ISFContentTypeContainer item in this.ContentTypeFormsContainerCollection)
                        {
                            this.ManageSmartForms(formsManager, conn, item);
                            this.ManageNewEditDisplayViews(formsManager, conn, frmGen, item);
                        }

                        // The IsSpfx marker is written only when the modern forms feature is on
                        // and the subscription value read from the service properties equals
                        // SpfxAppSettings.
                        bool isSpfx = configManager.GetFeatureStatus("SPOnlineModernForms") && subscriptionId == SpfxAppSettings;
                        var contentTypeXml = new XElement("ContentTypes");
                        foreach (var ctContainer in this.ContentTypeFormsContainerCollection)
                        {
                            XElement contentTypeInfoContainerXml = new XElement("ContentTypeInfo");
                            contentTypeInfoContainerXml.Add(new XElement("Name", ctContainer.ContentType.Name));

                            // ManageNewEditDisplayForms returns XML whose first
                            // ContentTypeFormsUrlInfo element supplies the URL entries copied
                            // under this content type. First throws InvalidOperationException if
                            // that element is missing.
                            XDocument xDoc = this.ManageNewEditDisplayForms(formsManager, conn, frmGen, ctContainer);
                            contentTypeInfoContainerXml.Add(xDoc.Descendants("ContentTypeFormsUrlInfo").First().Descendants());
                            if (isSpfx)
                            {
                                contentTypeInfoContainerXml.Add(new XElement("IsSpfx", true));
                            }
                            contentTypeXml.Add(contentTypeInfoContainerXml);
                        }

                        contentTypeFormsUrlXml = new XDocument(contentTypeXml);
                        
                        // Views and forms are gathered into one definition list and deployed in a
                        // single call to the category path, so everything queued by the helpers
                        // goes out together.
                        using (Definitions definitionList = new Definitions())
                        {
                            definitionList.AddRange(this.ViewsToDeploy);
                            definitionList.AddRange(this.FormsToDeploy);
                            formsManager.Deploy(definitionList.ToXml(), this.GenerationProperties.CategoryPath, true);
                        }
                        
                        // RemoveViews runs only when the flag was set on the attachments-disabled
                        // branch and _missingList is false. On every other path _missingList is
                        // cleared, so it does not carry over to the next call.
                        if (isAttachmentsViewsCreated && !_missingList)
                        {
                            attachmentsViews?.RemoveViews();
                        }
                        else
                        {
                            _missingList = false;
                        }
                    }
                }

                // The result is a single row with a single column holding the serialized XML, for
                // example
                // <ContentTypes><ContentTypeInfo><Name>Task</Name>…</ContentTypeInfo></ContentTypes>.
                DataTable retTab = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture, Columns = { { "K2_Int_formsUrlXml", typeof(string) } } };
                DataRow retRow = retTab.NewRow();
                retRow["K2_Int_formsUrlXml"] = contentTypeFormsUrlXml.ToString();
                retTab.Rows.Add(retRow);

                return retTab;
            }
            finally
            {
                // Cleanup runs on success and on any exception, disposing the generation
                // properties and every content-type container built during this run.
                if (GenerationProperties != null)
                {
                    GenerationProperties.Dispose();
                }
                if (ContentTypeFormsContainerCollection != null)
                {
                    foreach (var item in ContentTypeFormsContainerCollection)
                    {
                        item.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Generates report form pages for Sharepoint List
        /// </summary>
        /// <param name="service"></param>
        internal DataTable GenerateSmartFormsReportsForWorkflows(ServiceInstance service)
        {
            // The caller must pass an access check for the site and subscription before any report
            // generation starts. Otherwise UnauthorizedAccessException is thrown.
            string siteUrl = service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            string userFQN = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            string subscriptionId = service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();
            var hasAccess = this.CheckAccess(subscriptionId, userFQN, siteUrl, false, false);
            if (!hasAccess)
            {
                throw new UnauthorizedAccessException(Resources.error_unauthorized);
            }
            // Passing empty strings makes the overload fall back to the service properties for
            // both the SmartObject name and the category id.
            return this.GenerateSmartFormsReportsForWorkflows(service, string.Empty, string.Empty);
        }

        /// <summary>
        /// Generates report form pages for Sharepoint List
        /// </summary>
        /// <param name="service"></param>
        internal DataTable GenerateSmartFormsReportsForWorkflows(ServiceInstance service, string smartObjectName, string catId)
        {
            string listId = string.Empty;
            string listTitle = string.Empty;
            string formsUrl;

            // Only the site URL is set on these fresh generation properties, and ManageReports
            // receives the other list values as arguments.
            GenerationProperties = new GenerationProperties();

            string siteUrl = service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();

            //Get list properties from existing SmartObject
            listId = service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString();
            listTitle = service.ServiceObjects[0].Properties["K2_Int_ListTitle"].Value.ToString();
            string smartObjectSystemName = string.IsNullOrEmpty(smartObjectName) ? service.ServiceObjects[0].Properties["K2_Int_SmartObjectSystemName"].Value.ToString() : smartObjectName;
            // An explicit catId overrides the K2_Int_CategoryId property. int.Parse throws
            // FormatException when the chosen text is not an integer.
            int categoryId = int.Parse(string.IsNullOrEmpty(catId) ? service.ServiceObjects[0].Properties["K2_Int_CategoryId"].Value.ToString() : catId);

            FormsManager formsManager = new FormsManager();

            this.GenerationProperties.Site.Url = siteUrl;

            using (BaseAPIConnection connection = formsManager.CreateConnection())
            {
                // As in list generation, the connection is opened and impersonated before
                // ManageReports uses it, and it is disposed once the report URL has been returned.
                connection.Open(_hostServerConnectionString);
                connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                formsUrl = this.ManageReports(formsManager, connection, siteUrl, listId, listTitle, smartObjectSystemName, categoryId);
            }

            // The result is a one-row table carrying only the report form URL returned by
            // ManageReports.
            DataTable retTab = new DataTable("resultTable")
            {
                Locale = CultureInfo.InvariantCulture,
                Columns = { { "K2_Int_WFReportFormUrl", typeof(string) } }
            };

            DataRow retRow = retTab.NewRow();

            retRow["K2_Int_WFReportFormUrl"] = formsUrl;
            retTab.Rows.Add(retRow);

            return retTab;
        }

        /// <summary>
        /// Sets the forms url for Sharepoint List specific to content types associated with it;
        /// This method acts as the facade for method SetSharePointListFormsUrlFromXml that involves in writing content type SF URLs as xml to storage SmartObject
        /// </summary>
        /// <param name="Service"></param>
        internal void SetSharePointListFormsUrl(ServiceInstance Service)
        {
            IConfigurationManager configManager = _serverMarshalling.GetConfigurationManagerContext();
            // The site URL and list id are looked up by property name with null-conditional
            // access. A missing service object, property or value gives null, which leads to
            // ArgumentNullException instead of a NullReferenceException.
            string siteUrl = Service.ServiceObjects?.FirstOrDefault()?.Properties?.FirstOrDefault(x => x.Name == PropertyDefinitions.K2SiteUrl.Name)?.Value?.ToString();
            if (string.IsNullOrWhiteSpace(siteUrl))
            {
                throw new ArgumentNullException(string.Format(Resources.error_SmartObjectPropertyIsRequired, PropertyDefinitions.SiteUrl.Name));
            }
            string listId = Service.ServiceObjects?.FirstOrDefault()?.Properties?.FirstOrDefault(x => x.Name == PropertyDefinitions.K2ListGuid.Name)?.Value?.ToString();
            if (string.IsNullOrWhiteSpace(listId))
            {
                throw new ArgumentNullException(string.Format(Resources.error_SmartObjectPropertyIsRequired, PropertyDefinitions.InternalListId.Name));
            }
            SiteUrlManager siteUrlManager = new SiteUrlManager(siteUrl);
            // The list id must be valid GUID text, otherwise the Guid constructor throws
            // FormatException.
            Guid list = new Guid(listId);
            string newFormUrl, editFormUrl, displayFormUrl, listDefaultContentType;

            // A null form URL or content type id becomes an empty string, so the calls below never
            // receive null for these four values.
            newFormUrl = Service.ServiceObjects[0].Properties["K2_Int_NewFormUrl"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_NewFormUrl"].Value.ToString() : string.Empty;
            editFormUrl = Service.ServiceObjects[0].Properties["K2_Int_EditFormUrl"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_EditFormUrl"].Value.ToString() : string.Empty;
            displayFormUrl = Service.ServiceObjects[0].Properties["K2_Int_DisplayFormUrl"].Value != null ? Service.ServiceObjects[0].Properties["K2_Int_DisplayFormUrl"].Value.ToString() : string.Empty;
            listDefaultContentType = Service.ServiceObjects[0].Properties["ListContentTypeId"].Value != null ? Service.ServiceObjects[0].Properties["ListContentTypeId"].Value.ToString() : string.Empty;
            // On the modern forms path for Office 365 sites, each content type returned for the
            // list, excluding folder and hidden types, gets its own one-entry XML stored with the
            // same three URLs and IsSpfx true. The method then returns without calling
            // SetListFormsUrl.
            if (configManager.GetFeatureStatus(ConfigEnumerations.Features.SPOnlineModernForms) && IsOffice365(siteUrl))
            {
                // Content Types being returned are based on the configured ones            
                var contentTypes = ExecuteSmartObjectListMethod(
                    smartObjectSystemName: ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.SPList),
                    methodName: "GetContentTypesByListId",
                    inputParameters: new Dictionary<string, string>
                    {
                        { PropertyDefinitions.K2SiteRelativeUrl.Name, siteUrlManager.SubSiteRelativeUrl },
                        { PropertyDefinitions.Id.Name, listId },
                        { "IncludeFolderContentType", "False"},
                        { "IncludeHiddenContentTypes", "False"}
                    });

                // If no content types are returned, nothing is stored and the method returns.
                foreach (DataRow r in contentTypes.Rows)
                {
                    string contentTypeName = r["Content Type Name"].ToString();
                    ContentTypes c = new ContentTypes();
                    c.Add(new ContentTypeInfo
                    {
                        Name = contentTypeName,
                        NewFormUrl = newFormUrl,
                        EditFormUrl = editFormUrl,
                        DisplayFormUrl = displayFormUrl,
                        NewFormType = SFGeneration.Interfaces.FormTypeName.NewForm,
                        EditFormType = SFGeneration.Interfaces.FormTypeName.EditForm,
                        DisplayFormType = SFGeneration.Interfaces.FormTypeName.DisplayForm,
                        IsSpfx = true
                    });
                    // Each write carries only one content type, so a list with three content types
                    // leads to three separate storage calls.
                    XDocument contentTypeXml = c.toXml();
                    this.SetSharePointListFormsUrlFromXml(siteUrl, list, contentTypeXml.ToString());
                }
                return;
            }

            // For other sites or with the feature off, the three URLs and the default content type
            // id are sent in one SetListFormsUrl call on the site management SmartObject.
            ExecuteSmartObjectReadMethod(
                smartObjectSystemName: ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.SPSite),
                methodName: "SetListFormsUrl",
                inputParameters: new Dictionary<string, string>
                {
                    { PropertyDefinitions.K2SiteRelativeUrl.Name, siteUrlManager.SubSiteRelativeUrl },
                    { PropertyDefinitions.ListId.Name, list.ToString() },
                    { PropertyDefinitions.NewFormUrl.Name, newFormUrl },
                    { PropertyDefinitions.EditFormUrl.Name, editFormUrl },
                    { PropertyDefinitions.DisplayFormUrl.Name, displayFormUrl },
                    { PropertyDefinitions.K2ListDefaultContentType.Name, listDefaultContentType }
                });
        }

        /// <summary>
        /// Sets the forms url for Sharepoint List specific to content types associated with it, forms url's are passed as xml from composite SmartObject;
        /// </summary>
        /// <param name="Service"></param>
        internal void SetSharePointListFormsUrlFromXml(ServiceInstance Service)
        {
            // All three values are required here. A null value throws on ToString, and the list id
            // must be valid GUID text.
            SetSharePointListFormsUrlFromXml(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString(),
                new Guid(Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString()),
                Service.ServiceObjects[0].Properties["K2_Int_FormsUrlXml"].Value.ToString());
        }

        /// <summary>
        /// Resets the forms url in storage object;
        /// This method acts as the facade for method ResetSharePointListFormsUrl that involves in clearing values of SF URLs in storage SmartObject
        /// </summary>
        /// <param name="Service"></param>
        internal DataTable ResetSharePointListFormsUrl(ServiceInstance Service)
        {
            // The site URL and list id are read as they stand and passed on, and the overload does
            // the clearing and builds the returned table.
            string siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            var list = new Guid(Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString());
            return ResetSharePointListFormsUrl(siteUrl, list);
        }

        /// <summary>
        /// Gets the forms url from storage object
        /// </summary>
        /// <param name="Service"></param>
        internal DataTable GetSharePointListFormsUrl(ServiceInstance Service)
        {
            // A null default content type id becomes an empty string. The last two arguments are
            // passed as an empty string and null.
            string listDefaultContentType = Service.ServiceObjects[0].Properties["ListContentTypeId"].Value == null ? string.Empty : Service.ServiceObjects[0].Properties["ListContentTypeId"].Value.ToString();
            return GetSharePointListFormsUrl(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString(),
                new Guid(Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString()),
                listDefaultContentType, string.Empty, null);
        }

        #endregion Public Methods
    }
}
