/*
 * Applies requested property changes to a SharePoint content type held in the execution plan's
 * data, and provides two private helpers for form URLs and settings. UpdateContentType reads the
 * content type and its update fields from the plan data, sets each recognised property, queues a
 * load and an update on the client context, and sends the batch to the server only when the
 * current step is terminal. It then stores the content type back in the plan data for later steps.
 * SetFormUrlForSharePointVersion builds three form URL prefixes chosen by SharePoint major
 * version. EnsureValidSettingsList turns a settings list's items into a title-to-value map and
 * extracts the base form URL from it.
 */
using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ContentTypeFunctions : IContentTypeFunctions
    {
        public ContentType UpdateContentType(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            ContentType contentType = planData.ContentType;
            List<QueryField> customFields = planData.ContentTypeUpdateFields;

            // Exit early if no fields to update
            if (customFields == null || !customFields.Any())
            {
                // The field check runs before the null check, so a null content type with no
                // update fields is returned as null instead of throwing.
                return contentType;
            }

            if (contentType == null)
            {
                throw new ArgumentNullException(Resources.error_ContentTypeNotFound);
            }

            Expression<Func<ContentType, object>>[] retrievals = planData.ContentTypeRetrievals;

            foreach (var field in customFields)
            {
                // A null PropertyValue means no change for that field; every other value is
                // converted with ToString before matching.
                if (field.PropertyValue == null)
                {
                    continue;
                }

                var value = field.PropertyValue.ToString();

                // Names are lowercased so matching ignores case, e.g. "NewFormUrl" hits
                // "newformurl"; unrecognised names are skipped silently.
                switch (field.PropertyName.ToLowerInvariant())
                {
                    case "name":
                        contentType.Name = value;
                        break;

                    case "description":
                        contentType.Description = value;
                        break;

                    case "newformurl":
                        contentType.NewFormUrl = value;
                        break;

                    case "editformurl":
                        contentType.EditFormUrl = value;
                        break;

                    case "displayformurl":
                        contentType.DisplayFormUrl = value;
                        break;

                    case "readonly":
                        // Text that bool.TryParse rejects, such as "yes" or "1", leaves ReadOnly
                        // unchanged; "True" or "false" are accepted.
                        if (bool.TryParse(value, out bool roValue))
                        {
                            contentType.ReadOnly = roValue;
                        }
                        break;

                    case "mobiledisplayformurl":
                        contentType.MobileDisplayFormUrl = value;
                        break;

                    case "mobilenewformurl":
                        contentType.MobileNewFormUrl = value;
                        break;

                    case "mobileeditformurl":
                        contentType.MobileEditFormUrl = value;
                        break;

                    case "hidden":
                        if (bool.TryParse(value, out bool hiddenValue))
                        {
                            contentType.Hidden = hiddenValue;
                        }
                        break;
                }
            }

            // Load only queues the retrieval of the requested properties; nothing reaches the
            // server until ExecuteQuery.
            clientExecutionPlanContext.Context.ClientContext.Load(contentType, retrievals);

            // Passing false to Update keeps these changes from being pushed down to content types
            // that inherit from this one.
            contentType.Update(false);

            // Non-terminal steps leave the queued load and update pending so they run in one batch
            // with later steps.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            // Writing the instance back lets later plan steps work with the same updated content
            // type.
            planData.ContentType = contentType;

            return contentType;
        }

        private void SetFormUrlForSharePointVersion(string webServerRelativeUrl, string baseFormUrl, out string k2NewFormString, out string k2EditFormString, out string k2DispFormString, int spMajorVersion)
        {
            // A root web "/" becomes empty, so "/" with base "/X" gives
            // "/X/NewForm.aspx?targetUrl=", while "/sites/a" gives
            // "/sites/a/X/NewForm.aspx?targetUrl=".
            var relativeUrl = webServerRelativeUrl.Equals("/")
                ? string.Empty
                : webServerRelativeUrl;

            // Versions 14 and below ignore both URL arguments and use fixed SitePages-relative
            // pages.
            if (spMajorVersion > 14)
            {
                // Support for SharePoint 2013 or higher
                k2NewFormString = relativeUrl + baseFormUrl + "/NewForm.aspx?targetUrl=";
                k2EditFormString = relativeUrl + baseFormUrl + "/EditForm.aspx?targetUrl=";
                k2DispFormString = relativeUrl + baseFormUrl + "/DispForm.aspx?targetUrl=";
            }
            else
            {
                // Fallback support for SharePoint 2010
                k2NewFormString = "SitePages/K2NewForm14.aspx?targetUrl=";
                k2EditFormString = "SitePages/K2EditForm14.aspx?targetUrl=";
                k2DispFormString = "SitePages/K2DispForm14.aspx?targetUrl=";
            }
        }

        /// <summary>
        /// Items without a Title are skipped, the first item wins on duplicate titles, and a null
        /// Value is stored as empty; baseFormUrl stays empty unless either base-URL title is
        /// present, and if both are, the one enumerated last wins.
        /// </summary>
        private Dictionary<string, string> EnsureValidSettingsList(ListItemCollection settingsListItems, out string baseFormUrl)
        {
            var defaultSettingListItems = new Dictionary<string, string>();
            baseFormUrl = string.Empty;

            foreach (var item in settingsListItems)
            {
                if (item["Title"] != null && !defaultSettingListItems.ContainsKey(item["Title"].ToString()))
                {
                    var value = item["Value"] == null
                        ? string.Empty
                        : item["Value"].ToString();

                    defaultSettingListItems.Add(item["Title"].ToString(), value);

                    if (item["Title"].ToString().Equals("Forms_Base_URL")
                        || item["Title"].ToString().Equals("K2_Application_Forms_Base_URL"))
                    {
                        baseFormUrl = value;
                    }
                }
            }

            return defaultSettingListItems;
        }
    }
}
