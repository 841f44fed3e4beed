/*
 * Builds the paging index for a list-item query from the execution plan's dynamic plan data. It
 * reads the page settings, filters, sort order and query flags, and derives a server-relative path
 * for the list. It then computes the start position through either the REST or the CSOM helper,
 * based on a flag. The result is written back into the plan data and also returned.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Shared.Paging;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using Newtonsoft.Json.Linq;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions : Bases.ListItemBaseFunctions
    {
        public Shared.Paging.PagingIndex CreatePagingIndex(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // The concrete cast is needed for PropertyExistsInPlanData and fails if another
            // implementation of the interface is passed.
            var context = (ClientExecutionPlanContext)clientExecutionPlanContext;
            uint pageNumber = planData.PageNumber;
            uint pageSize = planData.PageSize;
            // The optional settings are read only when their key exists; otherwise the filters and
            // order stay null and the flags stay false.
            IList<RuntimeField> inputPropertyFilterFields = null;
            if (context.PropertyExistsInPlanData("InputPropertyFilterFields"))
            {
                inputPropertyFilterFields = planData.InputPropertyFilterFields;
            }
            IList<RuntimeField> methodFilterFields = null;
            if (context.PropertyExistsInPlanData("MethodFilterFields"))
            {
                methodFilterFields = planData.MethodFilterFields;
            }
            Dictionary<string, string> orderBy = null;
            if (context.PropertyExistsInPlanData("OrderBy"))
            {
                orderBy = planData.OrderBy;
            }
            bool recursiveAll = false;
            if (context.PropertyExistsInPlanData("RecursiveAll"))
            {
                recursiveAll = planData.RecursiveAll;
            }
            bool isDocSetQuery = false;
            if (context.PropertyExistsInPlanData("IsDocSetQuery"))
            {
                isDocSetQuery = planData.IsDocSetQuery;
            }
            string methodFilter = planData.MethodFilter;
            string folder = planData.Folder;
            bool isLibrary = planData.IsLibrary;
            string relativeSiteUrl = planData.RelativeSiteUrl;
            // A root site of "/" becomes empty to avoid a double slash. For example, "/" with list
            // "Tasks" gives "/Lists/Tasks", while "/sites/hr" with library "Docs" gives
            // "/sites/hr/Docs".
            var rootFolder = relativeSiteUrl == "/" ? string.Empty : relativeSiteUrl;
            string listIdentifyingString = string.Format(isLibrary ? "{0}/{1}" : "{0}/Lists/{1}", rootFolder, planData.ListName);
            // The explicit cast throws if the plan data lacks this value or it is not a bool.
            var useRestToCreatePagingIndex = (bool)planData.UseRestToCreatePagingIndex;
            Shared.Paging.PagingIndex pagingIndex;
            if (useRestToCreatePagingIndex)
            {
                // List and ListId are read only on the REST path, so the CSOM path does not need
                // them in plan data.
                var list = (List)planData.List;
                var listId = (Guid)planData.ListId;

                // The REST helper also receives the timeout, site URL and OAuth token from the
                // service context, because it issues its own request.
                pagingIndex = CalculatePagingStartPositionREST(listId,
                                                                pageNumber,
                                                                pageSize,
                                                                orderBy,
                                                                inputPropertyFilterFields,
                                                                methodFilterFields,
                                                                methodFilter,
                                                                listIdentifyingString,
                                                                folder,
                                                                isLibrary,
                                                                clientExecutionPlanContext.Context.ServiceTimeOut,
                                                                clientExecutionPlanContext.Context.SiteUrl,
                                                                clientExecutionPlanContext.Context.OAuthToken,
                                                                list,
                                                                recursiveAll,
                                                                isDocSetQuery);
            }
            else
            {
                // The CSOM helper takes the whole context and reads its inputs from it.
                pagingIndex = CalculatePagingStartPositionCSOM(clientExecutionPlanContext);
            }
            // Storing the index on the plan data lets later steps of the plan reach it.
            planData.PagingIndex = pagingIndex;
            return pagingIndex;
        }
    }
}
