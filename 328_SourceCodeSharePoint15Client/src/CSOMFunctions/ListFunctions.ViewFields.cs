/*
 * Reads list and view details through a dynamic plan-data bag on the execution plan context, so
 * each method returns a value and also writes results back for later steps. GetListByTitle queues
 * a load of a list by title and runs the query only when the context is terminal. The
 * foreign-context variant swaps in the foreign title and context, delegates to GetListByTitle,
 * then puts the original context back. GetListViewFields expects List and ViewTitle already in the
 * plan data, and copies the matching view's fields, query and row limit into it.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using SP = Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListFunctions : ListBaseFunctions, IListFunctions
    {
        #region [ GetListViewFields ]

        public ViewFieldCollection GetListViewFields(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic input = clientExecutionPlanContext.PlanData;
            string viewTitle = input.ViewTitle;
            SP.List list = input.List;

            // The view is matched by title ignoring case; if none matches, FirstOrDefault gives
            // null, which is what the method returns.
            ViewFieldCollection viewFields = list.Views.Where(view =>
                view.Title.Equals(viewTitle, StringComparison.OrdinalIgnoreCase))
                    .Select(view => view.ViewFields).FirstOrDefault();

            // Only when CreateViewFields is present, a field list is built, for example [Title,
            // ContentType] becomes [Title, ContentType, ContentTypeId]; with no matching view or
            // no fields, ViewFields becomes an empty list while IncludeViewFields is still set to
            // true.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("CreateViewFields"))
            {
                List<string> temp = new List<string>();

                // To deal with a strange bug in SP where the ContentType field gets returns as the ContentTypeId when initially created, and you have to modify the view and then it is available
                // But we do not want to modify the view to do this, so ContentTypeId is added to the view fields alongside ContentType
                if (viewFields != null && viewFields.Any())
                {
                    foreach (string s in viewFields)
                    {
                        temp.Add(s);

                        if (s.Equals("ContentType"))
                        {
                            temp.Add("ContentTypeId");
                        }
                    }
                }

                input.IncludeViewFields = true;
                input.ViewFields = temp;
            }

            string viewQuery = string.Empty;
            viewQuery = list.Views.Where(view =>
                view.Title.Equals(viewTitle, StringComparison.OrdinalIgnoreCase))
                    .Select(view => view.ViewQuery).FirstOrDefault();

            // The limit is copied only for views that are not paged; if no view matches, Paged
            // defaults to false and RowLimit defaults to 0, so RowLimit is set to 0.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("IncludeViewItemLimit") && input.IncludeViewItemLimit)
            {
                if (!list.Views.Where(view => view.Title.Equals(viewTitle, StringComparison.OrdinalIgnoreCase)).Select(view => view.Paged).FirstOrDefault())
                {
                    uint viewLimit = list.Views.Where(view => view.Title.Equals(viewTitle, StringComparison.OrdinalIgnoreCase)).Select(view => view.RowLimit).FirstOrDefault();
                    input.RowLimit = viewLimit;
                }
            }

            // An empty or missing view query leaves any ViewQuery already in the plan data
            // unchanged.
            if (!string.IsNullOrEmpty(viewQuery))
            {
                input.ViewQuery = viewQuery;
            }

            return viewFields;
        }

        #endregion

        #region [ GetListByTitleForForeignContext ]
        public SP.List GetListByTitleForForeignContext(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic input = clientExecutionPlanContext.PlanData;
            // ListTitle in the shared plan data is overwritten and not set back, so later steps
            // see the foreign title.
            clientExecutionPlanContext.PlanData.ListTitle = input.ForeignListTitle;
            Context oldContext = clientExecutionPlanContext.Context;
            clientExecutionPlanContext.Context = clientExecutionPlanContext.PlanData.ForeignContext;
            SP.List list = GetListByTitle(clientExecutionPlanContext);
            input.ForeignList = list;
            // The original context is put back so that later steps run against it rather than the
            // foreign one.
            clientExecutionPlanContext.Context = oldContext;

            return list;
        }
        #endregion

        #region [ GetListByTitle ]
        public SP.List GetListByTitle(IClientExecutionPlanContext executionPlanContext)
        {
            dynamic input = executionPlanContext.PlanData;
            string listTitle = input.ListTitle;
            bool ignoreMissingList = input.IgnoreMissingList;
            Expression<Func<SP.List, object>>[] listRetrievals = input.ListRetrievals;

            SP.List list = executionPlanContext.Context.ClientContext.Web.Lists.GetByTitle(listTitle);
            executionPlanContext.Context.ClientContext.Load(list, listRetrievals);

            // On a non-terminal step the load is only queued, so the list stored in List is not
            // yet populated.
            if (executionPlanContext.IsTerminal)
            {
                try
                {
                    executionPlanContext.Context.ClientContext.ExecuteQuery();
                }
                catch (ServerException)
                {
                    // Any ServerException is swallowed only when IgnoreMissingList is set; List is
                    // then cleared and null returned, otherwise the exception is rethrown.
                    if (ignoreMissingList)
                    {
                        input.List = null;
                        return null;
                    }

                    throw;
                }
            }

            input.List = list;
            return list;
        }
        #endregion

        #region [ GetListByIdForFormUrls ]
        /// <summary>
        /// Uses the class's own Context rather than a plan context, and leaves the not-found
        /// handling to LoadListForFormUrls through the flag.
        /// </summary>
        public SP.List GetListByIdForFormUrls(Guid listId, bool returnNullIfNotExists)
        {
            SP.List list = Context.ClientContext.Web.Lists.GetById(listId);
            return LoadListForFormUrls(list, returnNullIfNotExists);
        }
        #endregion

        #region [ GetLists(IQueryable<List>) ]
        public SP.List[] GetLists(IQueryable<SP.List> query)
        {
            // The cast selects the overload that takes a field list, passing none.
            return GetLists(query, (IList<QueryField>)null);
        }
        #endregion
    }
}
