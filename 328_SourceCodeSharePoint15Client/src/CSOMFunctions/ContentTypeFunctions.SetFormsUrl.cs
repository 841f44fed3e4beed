/*
 * Points a SharePoint content type's new, edit and display form URLs, plus their mobile variants,
 * at URL-encoded addresses under a redirection folder. It reads its inputs from the dynamic plan
 * data of an execution plan context. It loads the settings list's root folder and takes the
 * redirect folder and settings entries either from plan data or from EnsureValidSettingsList.
 * Current form URLs that differ from the new ones are collected under generated hidden item titles
 * and kept in plan data as FormUrlData. The six new values go to UpdateContentType as query
 * fields, and StoreContentTypeOriginalFormUrl can save the old values on a background task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;

using Microsoft.SharePoint.Client;

using SourceCode.SharePoint15.Client.Objects;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
	/// <summary>
	/// Content Type functions
	/// </summary>
	public partial class ContentTypeFunctions : IContentTypeFunctions
	{
		/// <summary>
		/// Set Forms Url
		/// </summary>
        public void SetFormsUrl(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			dynamic planContext = clientExecutionPlanContext.PlanData;
			string newFormUrl = planContext.NewFormUrl;
			string editFormUrl = planContext.EditFormUrl;
			string displayFormUrl = planContext.DisplayFormUrl;
			ContentType contentType = planContext.ContentType;

			// The read-only flag is captured here because it is forced to false before the update,
			// and this saved value decides whether it is restored at the end.
			bool contentTypeReadOnly = contentType.ReadOnly;

			List list = planContext.List;
			Guid listId = planContext.ListId;
			// The list is fetched by id and its RootFolder is loaded and executed at once, because
			// RootFolder.ServerRelativeUrl is read for every key built below, and CSOM does not
			// allow reading a property before a query has loaded it.
			List settingsList =
				clientExecutionPlanContext.Context.ClientContext.Web.Lists.GetById(listId);
			clientExecutionPlanContext.Context.ClientContext.Load(settingsList.RootFolder);
			clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			ListItemCollection listItems = planContext.ListItems;

			string redirectedFormFolder;
			Dictionary<string, string> listEntries;

			// The cast to the concrete type is needed for PropertyExistsInPlanData, so any other
			// IClientExecutionPlanContext implementation fails here with an InvalidCastException.
			ClientExecutionPlanContext hc = (ClientExecutionPlanContext)clientExecutionPlanContext;
			// Both values are reused only when both are already in plan data; otherwise both come
			// from EnsureValidSettingsList, which also returns the folder through its out
			// parameter.
			if (hc.PropertyExistsInPlanData("BaseFormUrl") && hc.PropertyExistsInPlanData("ListItemsDictionary"))
			{
				redirectedFormFolder = planContext.BaseFormUrl;
				listEntries = planContext.ListItemsDictionary;
			}
			else
			{
				listEntries = EnsureValidSettingsList(listItems, out redirectedFormFolder);
			}

			Dictionary<string, string> listEntryDataToOverride = new Dictionary<string, string>();

			// Going by the out parameter names, new form URLs use the edit file name format and
			// edit form URLs use the view format. The formats depend on the web's server-relative
			// URL, the folder and the server's major version.
			SetFormUrlForSharePointVersion(clientExecutionPlanContext.Context.ClientContext.Web.ServerRelativeUrl,
			                               redirectedFormFolder, out string formsRedirectionEditFileNameFormat,
			                               out string formsRedirectionViewFileNameFormat,
			                               out string formsRedirectionDisplayFileNameFormat,
			                               clientExecutionPlanContext.Context.ClientContext.ServerVersion.Major);

			// For example, "Forms/New.aspx" with UIVersion 15 becomes the prefix followed by
			// "Forms%2fNew.aspx%3fUIV%3d15". An empty or null input gives an empty string, so that
			// form URL is cleared.
			string newFormUrlValue = string.IsNullOrEmpty(newFormUrl)
				? string.Empty
				: formsRedirectionEditFileNameFormat +
				  HttpUtility.UrlEncode(newFormUrl + "?UIV=" +
				                        clientExecutionPlanContext.Context.ClientContext.Web.UIVersion);
			// The mobile value differs only by "mobile=0&" ahead of UIV, which is encoded as "%26"
			// inside the parameter.
			string mobileNewFormUrlValue = string.IsNullOrEmpty(newFormUrl)
				? string.Empty
				: formsRedirectionEditFileNameFormat + HttpUtility.UrlEncode(
					 newFormUrl + "?mobile=0&UIV=" + clientExecutionPlanContext.Context.ClientContext.Web.UIVersion);

			// Only a current URL that differs from the new value is recorded, and it is the old
			// value that is stored. A content type that already points at the computed address
			// therefore adds no entry, and the key is built from the root folder URL, content type
			// name and page type.
			if (!contentType.NewFormUrl.Equals(newFormUrlValue))
			{
				listEntryDataToOverride.Add(
					GeneratehiddenListItemTitleForFormUrlData(settingsList.RootFolder.ServerRelativeUrl,
					                                          contentType.Name, PageType.NewForm),
					contentType.NewFormUrl);
			}

			// The trailing true marks the mobile variant so its key is kept apart from the desktop
			// key for the same page type.
			if (!contentType.MobileNewFormUrl.Equals(mobileNewFormUrlValue))
			{
				listEntryDataToOverride.Add(
					GeneratehiddenListItemTitleForFormUrlData(settingsList.RootFolder.ServerRelativeUrl,
					                                          contentType.Name, PageType.NewForm, true),
					contentType.MobileNewFormUrl);
			}

			string editFormUrlValue = string.IsNullOrEmpty(editFormUrl)
				? string.Empty
				: formsRedirectionViewFileNameFormat +
				  HttpUtility.UrlEncode(editFormUrl + "?UIV=" +
				                        clientExecutionPlanContext.Context.ClientContext.Web.UIVersion);
			string mobileEditFormUrlValue = string.IsNullOrEmpty(editFormUrl)
				? string.Empty
				: formsRedirectionViewFileNameFormat + HttpUtility.UrlEncode(
					 editFormUrl + "?mobile=0&UIV=" +
					 clientExecutionPlanContext.Context.ClientContext.Web.UIVersion);

			if (!contentType.EditFormUrl.Equals(editFormUrlValue))
			{
				listEntryDataToOverride.Add(
					GeneratehiddenListItemTitleForFormUrlData(settingsList.RootFolder.ServerRelativeUrl,
					                                          contentType.Name, PageType.EditForm),
					contentType.EditFormUrl);
			}

			if (!contentType.MobileEditFormUrl.Equals(mobileEditFormUrlValue))
			{
				listEntryDataToOverride.Add(
					GeneratehiddenListItemTitleForFormUrlData(settingsList.RootFolder.ServerRelativeUrl,
					                                          contentType.Name, PageType.EditForm, true),
					contentType.MobileEditFormUrl);
			}

			string displayFormUrlValue = string.IsNullOrEmpty(displayFormUrl)
				? string.Empty
				: formsRedirectionDisplayFileNameFormat +
				  HttpUtility.UrlEncode(displayFormUrl + "?UIV=" +
				                        clientExecutionPlanContext.Context.ClientContext.Web.UIVersion);
			string mobileDisplayFormUrlValue = string.IsNullOrEmpty(displayFormUrl)
				? string.Empty
				: formsRedirectionDisplayFileNameFormat + HttpUtility.UrlEncode(
					 displayFormUrl + "?mobile=0&UIV=" +
					 clientExecutionPlanContext.Context.ClientContext.Web.UIVersion);

			if (!contentType.DisplayFormUrl.Equals(displayFormUrlValue))
			{
				listEntryDataToOverride.Add(
					GeneratehiddenListItemTitleForFormUrlData(settingsList.RootFolder.ServerRelativeUrl,
					                                          contentType.Name, PageType.DisplayForm),
					contentType.DisplayFormUrl);
			}

			if (!contentType.MobileDisplayFormUrl.Equals(mobileDisplayFormUrlValue))
			{
				listEntryDataToOverride.Add(
					GeneratehiddenListItemTitleForFormUrlData(settingsList.RootFolder.ServerRelativeUrl,
					                                          contentType.Name, PageType.DisplayForm, true),
					contentType.MobileDisplayFormUrl);
			}
			// All six fields are sent even when a value is empty, so a form with no input URL is
			// cleared rather than left unchanged.
			planContext.ContentTypeUpdateFields = new List<QueryField>
			                                      {
				                                      new QueryField
				                                      {
					                                      PropertyName = "NewFormUrl",
					                                      PropertyValue = newFormUrlValue,
					                                      QueryFieldOperator = QueryFieldOperator.Equals
				                                      },
				                                      new QueryField
				                                      {
					                                      PropertyName = "EditFormUrl",
					                                      PropertyValue = editFormUrlValue,
					                                      QueryFieldOperator = QueryFieldOperator.Equals
				                                      },
				                                      new QueryField
				                                      {
					                                      PropertyName = "DisplayFormUrl",
					                                      PropertyValue = displayFormUrlValue,
					                                      QueryFieldOperator = QueryFieldOperator.Equals
				                                      },
				                                      new QueryField
				                                      {
					                                      PropertyName = "MobileNewFormUrl",
					                                      PropertyValue = mobileNewFormUrlValue,
					                                      QueryFieldOperator = QueryFieldOperator.Equals
				                                      },
				                                      new QueryField
				                                      {
					                                      PropertyName = "MobileEditFormUrl",
					                                      PropertyValue = mobileEditFormUrlValue,
					                                      QueryFieldOperator = QueryFieldOperator.Equals
				                                      },
				                                      new QueryField
				                                      {
					                                      PropertyName = "MobileDisplayFormUrl",
					                                      PropertyValue = mobileDisplayFormUrlValue,
					                                      QueryFieldOperator = QueryFieldOperator.Equals
				                                      }
			                                      };

			// UpdateContentType is run as a non-terminal step. When this step was terminal, the
			// flag is restored and this method runs the query itself.
			bool isChain = clientExecutionPlanContext.IsTerminal;
			clientExecutionPlanContext.IsTerminal = false;
			// ReadOnly is cleared before the update so that a read-only content type can be
			// changed.
			contentType.ReadOnly = false;
			UpdateContentType(clientExecutionPlanContext);
			clientExecutionPlanContext.IsTerminal = isChain;
			if (isChain)
			{
				clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
			}

			// FormUrlData is set whether or not storing is requested, so later steps always see
			// the old values that were replaced.
			bool storeOriginalFormUrl = planContext.StoreContentTypeOriginalFormUrl;
			planContext.FormUrlData = listEntryDataToOverride;
			if (storeOriginalFormUrl)
			{
				// The settings list given to the background method is the list from plan data, not
				// the list fetched by id above.
				planContext.SettingsList = list;
				planContext.ListItemsDictionary = listEntries;
				// Run async to make sure it does not block the next step in the execution plan.
				Task.Factory.StartNew(() => StoreContentTypeOriginalFormUrl(clientExecutionPlanContext));
			}

			// The flag is restored only when the caller asks for it and the content type was
			// read-only at the start. Update(false) does not push the change to child content
			// types, and it needs its own ExecuteQuery.
			if (planContext.ResetReadOnlyContentType)
			{
				if (contentTypeReadOnly)
				{
					contentType.ReadOnly = true;
					contentType.Update(false);
					clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
				}
			}
		}
	}
}
