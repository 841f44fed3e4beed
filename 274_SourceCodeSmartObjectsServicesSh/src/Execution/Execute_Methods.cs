/*
 * Holds two internal operations of the Execute class that bring platform artifacts back in line
 * with SharePoint. The rename operation reads a list's current title and refreshes that list's
 * service objects under the process identity. It then renames the list's category, republishes the
 * matching SmartObjects and rewrites the display names of their generated views and forms,
 * replacing the old title with the new one. Last, it stores the new title in the integration
 * setting. The group refresh operation picks SharePoint security groups, either the solution
 * designers and participants or every group on the site, and re-resolves each one in the identity
 * service. Both take their input from the first service object's properties and switch
 * Thread.CurrentPrincipal to the process Windows identity for part of the work, restoring it in a
 * finally block.
 */
using SourceCode.Categories.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SharePoint15.Client.Extensions.System;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Internal Methods

        /// <summary>
        /// Renames the SmartObjects, views, forms and category generated for a list after the list title changed.
        /// </summary>
        internal DataTable RenameSharePointListArtifacts(ServiceInstance Service, string newCatID = "")
        {
            // The session owner's fully qualified name, the list's site URL and the app site URL
            // are checked together by CheckAccess before any connection is opened, so a refused
            // check changes nothing.
            var SITE_ID = _serverMarshalling.GetSessionManagerContext().CurrentSessionOwner.FQN;
            // Every input to this method comes from the first service object's properties.
            var siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            var k2SiteUrl = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();
            // validate backlink
            if (!CheckAccess(k2SiteUrl, SITE_ID, siteUrl, false, false))
            {
                // Thrown before any artifact is touched, so a refused caller leaves the category,
                // SmartObjects, views and forms unchanged.
                throw new UnauthorizedAccessException(Properties.Resources.error_unauthorized);
            }

            // The result always has a single string column and one row: "ArtifactCheckedOut" when
            // the rename is blocked, "Success" otherwise. Any other failure surfaces as an
            // exception rather than as a row.
            DataTable dtResult = new DataTable("resultTable");
            dtResult.Locale = CultureInfo.InvariantCulture;
            ///Column Added
            dtResult.Columns.Add("k2_Int_Result", typeof(string));

            //Variable defined for runtime Smart Object creation
            DataRow dr = null;
            // Declared outside the try so the outer finally can dispose it on every path,
            // including the early return.
            SharePointService service = null;
            SharePointServiceInstance serviceInstance = null;
            string strServiceInstanceSystemName = string.Empty;

            //SmartObject For [SOManagement]
            SmartObjectManagementServer soManagement = new SmartObjectManagementServer();

            //SmartObject For Management 
            var listId = Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString().Replace("{", "").Replace("}", "");
            var listBreadcrumbs = string.Empty;
            // SiteUrlManager splits the site URL in two. The instance site URL builds SmartObject
            // and instance system names, and the sub-site relative URL is passed as a method
            // parameter.
            SiteUrlManager objSiteUrl = new SiteUrlManager(siteUrl);
            // IgnoreMissingList is False, so the list must exist. Its Title read here is the
            // list's current title, which becomes the new name for every artifact.
            SmartPropertyCollection spcollList = ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(objSiteUrl.InstanceSiteUrl, ManagmentSmartObjectType.List), "GetListById", new Dictionary<string, string>
            {
                { "K2_Int_SubSiteRelativeUrl", objSiteUrl.SubSiteRelativeUrl },
                { "Id", listId },
                { "IgnoreMissingList", "False" }
            }, false);

            var newListTitle = spcollList["Title"].Value.ToString();
            listBreadcrumbs = spcollList["RelativeUrl"].Value.ToString();
            // Content types are read once and reused for every List or Document service object
            // below. Folder and hidden content types are excluded, so no view or form names are
            // generated for them.
            DataTable dtContentTypes = ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(objSiteUrl.InstanceSiteUrl, ManagmentSmartObjectType.List), "GetContentTypesByListId", new Dictionary<string, string>
            {
                { "K2_Int_SubSiteRelativeUrl", objSiteUrl.SubSiteRelativeUrl },
                { "Id", listId },
                { "IncludeFolderContentType", "False" },
                { "IncludeHiddenContentTypes", "False" },
            }, false, null);
            // Only the first row of the stored integration setting is used. Its ListDisplayName
            // still holds the old title, which is the text searched for and replaced in view and
            // form display names.
            DataTable dinamicSOs = GetSharePointIntegrationSettingWithoutId(siteUrl, new Guid(listId), null, null, null, null, null);
            var existingListTitle = dinamicSOs.Rows[0]["ListDisplayName"].ToString();
            var existingCatID = string.Empty;
            // A category id passed by the caller takes precedence over the one stored in the
            // setting. Either value must parse as Int32 further down.
            if (newCatID != string.Empty)
            {
                existingCatID = newCatID;
            }
            else
            {
                existingCatID = dinamicSOs.Rows[0]["CategoryId"].ToString();
            }
           
            // Filled by RenameCategory. It is then the deployment category for every published
            // SmartObject, deployed view and deployed form.
            string repCatID = null;

            // Definitions are collected here and published together in one call after the loop
            // over service objects.
            SmartObjectDefinitionsPublish publish = new SmartObjectDefinitionsPublish();
            // These hold the views and forms that will be renamed. Entries are kept unique by Guid
            // because several SmartObjects can lead to the same view or form.
            List<ViewInfo> viewLstFin = new List<ViewInfo>();
            List<FormInfo> formLstFin = new List<FormInfo>();
            // These hold the system names the generator would give each expected view and form. A
            // view or form is renamed only if its Name appears here. The lists grow across the
            // loop, so later SmartObjects also match names collected for earlier ones.
            var viewReplacementString = new List<string>();
            var formReplacementString = new List<string>();
            try
            {
                // Built from the host connection string and the service assembly's instance and
                // type data. The outer finally disposes it.
                service = new SharePointService(SharePointService.SharePointServiceTypeId, _hostServerConnectionString, _serviceAssembly.ServiceInstanceGuid, _serviceAssembly.ServiceTypeGuid, _serviceAssembly.ServiceInstanceXml, _serviceAssembly.ServiceTypeXml);
                strServiceInstanceSystemName = ConfigHelper.GenerateInstanceSystemName(objSiteUrl.InstanceSiteUrl);
                // The instance is found by a system name derived from the instance site URL and is
                // disposed when this block ends.
                using (serviceInstance = service.LoadServiceInstance(strServiceInstanceSystemName))
                {
                    // This connection is opened and impersonated for the calling session when it
                    // is pass-through. The category server and the forms manager reuse it, so
                    // category, view, form and SmartObject management calls share one connection.
                    soManagement.CreateConnection();
                    soManagement.Connection.Open(_hostServerConnectionString);
                    soManagement.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                    using (soManagement.Connection)
                    {
                        var catClient = new CategoryServer();
                        catClient.Connection = soManagement.Connection;

                        using (FormsManager fManager = new FormsManager())
                        {
                            using (FormsGeneration fGenertaion = new FormsGeneration(_hostServerConnectionString))
                            {
                                fManager.Connection = soManagement.Connection;

                                // Stops before anything is modified when any view or form in the
                                // category is checked out. The early return still runs the outer
                                // finally.
                                if (CheckViewsFormsAreCheckedOutByCategory(catClient, fManager, Int32.Parse(existingCatID)))
                                {
                                    dr = dtResult.NewRow();
                                    dr["k2_Int_Result"] = "ArtifactCheckedOut";
                                    dtResult.Rows.Add(dr);
                                    return dtResult;
                                }

                                #region Impersonate

                                // Saved so the finally block can restore the caller's principal
                                // after the process-identity section.
                                var currentPrincipal = Thread.CurrentPrincipal;
                                var soAdmin = new SmartObjectManagementServer();
                                try
                                {
                                    // Impersonating IntPtr.Zero reverts to the process identity
                                    // for the using block. The thread principal is set to match,
                                    // so the refresh runs as the service account and not as the
                                    // caller.
                                    using (WindowsIdentity.Impersonate(IntPtr.Zero))
                                    {
                                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                                        soAdmin.CreateConnection();
                                        soAdmin.Connection.Open(_hostServerConnectionString);


                                        using (soAdmin.Connection)
                                        {
                                            // Refreshes only this list's service objects, using a
                                            // map from the list id to its sub-site relative URL.
                                            // The service objects read in the loop below then
                                            // carry the list's current display names.
                                            soAdmin.RefreshServiceInstanceObject(serviceInstance.Id, GetListServiceObjectXMLforRefresh(new Dictionary<string, string>() { { listId, objSiteUrl.SubSiteRelativeUrl } }));
                                            //505220 - Edit smart object does not work after renaming solution smartobjects from SharePoint
                                            service.ClearCache();
                                        }
                                    }
                                }
                                finally
                                {
                                    // Runs whether or not the refresh fails, so the thread never
                                    // keeps the process principal. The admin connection itself is
                                    // disposed by its using block.
                                    if (currentPrincipal != null)
                                    {
                                        Thread.CurrentPrincipal = currentPrincipal;
                                    }
                                    soAdmin = null;
                                }

                                #endregion

                                //New SmartObjects
                                repCatID = RenameCategory(catClient, Int32.Parse(existingCatID), newListTitle);
                                // Only service objects whose ListId service element equals this
                                // list id are considered.
                                foreach (SourceCode.SmartObjects.Authoring.ServiceObject soList in serviceInstance.GetServiceObjectsByServiceElementValue("ListId", listId))
                                {
                                    // An empty result means no SmartObject was generated for this
                                    // service object, and that object is skipped.
                                    var soDefinationInfo = soManagement.GetSmartObjectInfo(serviceInstance.Id, soList.Name);
                                    if (!string.IsNullOrEmpty(soDefinationInfo))
                                    {
                                        // The guid attribute of the returned XML's root element
                                        // identifies the definition to load.
                                        var soDefinationGuid = XElement.Parse(soDefinationInfo).Attribute("guid").Value.ToString();
                                        var soDef = SmartObjectDefinition.Create(soManagement.GetSmartObjectDefinition(false, new Guid(soDefinationGuid)));
                                        // Attachment view and form names are added for every
                                        // SmartObject, whatever its service object type.
                                        viewReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.AddAttachments, soDef.Name, string.Empty, SmartFormObjectType.View));
                                        viewReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.AttachmentsList, soDef.Name, string.Empty, SmartFormObjectType.View));
                                        formReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.AddAttachments, soDef.Name, string.Empty, SmartFormObjectType.Form));
                                        formReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.AttachmentsList, soDef.Name, string.Empty, SmartFormObjectType.Form));
                                        // The SmartObject is updated only when its system name
                                        // starts with the name generated for this service object.
                                        // Others receive the deployment category here but are
                                        // never added to the publish set.
                                        var soNewName = ConfigHelper.GenerateSmartObjectSystemName(objSiteUrl.InstanceSiteUrl, soList.Name);

                                        soDef.AddDeploymentCategory(repCatID);

                                        if (soDef.Name.StartsWith(soNewName))
                                        {
                                            //Handle the SO's properties
                                            if (soList.ServiceObjectType.Equals("Attachment", StringComparison.OrdinalIgnoreCase) || soList.ServiceObjectType.Equals("Choice", StringComparison.OrdinalIgnoreCase))
                                            {
                                                soDef.Metadata.DisplayName = soList.DisplayName;
                                            }
                                            else if (soList.ServiceObjectType.Equals("List", StringComparison.OrdinalIgnoreCase) || soList.ServiceObjectType.Equals("Document", StringComparison.OrdinalIgnoreCase))
                                            {
                                                formReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.Report, soDef.Name, string.Empty, SmartFormObjectType.Form));
                                                viewReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.Report, soDef.Name, string.Empty, SmartFormObjectType.View));
                                                soDef.Metadata.DisplayName = soList.DisplayName;
                                                // ContentTypesEnabled is compared to "True" without
                                                // regard to case. Any other value counts as
                                                // disabled.
                                                var contentTypeEnabled = ConfigHelper.ParseFieldValueXml(soList.Metadata.ServiceElements["ContentTypesEnabled"].Value);
                                                bool newCTypeEnabled;
                                                var fillOnValue = bool.TrueString;
                                                newCTypeEnabled = contentTypeEnabled.Equals(fillOnValue, StringComparison.OrdinalIgnoreCase);
                                                // Suppose content types are disabled and the rows
                                                // are "Item" and "Task". Then only Item gets New,
                                                // Display and Edit names. With content types
                                                // enabled, both do. Rows with empty names are always
                                                // skipped.
                                                foreach (DataRow r in dtContentTypes.Rows)
                                                {
                                                    string ctName = r["Content Type Name"].ToString();
                                                    if (!string.IsNullOrEmpty(ctName) && (ctName.Equals("Item", StringComparison.InvariantCultureIgnoreCase) || newCTypeEnabled))
                                                    {
                                                        viewReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.New, soDef.Name, ctName, SmartFormObjectType.View));
                                                        viewReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.Display, soDef.Name, ctName, SmartFormObjectType.View));
                                                        viewReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.Edit, soDef.Name, ctName, SmartFormObjectType.View));
                                                        formReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.New, soDef.Name, ctName, SmartFormObjectType.Form));
                                                        formReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.Display, soDef.Name, ctName, SmartFormObjectType.Form));
                                                        formReplacementString.Add(GenerateSFObjectSystemName(ViewFormType.Edit, soDef.Name, ctName, SmartFormObjectType.Form));
                                                    }

                                                }
                                            }
                                            else { continue; }
                                            // Publishing happens later, after every matching
                                            // SmartObject has been collected.
                                            publish.SmartObjects.Add(soDef);
                                            // A view qualifies only if its Name is an expected
                                            // generated name and its display name still contains
                                            // the old title. The forms of a qualifying view must
                                            // pass the same two tests.
                                            foreach (var view in fManager.GetViewsForObject(soDef.Guid).Views)
                                            {
                                                if (viewReplacementString.Contains(view.Name) && view.DisplayName.Contains(existingListTitle))
                                                {
                                                    if (!viewLstFin.Any(x => x.Guid.Equals(view.Guid)))
                                                    {
                                                        viewLstFin.Add(view);
                                                    }
                                                    foreach (var form in fManager.GetFormsForView(view.Guid).Forms)
                                                    {
                                                        if (formReplacementString.Contains(form.Name) && form.DisplayName.Contains(existingListTitle) && !formLstFin.Any(x => x.Guid.Equals(form.Guid)))
                                                        {
                                                            formLstFin.Add(form);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // END SO Generation

                                //Publish SmartObject
                                soManagement.PublishSmartObjects(publish.ToPublishXml());

                                #region Generate Forms
                                // Get New views 
                                //507180 - Rename list action will have duplicate forms existing
                                var newViews = GetViewsForCategory(catClient, fManager, Int32.Parse(existingCatID)).Where(v => !viewLstFin.Any(x => x.Guid.Equals(v.Guid))).ToList();
                                // Views are found here through the category rather than through
                                // SmartObjects. Views already chosen above are excluded by Guid,
                                // so no view is renamed twice.
                                var newForms = new List<FormInfo>();
                                var matchedNewViews = new List<ViewInfo>();
                                //Only for new View and forms
                                foreach (var newView in newViews)
                                {
                                    // The full definition is loaded because the generated-name
                                    // check uses the definition's Name.
                                    var vFrom = new View(fManager.GetViewDefinition(newView.Guid));
                                    if (viewReplacementString.Contains(vFrom.Name) && newView.DisplayName.Contains(existingListTitle))
                                    {
                                        // Forms of these views are matched only by Name. Unlike
                                        // the first pass, they are not checked against the old
                                        // title or for duplicates.
                                        matchedNewViews.Add(newView);
                                        foreach (var form in fManager.GetFormsForView(vFrom.Guid).Forms)
                                        {
                                            if (formReplacementString.Contains(form.Name))
                                            {
                                                newForms.Add(form);
                                            }
                                        }
                                    }
                                }
                                viewLstFin.AddRange(matchedNewViews);
                                //Dealing with old views
                                List<Guid> vguids = new List<Guid>();
                                // Each view is checked out, given the new display name, deployed
                                // into the renamed category and checked in.
                                foreach (var view in viewLstFin)
                                {
                                    try
                                    {
                                        // The check-out comes before reading the definition, so
                                        // the definition that is read and then deployed is the
                                        // checked-out one.
                                        fManager.CheckOutView(view.Guid);
                                        var outView = new View(fManager.GetViewDefinition(view.Guid));
                                        // Escaping makes the old title match literally, and the
                                        // count of 1 replaces only its first occurrence. For
                                        // example, old "Orders", new "Sales" and display name
                                        // "Orders Orders New" give "Sales Orders New".
                                        Regex rgx = new Regex(Regex.Escape(existingListTitle));
                                        string result = rgx.Replace(view.DisplayName, newListTitle, 1);
                                        if (outView.Properties.Contains("AutogeneratedDisplayName"))
                                        {
                                            if (!outView.Properties["AutogeneratedDisplayName"].Equals(outView.DisplayName))
                                            {
                                                fManager.UndoViewCheckOut(view.Guid);
                                                continue;
                                            }
                                            else
                                            {
                                                outView.Properties["AutogeneratedDisplayName"] = result;
                                            }
                                        }
                                        else
                                        {
                                            outView.Properties.Add("AutogeneratedDisplayName", result);
                                        }
                                        outView.DisplayName = result;
                                        // The Guid of each renamed view is kept so the form pass
                                        // can find the forms that host it.
                                        fManager.DeployViews(outView.ToXml(), repCatID);
                                        fManager.CheckInView(view.Guid);
                                        vguids.Add(outView.Guid);
                                    }
                                    finally
                                    {
                                        // Runs after a normal pass, after a continue and on
                                        // exceptions, and checks the view in whenever the ViewInfo
                                        // reports it as checked out.
                                        if (view.IsCheckedOut)
                                        {
                                            fManager.CheckInView(view.Guid);
                                        }

                                    }
                                }
                                formLstFin.AddRange(newForms);
                                //Dealing with old Forms
                                foreach (var form in formLstFin)
                                {
                                    try
                                    {
                                        // Forms follow the same steps as views: check out, replace
                                        // the first occurrence of the old title, deploy and check
                                        // in.
                                        fManager.CheckOutForm(form.Guid);
                                        var outForm = new Form(fManager.GetFormDefinition(form.Guid));
                                        Regex rgx = new Regex(Regex.Escape(existingListTitle));
                                        string result = rgx.Replace(form.DisplayName, newListTitle, 1);

                                        // Same rule as for views: a form whose display name
                                        // differs from its recorded generated name keeps its name
                                        // and its check-out is undone.
                                        if (outForm.Properties.Contains("AutogeneratedDisplayName"))
                                        {
                                            if (!outForm.Properties["AutogeneratedDisplayName"].Equals(outForm.DisplayName))
                                            {
                                                fManager.UndoFormCheckOut(form.Guid);
                                                continue;
                                            }
                                            else
                                            {
                                                outForm.Properties["AutogeneratedDisplayName"] = result;
                                            }

                                        }
                                        else
                                        {
                                            outForm.Properties.Add("AutogeneratedDisplayName", result);
                                        }
                                        outForm.DisplayName = result;
                                        // Searches the form's panels for an instance of a renamed
                                        // view. The first match is removed from vguids, so each
                                        // view's label is changed in one form at most, and the
                                        // search stops there. Only a control whose name contains
                                        // "Item" gets its Title set to the new display name.
                                        foreach (var vguid in vguids)
                                        {
                                            Guid cid = fGenertaion.GetInstanceId(vguid, outForm.Panels);
                                            if (cid != Guid.Empty)
                                            {
                                                vguids.Remove(vguid);
                                                //This is for Item New Content Type - only this content type will have this label
                                                if (outForm.Controls[cid].Name.Contains("Item"))
                                                {
                                                    outForm.Controls[cid].Properties["Title"] = result;
                                                }
                                                break;
                                            }
                                        }
                                        // Deployed into the renamed category before check-in, in
                                        // the same order as views.
                                        fManager.DeployForms(outForm.ToXml(), repCatID);
                                        fManager.CheckInForm(form.Guid);
                                    }
                                    finally
                                    {
                                        // Same safeguard as for views: the form is checked in
                                        // whenever its FormInfo reports it as checked out, on
                                        // every exit from the try block.
                                        if (form.IsCheckedOut)
                                        {
                                            fManager.CheckInForm(form.Guid);
                                        }
                                    }
                                }

                                #endregion
                            }
                        }

                        // Stores the new list title in the integration setting; the title is the
                        // only value argument that isn't null. This runs after the forms manager
                        // is disposed but while the management connection is still open.
                        UpdateSharePointIntegrationSetting(null, siteUrl, new Guid(listId), newListTitle, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
                    }
                }
            }
            finally
            {
                // Disposes the SharePoint service on every exit, including the checked-out early
                // return and any exception.
                if (service != null)
                {
                    service.Dispose();
                    service = null;
                }
            }
           
            // Reached only when no step threw and no artifact was checked out.
            dr = dtResult.NewRow();
            dr["k2_Int_Result"] = "Success";
            dtResult.Rows.Add(dr);
            return dtResult;
        }

        /// <summary>
        /// Re-resolves SharePoint security groups in the identity service so their members,
        /// descriptions, email addresses and extended properties are read again. Resolution runs
        /// under the process identity, and the caller's principal is restored afterwards.
        /// </summary>
        internal void RefreshIdentityCacheSPGroup(ServiceInstance Service)
        {
            SiteUrlManager SITE = null;
            string LableName = string.Empty;
            IIdentityService identityService = null;

            // Saved before any impersonation so the finally block can put it back.
            IPrincipal currentPrincipal = Thread.CurrentPrincipal;
            var resyncSpecific = false;
            var siteUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            // The approve-items permission check runs before any other property is read and before
            // impersonation.
            CheckUserHasApproveItemsPermissions(siteUrl);
            try
            {
                SITE = new SiteUrlManager(siteUrl);
                // LableName is the security label that forms the first part of each group's FQName
                // below.
                LableName = Service.ServiceObjects[0].Properties["LableName"].Value.ToString();
                // resyncSpecific is optional. When its value is null it stays false and every
                // group on the site is resynced.
                if (Service.ServiceObjects[0].Properties["resyncSpecific"].Value != null)
                    resyncSpecific = Service.ServiceObjects[0].Properties["resyncSpecific"].Value.ToString().CastToBool();

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    DataTable dt = null;
                    if (resyncSpecific)
                    {
                        // Reads the application's settings for this sub-site through the
                        // management SmartObject, using the _execute instance.
                        SmartPropertyCollection properties = _execute.ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(SITE.InstanceSiteUrl, ManagmentSmartObjectType.Application), "GetVelvaDexettings", new Dictionary<string, string> { { "K2_Int_SubSiteRelativeUrl", SITE.SubSiteRelativeUrl } }, true);

                        // The empty-marker value counts as an empty list for both designers and
                        // participants.
                        string SolutionDesigners = properties["Solution_Designers"].Value == "K2_Int_EMPTY" ? string.Empty : properties["Solution_Designers"].Value;
                        // A trailing semicolon keeps the last designer from merging with the first
                        // participant. For example, designers "1;2" and participants "3;2" give
                        // "1;2;3;2", which splits, trims and de-duplicates to "1;2;3".
                        SolutionDesigners = SolutionDesigners.EndsWith(";") ? SolutionDesigners : SolutionDesigners + ";";
                        string SolutionParticipants = properties["Solution_Participants"].Value == "K2_Int_EMPTY" ? string.Empty : properties["Solution_Participants"].Value;

                        string[] groupIds = (SolutionDesigners + SolutionParticipants).Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Distinct().ToArray();
                        string groupIDString = string.Join(";", groupIds);
                        // Throws when both lists are empty, so no group is looked up or resolved.
                        if (string.IsNullOrEmpty(groupIDString))
                        {
                            throw new Exception(Properties.Resources.error_SolutionParticipantsAndSolutionDesignersNotPopulated);
                        }
                        else
                        {
                            dt = ExecuteSmartObjectListMethod(ConfigHelper.GenerateSmartObjectSystemName(SITE.InstanceSiteUrl, "Management_Group"), "GetGroupTitlesForIds", new Dictionary<string, string> { { "GroupIds", groupIDString } }, true, null);
                        }
                    }
                    else
                        dt = ExecuteSmartObjectListMethod(ConfigHelper.GenerateSmartObjectSystemName(SITE.InstanceSiteUrl, "Management_Group"), "GetGroupsForSite", new Dictionary<string, string> { { "K2_Int_SubSiteRelativeUrl", SITE.SubSiteRelativeUrl } }, true, null);

                    // The identity service is fetched only when groups were returned. With no
                    // rows, nothing is resolved.
                    if (dt != null && dt.Rows.Count > 0)
                        identityService = _serviceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;

                    if (identityService != null)
                    {
                        // Each group title is paired with the label to look up a security group.
                        // Groups the identity service cannot find are skipped without error.
                        foreach (DataRow r in dt.Rows)
                        {
                            var fqnName = new FQName(LableName, r["Title"].ToString());
                            var identity = identityService.GetIdentityFromName(fqnName, IdentityType.SecurityGroup);
                            if (identity != null) { identityService.ResolveIdentity(identity, IdentityResolveOptions.Descriptions | IdentityResolveOptions.Members | IdentityResolveOptions.SecurityLabel | IdentityResolveOptions.UserEmailAddress | IdentityResolveOptions.UserExtendedProperties); }
                        }
                    }
                }
            }
            finally
            {
                // Restores the caller's principal whether resolution succeeded or threw.
                SITE = null;
                identityService = null;
                if (currentPrincipal != null)
                {
                    Thread.CurrentPrincipal = currentPrincipal;
                    currentPrincipal = null;
                }
            }
        }

        #endregion Internal Methods
    }
}
