/*
 * Manages the custom form addresses of a SharePoint list's content types through the client object
 * model and the REST API. The three setters point one content type's new, edit or display form at
 * a version-specific page that carries the target form as an encoded query value, and commit at
 * once. SetContentTypeMobileFormUrls rewrites mobile form addresses from an XML description, first
 * recording each current mobile address that differs from the new one under a generated title.
 * ResetFormUrl and ResetFormUrls look stored values up by titles built the same way and write them
 * back to every unsealed content type. Both reset methods unlock read-only content types for the
 * edit and lock them again in a later round trip. A last method reads the client-side component
 * properties of the three forms over REST.
 */
#region Imports - Standard

using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;

#endregion Imports - Standard

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ContentTypeFunctions : IContentTypeFunctions
    {
        #region Public Methods

        /// <summary>
        /// Sets New Form URL for the content type
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="targetFormUrl"></param>
        public void SetNewFormUrl(ContentType contentType, string targetFormUrl)
        {
            // The check runs before any prefix is chosen, so a null content type fails without
            // touching the client context.
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            string c = string.Empty;
            // Servers with major version above 14 get the first page prefix; version 14 and
            // earlier get the SitePages page with the 14 suffix.
            if (this.Context.ClientContext.ServerVersion.Major > 14)
            {
                c = "K2Pages/NewForm.aspx?targetUrl=";
            }
            else
            {
                c = "SitePages/K2NewForm14.aspx?targetUrl=";
            }

            // The target and the UIV value are encoded together as one query value, e.g. target
            // "/s/F.aspx" with UIVersion 15 becomes prefix + "%2fs%2fF.aspx%3fUIV%3d15".
            contentType.NewFormUrl = c + HttpUtility.UrlEncode(targetFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
            // Update(false) changes this content type without pushing the change to child content
            // types; ExecuteQuery sends it at once, so each setter costs one server round trip.
            contentType.Update(false);
            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Sets Edit Form URL for the content type
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="targetFormUrl"></param>
        public void SetEditFormUrl(ContentType contentType, string targetFormUrl)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            string c = string.Empty;
            // Same scheme as SetNewFormUrl, choosing between the two edit-form pages.
            if (this.Context.ClientContext.ServerVersion.Major > 14)
            {
                c = "K2Pages/EditForm.aspx?targetUrl=";
            }
            else
            {
                c = "SitePages/K2EditForm14.aspx?targetUrl=";
            }

            contentType.EditFormUrl = c + HttpUtility.UrlEncode(targetFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
            contentType.Update(false);
            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Sets Display Form URL for the content type
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="targetFormUrl"></param>
        public void SetDisplayFormUrl(ContentType contentType, string targetFormUrl)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            string c = string.Empty;
            // Same scheme as SetNewFormUrl, choosing between the two display-form pages.
            if (this.Context.ClientContext.ServerVersion.Major > 14)
            {
                c = "K2Pages/DispForm.aspx?targetUrl=";
            }
            else
            {
                c = "SitePages/K2DispForm14.aspx?targetUrl=";
            }

            contentType.DisplayFormUrl = c + HttpUtility.UrlEncode(targetFormUrl + "?UIV=" + _context.ClientContext.Web.UIVersion);
            contentType.Update(false);
            _context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Restores all six desktop and mobile form addresses of every unsealed content type in the
        /// plan's list by handing them to UpdateContentType, then relocks any content type it
        /// unlocked.
        /// </summary>
        public void ResetFormUrls(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // This method must run as the terminal step of an execution plan; otherwise it throws
            // before touching any data.
            if (!clientExecutionPlanContext.IsTerminal)
            {
                throw new InvalidOperationException(
                    string.Format(Resources.error_CommandTerminalOperationError, "SetFormUrlFromXml"));
            }

            // PlanData is dynamic, so ListId, ListItems and the members set below are resolved at
            // run time and a missing member fails only when first used.
            dynamic executionData = clientExecutionPlanContext.PlanData;

            // Get the list based on the list id
            Guid listId = executionData.ListId;
            var list = clientExecutionPlanContext.Context.ClientContext.Web.Lists.GetById(listId);
            // These items are searched by the generated titles to find each stored address.
            ListItemCollection listItems = executionData.ListItems;

            var contentTypesToResetReadOnlyOn = new List<ContentType>();

            // The six query fields are created once and reused; only their PropertyValue is
            // overwritten for each content type.
            var newFormUrlListItemQueryField = new QueryField { PropertyName = "NewFormUrl", QueryFieldOperator = QueryFieldOperator.Equals };
            var editFormUrlListItemQueryField = new QueryField { PropertyName = "EditFormUrl", QueryFieldOperator = QueryFieldOperator.Equals };
            var displayFormUrlListItemQueryField = new QueryField { PropertyName = "DisplayFormUrl", QueryFieldOperator = QueryFieldOperator.Equals };
            var mobileNewFormUrlListItemQueryField = new QueryField { PropertyName = "MobileNewFormUrl", QueryFieldOperator = QueryFieldOperator.Equals };
            var mobileEditFormUrlListItemQueryField = new QueryField { PropertyName = "MobileEditFormUrl", QueryFieldOperator = QueryFieldOperator.Equals };
            var mobileDisplayFormUrlListItemQueryField = new QueryField { PropertyName = "MobileDisplayFormUrl", QueryFieldOperator = QueryFieldOperator.Equals };

            foreach (var contentType in list.ContentTypes)
            {
                // Sealed content types are left as they are.
                if (!contentType.Sealed)
                {
                    // The nested UpdateContentType call receives only the plan context, so the
                    // current content type is put into the shared plan data first.
                    executionData.ContentType = contentType;

                    // Only types that were read-only are remembered, so the relock pass below does
                    // not lock types that were unlocked to begin with.
                    if (contentType.ReadOnly)
                    {
                        contentType.ReadOnly = false;
                        contentTypesToResetReadOnlyOn.Add(contentType);
                    }

                    // Each title combines the root folder URL, the content type name and the page
                    // type; the last three calls pass true to get the mobile variant of the title.
                    newFormUrlListItemQueryField.PropertyValue = GetFormUrlAndMarkSettingListItemForDeletion(listItems, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.NewForm));
                    editFormUrlListItemQueryField.PropertyValue = GetFormUrlAndMarkSettingListItemForDeletion(listItems, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.EditForm));
                    displayFormUrlListItemQueryField.PropertyValue = GetFormUrlAndMarkSettingListItemForDeletion(listItems, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.DisplayForm));
                    mobileNewFormUrlListItemQueryField.PropertyValue = GetFormUrlAndMarkSettingListItemForDeletion(listItems, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.NewForm, true));
                    mobileEditFormUrlListItemQueryField.PropertyValue = GetFormUrlAndMarkSettingListItemForDeletion(listItems, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.EditForm, true));
                    mobileDisplayFormUrlListItemQueryField.PropertyValue = GetFormUrlAndMarkSettingListItemForDeletion(listItems, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.DisplayForm, true));

                    var listItemQueryFields = new List<QueryField>
                    {newFormUrlListItemQueryField, editFormUrlListItemQueryField, displayFormUrlListItemQueryField, mobileNewFormUrlListItemQueryField, mobileEditFormUrlListItemQueryField, mobileDisplayFormUrlListItemQueryField};

                    // The nested call takes its field values from the plan data rather than from
                    // parameters.
                    executionData.ContentTypeUpdateFields = listItemQueryFields;

                    // The flag is cleared so the nested call does not run as a terminal step, then
                    // restored so the caller sees its original value.
                    bool isTerminal = clientExecutionPlanContext.IsTerminal;
                    clientExecutionPlanContext.IsTerminal = false;
                    UpdateContentType(clientExecutionPlanContext);
                    clientExecutionPlanContext.IsTerminal = isTerminal;
                }
            }

            // Sends all changes queued for every content type in one round trip.
            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

            // Relocking happens in a separate round trip after the address changes have been sent,
            // so the edits reach the server before the types become read-only again.
            if (contentTypesToResetReadOnlyOn.Any())
            {
                foreach (var contentType in contentTypesToResetReadOnlyOn)
                {
                    contentType.ReadOnly = true;
                    contentType.Update(false);
                }

                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

        }

        /// <summary>
        /// Restores the desktop and mobile form addresses of each unsealed content type in the list
        /// from items in the named settings list, deleting the items it reads.
        /// </summary>
        public void ResetFormUrl(List list, string settingsListTitle)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            var listFunctions = new ListFunctions(_context);
            // When the settings list cannot be found, the method returns without changing
            // anything.
            var listSettings = listFunctions.CheckExist(settingsListTitle);
            if (listSettings == null)
            {
                return;
            }

            var listItemFunctions = new ListItemFunctions(_context, listSettings);
            var contentTypesToResetReadOnlyOn = new List<ContentType>();

            foreach (var contentType in list.ContentTypes)
            {
                if (!contentType.Sealed)
                {
                    // Unlike ResetFormUrls, the unlock is sent to the server straight away with
                    // its own ExecuteQuery, before any address is changed.
                    if (contentType.ReadOnly)
                    {
                        contentType.ReadOnly = false;
                        contentTypesToResetReadOnlyOn.Add(contentType);
                        contentType.Update(false);
                        _context.ClientContext.ExecuteQuery();
                    }

                    // Each address is looked up by its generated title; the three Update(false)
                    // calls queue the changes, which are sent by the ExecuteQuery after the loop.
                    contentType.NewFormUrl = GetFormUrlAndDeleteUrlListItem(listItemFunctions, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.NewForm));
                    contentType.Update(false);
                    contentType.EditFormUrl = GetFormUrlAndDeleteUrlListItem(listItemFunctions, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.EditForm));
                    contentType.Update(false);
                    contentType.DisplayFormUrl = GetFormUrlAndDeleteUrlListItem(listItemFunctions, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.DisplayForm));
                    contentType.Update(false);

                    // Mobile Forms
                    var restPropertyName = GetListMobileUrlViaREST(_context.SiteUrl, list.Id, contentType.Id, _context.ServiceTimeOut, _context.OAuthToken).Keys;
                    bool containsMobileUrl = restPropertyName.Contains("MobileNewFormUrl");
                    // Mobile addresses are restored only when the response includes
                    // MobileNewFormUrl; otherwise the mobile step is skipped for this content
                    // type.
                    if (containsMobileUrl)
                    {
                        var newContentTypeNewMobileUrl = GetFormUrlAndDeleteUrlListItem(listItemFunctions, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.NewForm, true));
                        var newContentTypeEditMobileUrl = GetFormUrlAndDeleteUrlListItem(listItemFunctions, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.EditForm, true));
                        var newContentTypeDisplayMobileUrl = GetFormUrlAndDeleteUrlListItem(listItemFunctions, GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.DisplayForm, true));
                        // resetUrls is true, so the three stored values are written exactly as
                        // read, without the mobile parameters being added.
                        SetListMobileUrlViaRest(_context.SiteUrl, list, contentType.Id, newContentTypeNewMobileUrl, newContentTypeEditMobileUrl, newContentTypeDisplayMobileUrl, true, _context.ServiceTimeOut, _context.OAuthToken);
                    }
                }
            }

            // Commits the queued desktop address changes for all content types in one round trip.
            _context.ClientContext.ExecuteQuery();

            // As in ResetFormUrls, relocking waits until the address changes have been committed.
            if (contentTypesToResetReadOnlyOn.Count() > 0)
            {
                foreach (var contentType in contentTypesToResetReadOnlyOn)
                {
                    contentType.ReadOnly = true;
                    contentType.Update(false);
                }

                _context.ClientContext.ExecuteQuery();
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Writes the three mobile form addresses of one content type with a REST POST whose JSON
        /// body names the SP.ContentType type and the three properties.
        /// </summary>
        private void SetListMobileUrlViaRest(string siteUrl, List list, ContentTypeId contentTypeId, string newContentTypeNewMobileFormUrl,
                                                string newContentTypeEditMobileFormUrl, string newContentTypeDisplayMobileFormUrl, bool resetUrls, int serviceTimeOut, string oAuthToken)
        {
            // The content type is addressed by list id and content type id.
            var endpointUrl = string.Format("{0}/_api/Web/lists/getbyid('{1}')/ContentTypes('{2}')?$select=MobileNewFormUrl,MobileDisplayFormUrl,MobileEditFormUrl", siteUrl, list.Id, contentTypeId);
            var headerBody = new StringBuilder();
            if (!resetUrls)
            {
                // Each mobile form address gets IsDlg=1&mobile=0& inserted, URL-encoded, just
                // before the first "targetUrl", plus an encoded Source that points back to the
                // list's default view with mobile=1. An empty address is sent as empty. IndexOf
                // returns -1 when "targetUrl" is absent, and Insert then throws, so every other
                // mobile address passed here with resetUrls false must contain that text.
                headerBody.Append("{\"__metadata\":{\"type\":\"SP.ContentType\"}, \"MobileNewFormUrl\":" + "\"" + BuildMobileFormUrl(newContentTypeNewMobileFormUrl, siteUrl, list) + "\",");
                headerBody.Append("\"MobileEditFormUrl\":" + "\"" + BuildMobileFormUrl(newContentTypeEditMobileFormUrl, siteUrl, list) + "\",");
                headerBody.Append("\"MobileDisplayFormUrl\":" + "\"" + BuildMobileFormUrl(newContentTypeDisplayMobileFormUrl, siteUrl, list) + "\"}");
            }
            else
            {
                // With resetUrls true the values are placed in the body unchanged, which is how
                // ResetFormUrl writes back stored addresses.
                headerBody.Append("{\"__metadata\":{\"type\":\"SP.ContentType\"}, \"MobileNewFormUrl\":" + "\"" + newContentTypeNewMobileFormUrl + "\",");
                headerBody.Append("\"MobileEditFormUrl\":" + "\"" + newContentTypeEditMobileFormUrl + "\",");
                headerBody.Append("\"MobileDisplayFormUrl\":" + "\"" + newContentTypeDisplayMobileFormUrl + "\"}");
            }
            // The request uses the timeout, site URL and token held by Context.
            var odataOperation = new SourceCode.SharePoint15.Client.Shared.REST.ODataOperations(Context.ServiceTimeOut, Context.SiteUrl);
            odataOperation.ExecuteRESTQuery(endpointUrl, SourceCode.SharePoint15.Client.Shared.REST.HTTPMethodType.POST,Context.OAuthToken, headerBody.ToString());
        }

        /// <summary>
        /// Example: "a.aspx?targetUrl=b" has "targetUrl" at index 7, so the result is
        /// "a.aspx?IsDlg%3d1%26mobile%3d0%26targetUrl=b" followed by "%26Source%3d" and the encoded
        /// default-view address with "?mobile=1".
        /// </summary>
        private static string BuildMobileFormUrl(string formUrl, string siteUrl, List list)
        {
            if (string.IsNullOrEmpty(formUrl))
            {
                return string.Empty;
            }

            return formUrl.Insert(formUrl.IndexOf("targetUrl", StringComparison.Ordinal), HttpUtility.UrlEncode("IsDlg=1&mobile=0&")) + HttpUtility.UrlEncode("&Source=" + UrlFunctions.Combine(siteUrl, list.DefaultViewUrl) + "?mobile=1");
        }

        /// <summary>
        /// Sets mobile form addresses from an XML description of content types, first recording
        /// each current mobile address that differs from the one about to be written.
        /// </summary>
        private void SetContentTypeMobileFormUrls(string formsUrlXml, List list, string k2NewFormString, string k2EditFormString,
                                                string k2DispFormString, Dictionary<string, string> hiddenListFormUrlData, string siteUrl, int uiVersion, int serviceTimeOut, string oAuthToken)
        {
            Dictionary<string, object> mobileFormUrls = null;
            var doc = XDocument.Parse(formsUrlXml);
            // Load Content Type Data
            foreach (XElement element in doc.Descendants("ContentTypeInfo"))
            {
                // Every ContentTypeInfo element needs Name, NewFormUrl, EditFormUrl and
                // DisplayFormUrl children, since each is read through Element(...).Value.
                ContentType contentType = GetContentTypeByNameFromLoadedList(list, element.Element("Name").Value);
                mobileFormUrls = GetListMobileUrlViaREST(siteUrl, list.Id, contentType.Id, serviceTimeOut, oAuthToken);
                // Content types whose response lacks MobileNewFormUrl are skipped entirely.
                if (mobileFormUrls.Keys.Contains("MobileNewFormUrl"))
                {
                    //NewForm URL
                    var contentTypeNewFormUrl = element.Element("NewFormUrl").Value;
                    var contentTypeEditFormUrl = element.Element("EditFormUrl").Value;
                    var contentTypeDispFormUrl = element.Element("DisplayFormUrl").Value;
                    // The desktop address is encoded together with mobile=0 and the UIV value
                    // behind the page prefix; an empty desktop address gives an empty mobile
                    // address.
                    var newContentTypeNewMobileFormUrl = string.IsNullOrEmpty(contentTypeNewFormUrl) ? string.Empty : k2NewFormString + HttpUtility.UrlEncode(contentTypeNewFormUrl + "?mobile=0" + "&UIV=" + uiVersion);
                    // Before the comparison, the new value is passed through BuildMobileFormUrl,
                    // the same step SetListMobileUrlViaRest applies when writing it, so an address
                    // already in place is not recorded again.
                    if (!mobileFormUrls["MobileNewFormUrl"].ToString().Equals(BuildMobileFormUrl(newContentTypeNewMobileFormUrl, siteUrl, list)))
                    {
                        // The title is generated the same way ResetFormUrl later uses to look the
                        // value up. Dictionary.Add throws if the same title is added twice, for
                        // example when two elements name the same content type.
                        hiddenListFormUrlData.Add(GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.NewForm, true),
                            mobileFormUrls["MobileNewFormUrl"].ToString());
                    }

                    //EditForm URL
                    var newContentTypeEditMobileFormUrl = string.IsNullOrEmpty(contentTypeEditFormUrl) ? string.Empty : k2EditFormString + HttpUtility.UrlEncode(contentTypeEditFormUrl + "?mobile=0" + "&UIV=" + uiVersion);
                    if (!mobileFormUrls["MobileEditFormUrl"].ToString().Equals(BuildMobileFormUrl(newContentTypeEditMobileFormUrl, siteUrl, list)))
                    {
                        hiddenListFormUrlData.Add(GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.EditForm, true),
                            mobileFormUrls["MobileEditFormUrl"].ToString());
                    }

                    //DispForm URL
                    var newContentTypeDisplayMobileFormUrl = string.IsNullOrEmpty(contentTypeDispFormUrl) ? string.Empty : k2DispFormString + HttpUtility.UrlEncode(contentTypeDispFormUrl + "?mobile=0" + "&UIV=" + uiVersion);
                    if (!mobileFormUrls["MobileDisplayFormUrl"].ToString().Equals(BuildMobileFormUrl(newContentTypeDisplayMobileFormUrl, siteUrl, list)))
                    {
                        hiddenListFormUrlData.Add(GeneratehiddenListItemTitleForFormUrlData(list.RootFolder.ServerRelativeUrl, contentType.Name, PageType.DisplayForm, true),
                            mobileFormUrls["MobileDisplayFormUrl"].ToString());
                    }

                    // Runs for each content type that has mobile properties, even when none of the
                    // three addresses changed; resetUrls is false, so each value gets the mobile
                    // parameters.
                    SetListMobileUrlViaRest(siteUrl, list, contentType.Id, newContentTypeNewMobileFormUrl, newContentTypeEditMobileFormUrl,
                        newContentTypeDisplayMobileFormUrl, false, serviceTimeOut, oAuthToken);
                }
            }
        }


        /// <summary>
        /// Issues a GET for the three mobile form properties and returns the parsed result as a
        /// dictionary keyed by property name; callers treat the presence of MobileNewFormUrl as a
        /// sign that mobile properties can be set.
        /// </summary>
        private Dictionary<string, object> GetListMobileUrlViaREST(string siteUrl, Guid listId, ContentTypeId contentTypeId, int serviceTimeOut, string oAuthToken)
        {
            var endpointUrl = string.Format("{0}/_api/Web/lists/getbyid('{1}')/ContentTypes('{2}')?$select=MobileNewFormUrl,MobileDisplayFormUrl,MobileEditFormUrl", siteUrl, listId, contentTypeId);
            var provider = new SourceCode.SharePoint15.Client.Shared.REST.WebRequestProvider(serviceTimeOut);
            var webRequest = provider.CreateRequest(endpointUrl, SourceCode.SharePoint15.Client.Shared.REST.HTTPMethodType.GET.ToString(), oAuthToken);
            return SourceCode.SharePoint15.Client.Shared.REST.JObjectHelper.ParseSingleLevelJSONResult(provider.GetResponse(webRequest));
        }

        /// <summary>
        /// Reads ContentType and ListId from the plan data and returns one value for each of
        /// DisplayForm, EditForm and NewForm, using an empty string when a form has no component
        /// properties.
        /// </summary>
        public Dictionary<string, string> GetClientSideComponentProperties(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic executionData = clientExecutionPlanContext.PlanData;

            var contentType = (ContentType)executionData.ContentType;
            var listGuid = (Guid)executionData.ListId;

            var bodyPropertyName = "NewFormClientSideComponentProperties,EditFormClientSideComponentProperties,DisplayFormClientSideComponentProperties";
            // The $select limits the response to the three client-side component property values.
            var endpointUrl = $"{clientExecutionPlanContext.Context.SiteUrl}/_api/Web/lists/getbyid('{listGuid}')/ContentTypes('{contentType.Id}')?$select={bodyPropertyName}";
            var provider = new SourceCode.SharePoint15.Client.Shared.REST.WebRequestProvider(clientExecutionPlanContext.Context.ServiceTimeOut);
            var webRequest = provider.CreateRequest(endpointUrl, SourceCode.SharePoint15.Client.Shared.REST.HTTPMethodType.GET.ToString(), clientExecutionPlanContext.Context.OAuthToken);
            var jsonObject = provider.GetResponse(webRequest);

            var clientSideComponentProperties = new Dictionary<string, string>();

            // Each value returned by the server is itself a JSON string, which the helper below
            // parses.
            clientSideComponentProperties.Add("DisplayForm", GetK2Url(jsonObject, "DisplayFormClientSideComponentProperties"));
            clientSideComponentProperties.Add("EditForm", GetK2Url(jsonObject, "EditFormClientSideComponentProperties"));
            clientSideComponentProperties.Add("NewForm", GetK2Url(jsonObject, "NewFormClientSideComponentProperties"));
            return clientSideComponentProperties;
        }

        /// <summary>
        /// Reads one component property from the verbose OData response, whose payload sits under
        /// "d", and returns a single value taken from the JSON that the property contains.
        /// </summary>
        private string GetK2Url(JObject jsonObject, string propertyName)
        {
            // A missing property yields null through the null-conditional operator and an empty
            // value yields "", so both return the empty string below.
            var propertyValue = jsonObject["d"][propertyName]?.Value<string>();
            if (!string.IsNullOrEmpty(propertyValue))
            {
                // The property's string is parsed as a second JSON object and one key is read from
                // it; a missing key makes the indexer return null and the Value call fail.
                return JsonConvert.DeserializeObject<JObject>(propertyValue)[ClientSideK2Url].Value<string>();
            }

            return string.Empty;
        }
        #endregion Private Methods
    }
}
