/*
 * Fetches items from one SharePoint list over REST, filtered on a single field and value taken
 * from the execution plan data. The plan values, including one filter field built from the field
 * name, value and type string, go to GetListItemsViaREST. An empty result becomes an exception
 * only when the plan explicitly sets IgnoreMissingItem to false.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services.Description;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions : ListItemBaseFunctions
    {
        #region Get Items

        /// <summary>
        /// Gets items from a SharePoint list via a single field filter condition.
        /// </summary>
        /// <param name="exePlanContext">An implementation of the interface IClientExecutionPlanContext.</param>
        /// <returns>A generic list of items from a SharePoint list.</returns>
        public List<Dictionary<string, object>> GetListItemsBySingleFieldREST(IClientExecutionPlanContext exePlanContext)
        {
            // The cast gives access to PropertyExistsInPlanData, so any other
            // IClientExecutionPlanContext implementation fails here with an InvalidCastException.
            ClientExecutionPlanContext planContext = (ClientExecutionPlanContext)exePlanContext;
            Guid listId = exePlanContext.PlanData.ListId;
            string relativeSiteUrl = exePlanContext.PlanData.RelativeSiteUrl;
            string siteUrl = exePlanContext.PlanData.SiteUrl;
            List<RuntimeField> selectFields = exePlanContext.PlanData.SelectFields;
            List<RuntimeField> expandFields = exePlanContext.PlanData.ExpandFields;
            uint rowLimit = exePlanContext.PlanData.RowLimit;
            int serviceTimeOut = exePlanContext.PlanData.ServiceTimeOut;
            string fieldName = exePlanContext.PlanData.Field;
            string oAuthToken = exePlanContext.PlanData.OAuthToken;
            object fieldValue = exePlanContext.PlanData.FieldValue;
            // Folder is read only when the plan data has that property, so plans without it get a
            // null folder and no folder-scoped query.
            string folder = planContext.PropertyExistsInPlanData("Folder") ? exePlanContext.PlanData.Folder : null;
            string folderServerRelativeUrl = exePlanContext.PlanData.FolderServerRelativeUrl;
            // With no folder URL the site-relative URL is the path; otherwise the folder name is
            // cut out of the folder URL and the trailing slash trimmed, e.g. "/sites/a/Docs/Sub"
            // with folder "Sub" gives "/sites/a/Docs". If folderServerRelativeUrl is set while
            // folder is null, the lookup throws.
            string folderSelectPath = string.IsNullOrEmpty(folderServerRelativeUrl) ? relativeSiteUrl : RemoveLastFolderOccurrence(folderServerRelativeUrl, folder).TrimEnd('/');
            // This is the only filter passed, so the query matches on one field;
            // EntityPropertyName reuses the plain field name.
            var filterBySingleField = new RuntimeField(fieldName, fieldValue);
            string fieldType = exePlanContext.PlanData.TypeAsString;
            filterBySingleField.TypeAsString = fieldType;
            filterBySingleField.EntityPropertyName = fieldName;
            List<RuntimeField> filterFields = new List<RuntimeField> { filterBySingleField };
            // Both the folder name and the derived path are sent; the literal flags and nulls are
            // positional, so edits must follow GetListItemsViaREST's parameter order.
            List<Dictionary<string, object>> items =
                GetListItemsViaREST(
                                    listId, 
                                    folderSelectPath, 
                                    siteUrl, 
                                    selectFields, 
                                    expandFields,
                                    filterFields,
                                    folder,
                                    true,
                                    true,
                                    rowLimit,
                                    null,
                                    null, 
                                    null, 
                                    null, 
                                    null, 
                                    serviceTimeOut,
                                    oAuthToken,
                                    false);
            if (!items.Any())
            {
                // With IgnoreMissingItem absent or true, an empty list is returned rather than
                // thrown.
                if (planContext.PropertyExistsInPlanData("IgnoreMissingItem") && exePlanContext.PlanData.IgnoreMissingItem == false)
                {
                    string listName = exePlanContext.PlanData.ListName;
                    // The folder part of the message gets a leading slash, so "Sub" appears as
                    // "/Sub" and "/Sub" stays unchanged; with no folder it is an empty string.
                    string noItemErrorMsg = string.Format(System.Globalization.CultureInfo.InvariantCulture, Properties.Resources.error_ItemNotFound, fieldName, fieldValue, listName, (!string.IsNullOrEmpty(folder) ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", folder.StartsWith("/") ? folder : "/" + folder) : string.Empty));                                        
                    throw new Exception(noItemErrorMsg);
                }
            }
            // The list may be empty when no item matched and missing items are allowed.
            return items;
        }

        /// <summary>
        /// Only the last ordinal match is cut, so "/a/Sub/Sub" with "Sub" gives "/a/Sub/"; when the
        /// folder text is not found, the source comes back unchanged.
        /// </summary>
        private static string RemoveLastFolderOccurrence(string source, string folder)
        {
            int index = source.LastIndexOf(folder, StringComparison.Ordinal);
            return index < 0 ? source : source.Remove(index, folder.Length);
        }
        #endregion
    }
}
