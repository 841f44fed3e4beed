namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Xml.Linq;
    using System.Security;
    using SourceCode.SmartObjects.Client;

    using Microsoft.SharePoint.Client;
    using System.Threading.Tasks;
    using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
    using SourceCode.Logging;
    using ListItem = Microsoft.SharePoint.Client.ListItem;
    using System.Collections;

    /// <summary>
    /// ContentType methods collection.
    /// </summary>
    public partial class ContentTypeFunctions : IContentTypeFunctions
    {
        /// <summary>
        /// Sets the custom forms URL address for a specified ContentType.
        /// </summary>
        /// <param name="contentType">The content type.</param>
        /// <param name="newFormUrl">The new form URL.</param>
        /// <param name="editFormUrl">The edit form URL.</param>
        /// <param name="displayFormUrl">The display form URL.</param>
        /// <exception cref="System.ArgumentNullException">contentType;contentType cannot be null</exception>
        public void SetFormsUrl(ContentType contentType, string newFormUrl, string editFormUrl, string displayFormUrl, string baseFormUrl)
        {
            System.Diagnostics.Debug.Assert(contentType != null, "contentType cannot be null.");

            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            string k2NewFormString = String.Empty;
            string k2EditFormString = String.Empty;
            string k2DispFormString = String.Empty;
            // A root web has "/" as its server-relative address. It is treated as empty so that
            // joining it to the base form address does not give a doubled slash.
            string serverRelativeUrl = _context.ClientContext.Web.ServerRelativeUrl.Equals("/") ? string.Empty : _context.ClientContext.Web.ServerRelativeUrl;
            bool readOnly = contentType.ReadOnly;

            // Servers above major version 14 use pages under the configured base address. Version
            // 14 and below always use fixed pages under SitePages, and the base address is ignored
            // for them.
            if (Convert.ToInt32(this.Context.ClientContext.ServerVersion.Major) > 14)
            {
                k2NewFormString = serverRelativeUrl + baseFormUrl + "/NewForm.aspx?targetUrl=";
                k2EditFormString = serverRelativeUrl + baseFormUrl + "/EditForm.aspx?targetUrl=";
                k2DispFormString = serverRelativeUrl + baseFormUrl + "/DispForm.aspx?targetUrl=";
            }
            else
            {
                k2NewFormString = "SitePages/K2NewForm14.aspx?targetUrl=";
                k2EditFormString = "SitePages/K2EditForm14.aspx?targetUrl=";
                k2DispFormString = "SitePages/K2DispForm14.aspx?targetUrl=";
            }

            // A read-only content type has to be made writable before its form addresses can
            // change. The original flag is kept in readOnly so that it can be put back afterwards.
            if (readOnly)
            {
                contentType.ReadOnly = false;
            }

            // Each form address is built as the page base plus the encoded target, where the
            // target is the given address with "?UIV=" and the web's UI version appended. For
            // example, a target of "/Lists/Tasks/NewForm.aspx" with UI version 15 becomes
            // "/Lists/Tasks/NewForm.aspx?UIV=15" and is then URL-encoded into the targetUrl value.
            // An empty or null input clears the content type's form address.
            contentType.NewFormUrl = string.IsNullOrEmpty(newFormUrl) ? string.Empty : k2NewFormString + HttpUtility.UrlEncode(newFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
            contentType.EditFormUrl = string.IsNullOrEmpty(editFormUrl) ? string.Empty : k2EditFormString + HttpUtility.UrlEncode(editFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
            contentType.DisplayFormUrl = string.IsNullOrEmpty(displayFormUrl) ? string.Empty : k2DispFormString + HttpUtility.UrlEncode(displayFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
            
            contentType.Update(false);
            _context.ClientContext.ExecuteQuery();

            // Read-only is restored in a second round trip, only after the address change has been
            // committed. If the flag were set in the same update as the addresses, the content
            // type would still be read-only when those edits were applied.
            if (readOnly)
            {
                contentType.ReadOnly = true;
                contentType.Update(false);
                _context.ClientContext.ExecuteQuery();
            }
        }

        /// <summary>
        /// Sets the content type form URLs from XML.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <exception cref="System.InvalidOperationException">clientExecutionPlanContext must be terminal.</exception>
        /// <exception cref="System.ArgumentException">content type is null</exception>
        public void SetFormUrlsFromXml(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Make sure only terminal command is provided.
            if (!clientExecutionPlanContext.IsTerminal)
            {
                throw new InvalidOperationException(string.Format(Properties.Resources.error_CommandTerminalOperationError, "SetFormUrlFromXml"));
            }

            //Get the list Id from the plandata
            dynamic planData = clientExecutionPlanContext.PlanData;
            
            //Convert that to a GUID
            Guid contentTypeListId = planData.ListId;
            //Get the list that matches the guid provided from the user
            List tempList = clientExecutionPlanContext.Context.ClientContext.Web.Lists.GetById(contentTypeListId);
                
            //Attempt to load the items from the settingslist
            List settingsList = planData.List;
            ListItemCollection settingsListItems = planData.ListItems;
            
            string formUrlStringTemp;
            // This validates the settings items and returns them as a dictionary, along with the
            // base form address. Both are placed in the plan data for the calls that follow.
            Dictionary<string, string> settingsListDictionary = EnsureValidSettingsList(settingsListItems, out formUrlStringTemp);
            planData.ListItemsDictionary = settingsListDictionary;
            planData.BaseFormUrl = formUrlStringTemp;
            
            // ContentTypes that need to be updated outside the forloop/
            List<ContentType> contentTypesNeedToUpdateInList = new List<ContentType>();

            string formsUrlXml = planData.FormsUrlXml;

            // Store old form urls, need to update settings list later.
            planData.StoreContentTypeOriginalFormUrl = false;
            planData.ResetReadOnlyContentType = false;

            XDocument formsUrlXmlDocument = XDocument.Parse(formsUrlXml);
            // An XML document without any ContentTypeInfo element is rejected, rather than being
            // treated as a call with nothing to do.
            if (!formsUrlXmlDocument.Descendants("ContentTypeInfo").Any())
            {
                throw new ArgumentException(Properties.Resources.error_ContentTypeNotFound);
            }

            // Loop through each content type needs to be updated. 
            foreach (XElement item in formsUrlXmlDocument.Descendants("ContentTypeInfo"))
            {
                XElement contentTypeElement = item.Element("Name");
                if (contentTypeElement != null)
                {
                    // Get cotentType by user supplied name.
                    ContentType contentType = GetContentTypeByNameFromLoadedList(tempList, contentTypeElement.Value);
                    // The helpers read the content type and its addresses from the plan data, so
                    // these values must be set before each helper call.
                    planData.ContentType = contentType;

                    string newFormUrl = item.Element("NewFormUrl").Value;
                    string editFormUrl = item.Element("EditFormUrl").Value;
                    string displayFormUrl = item.Element("DisplayFormUrl").Value;
                    planData.NewFormUrl = newFormUrl;
                    planData.EditFormUrl = editFormUrl;
                    planData.DisplayFormUrl = displayFormUrl;

                    bool isSpFx;
                    // A missing or unparsable IsSpfx element leaves isSpFx false, which selects
                    // the classic form address path.
                    Boolean.TryParse(item.Element("IsSpfx")?.Value, out isSpFx);
                    if (isSpFx)
                    {
                        SetClientSideComponentProperties(clientExecutionPlanContext);
                    }
                    else
                    {
                        // Set forms url.
                        SetFormsUrl(clientExecutionPlanContext);
                    }
                }
                else
                {
                    // A ContentTypeInfo element without a Name aborts the whole call. Changes
                    // already queued for earlier elements are then never executed here.
                    throw new ArgumentException(Properties.Resources.error_ContentTypeNotFound);
                }
            }

            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            if (contentTypesNeedToUpdateInList.Any())
            {
                foreach (ContentType contentTypeNeedToUpdateInList in contentTypesNeedToUpdateInList)
                {
                    contentTypeNeedToUpdateInList.ReadOnly = true;
                    contentTypeNeedToUpdateInList.Update(false);
                }

                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
            
            // Start a new thread to update the original content type form url in the settings list async.
            planData.SettingsList = settingsList;

            // The original addresses are stored in the background after all content type changes
            // have been executed. The caller does not wait for this task, and exceptions thrown
            // inside it do not reach the caller.
            Task.Factory.StartNew(() =>
            {
                StoreContentTypeOriginalFormUrl(clientExecutionPlanContext);
            });
        }

        /// <summary>
        /// Sets the content type form URLS from XML.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="formsUrlXml">The forms URL XML.</param>
        /// <param name="settingsListTitle">The settings list title.</param>
        /// <exception cref="System.ArgumentNullException">list</exception>
        /// <exception cref="System.ArgumentException">content type is null</exception>
        public void SetFormsUrl(List list, string formsUrlXml, string settingsListTitle)
        {
            System.Diagnostics.Debug.Assert(list != null, "list cannot be null.");

            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            // Get configuration info from settings list.
            string k2NewFormString = String.Empty;
            string k2EditFormString = String.Empty;
            string k2DispFormString = String.Empty;
            string serverRelativeUrl = _context.ClientContext.Web.ServerRelativeUrl.Equals("/") ? string.Empty : _context.ClientContext.Web.ServerRelativeUrl;
            Dictionary<string, string> hiddenListFormUrlData = new Dictionary<string, string>();
            List<ContentType> contentTypesNeedToUpdateInList = new List<ContentType>();

            ListFunctions listFunctions = new ListFunctions(_context);
            // The settings list is found by matching the hidden flag together with the title.
            List settingsList = listFunctions.CheckExist(l => l.Hidden && l.Title == settingsListTitle, l => l.Id);

            ListItemFunctions listItemFunctions = new ListItemFunctions(_context, settingsList);
            IList<ListItem> settingsListItems = listItemFunctions.GetListItems(new List<string> { "Title", "Value" }, false, li => li.Id);

            Dictionary<string, string> listItemsDictionary = new Dictionary<string, string>();
            string formUrlString = String.Empty;
            foreach (ListItem item in settingsListItems)
            {
                // Items with no Title are skipped. Only the first item with a given Title is kept,
                // and later duplicates are ignored.
                if (item["Title"] != null && !listItemsDictionary.ContainsKey(item["Title"].ToString()))
                {
                    // The urls are not going to be changed. Store in local variables first.
                    string value = item["Value"] == null ? String.Empty : item["Value"].ToString();
                    listItemsDictionary.Add(item["Title"].ToString(), value);

                    // Either key can supply the base form address. If both are present, whichever
                    // item comes later in the item order wins.
                    if (item["Title"].ToString().Equals("Forms_Base_URL") || item["Title"].ToString().Equals("K2_Application_Forms_Base_URL"))
                    {
                        formUrlString = value;
                    }
                }
            }

            // Make sure the srp3.0 base url is always set before update the content type forms url.
            // Get the default new/edit/disp page url first.
            if (Convert.ToInt32(this.Context.ClientContext.ServerVersion.Major) > 14)
            {
                k2NewFormString = serverRelativeUrl + formUrlString + "/NewForm.aspx?targetUrl=";
                k2EditFormString = serverRelativeUrl + formUrlString + "/EditForm.aspx?targetUrl=";
                k2DispFormString = serverRelativeUrl + formUrlString + "/DispForm.aspx?targetUrl=";
            }
            else
            {
                k2NewFormString = "SitePages/K2NewForm14.aspx?targetUrl=";
                k2EditFormString = "SitePages/K2EditForm14.aspx?targetUrl=";
                k2DispFormString = "SitePages/K2DispForm14.aspx?targetUrl=";
            }

            // Read forms url xml to get the content type name of needs to be updated.
            XDocument formsUrlXmlDocument = XDocument.Parse(formsUrlXml);
            // The NewFormUrl, EditFormUrl and DisplayFormUrl elements are required. If one is
            // missing, .Value is read on null and throws.
            foreach (XElement item in formsUrlXmlDocument.Descendants("ContentTypeInfo"))
            {
                // Get content type by user supplied name.
                var targetValue = item.Element("Name").Value;
                ContentType contentType = GetContentTypeByNameFromLoadedList(list, targetValue);
                
                string newFormUrl = item.Element("NewFormUrl").Value;
                string editFormUrl = item.Element("EditFormUrl").Value;
                string displayFormUrl = item.Element("DisplayFormUrl").Value;

                // Content types that were read-only are made writable and collected here, so that
                // all of them can be restored together after the batched update.
                if (contentType.ReadOnly)
                {
                    contentType.ReadOnly = false;
                    contentTypesNeedToUpdateInList.Add(contentType);
                }

                string updatedNewFormUrl = String.IsNullOrEmpty(newFormUrl) ? String.Empty : k2NewFormString + HttpUtility.UrlEncode(newFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
                // The current address is recorded only when it differs from the new one, so the
                // settings list keeps the address as it was before the change. This goes through
                // Dictionary.Add, which throws if two content types produce the same generated
                // title.
                if (!contentType.NewFormUrl.Equals(updatedNewFormUrl))
                {
                    // Need to update url field.
                    hiddenListFormUrlData.Add(GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.NewForm), contentType.NewFormUrl);
                }

                string updatedEditFormUrl = String.IsNullOrEmpty(editFormUrl) ? String.Empty : k2EditFormString + HttpUtility.UrlEncode(editFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
                if (!contentType.EditFormUrl.Equals(updatedEditFormUrl))
                {
                    // Need to update url field.
                    hiddenListFormUrlData.Add(GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.EditForm), contentType.EditFormUrl);
                }

                string updatedDisplayFormUrl = String.IsNullOrEmpty(displayFormUrl) ? String.Empty : k2DispFormString + HttpUtility.UrlEncode(displayFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
                if (!contentType.DisplayFormUrl.Equals(updatedDisplayFormUrl))
                {
                    hiddenListFormUrlData.Add(GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.DisplayForm), contentType.DisplayFormUrl);
                }

                contentType.NewFormUrl = updatedNewFormUrl;
                contentType.EditFormUrl = updatedEditFormUrl;
                contentType.DisplayFormUrl = updatedDisplayFormUrl;
                // All updates are queued and sent to the server in the single ExecuteQuery call
                // that follows the loop.
                contentType.Update(false);
            }
            _context.ClientContext.ExecuteQuery();

            // The read-only restore has to happen after the address changes have been executed,
            // for the same reason as in the single-content-type overload.
            if (contentTypesNeedToUpdateInList.Count() > 0)
            {
                // Update all impacted ContentTypes back to ReadOnly (if needed) once forms url is updated.
                foreach (ContentType contentTypeNeedToUpdateInList in contentTypesNeedToUpdateInList)
                {
                    contentTypeNeedToUpdateInList.ReadOnly = true;
                    contentTypeNeedToUpdateInList.Update(false);
                }

                _context.ClientContext.ExecuteQuery();
            }

            // Start a new thread to update the mobile form url
            // in the hidden list and update the original content type form url in the settings list async.
            // We are good to begin url mapping initialization at this point.
            Task.Factory.StartNew(() =>
            {
                // Update Mobile Form URLS in background
                SetContentTypeMobileFormUrls(formsUrlXml,
                        list,
                        k2NewFormString,
                        k2EditFormString,
                        k2DispFormString,
                        hiddenListFormUrlData,
                        _context.SiteUrl,
                        _context.ClientContext.Web.UIVersion,
                        _context.ServiceTimeOut, _context.OAuthToken);

                StoreContentTypeOriginalFormUrl(settingsList, listItemsDictionary, hiddenListFormUrlData);
            });
        }

    }
}
