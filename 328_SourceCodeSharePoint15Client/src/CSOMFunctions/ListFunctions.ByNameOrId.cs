namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
    using SourceCode.SharePoint15.Client.Objects;
    using SourceCode.SharePoint15.Client.Shared;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    public partial class ListFunctions : ListBaseFunctions, IListFunctions
    {
        /// <summary>
        /// Returns the SharePoint list instance with specified name.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The execution planning execution context.</param>
        /// <returns>A SharePoint list instance with specified name</returns>
        public List GetListByName(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic pd = clientExecutionPlanContext.PlanData;

            string listName = pd.ListName;
            // When true, a missing list gives a null result instead of an error. This covers both
            // the ServerException path and the case-insensitive rerun.
            bool folderFlag = pd.IgnoreMissingList;

            Expression<Func<List, object>>[] retrievals = pd.ListRetrievals;
            // Matches on RootFolder.Name, which is the list's URL segment, not its title. Include
            // limits the loaded properties to the requested retrievals.
            var spLists = clientExecutionPlanContext.Context.ClientContext.Web.Lists.Include(retrievals)
                .Where(spList => spList.RootFolder.Name == listName);

            IEnumerable<List> lists = clientExecutionPlanContext.Context.ClientContext.LoadQuery(spLists);

            List list = null;

            // The query is only queued here. ExecuteQuery runs only on the terminal plan step, so
            // on an earlier step the returned list is unloaded and still goes into pd.List for
            // later steps.
            if (clientExecutionPlanContext.IsTerminal)
            {
                try
                {
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                    // Materializes the LoadQuery result once so that Count and FirstOrDefault do
                    // not enumerate it twice.
                    var listEntries = lists as IList<List> ?? lists.ToList();

                    if (listEntries.Count == 0)
                    {
                        // Runs only when the exact-name query matched nothing. It reloads every
                        // list in the web and filters them here through CsomFilters, so a name
                        // that differs only in letter case can still be found.
                        if (pd.ForceCaseSensitivityRerun)
                        {
                            clientExecutionPlanContext.Context.ClientContext.Load(clientExecutionPlanContext.Context.ClientContext.Web.Lists);

                            var query = clientExecutionPlanContext.Context.ClientContext.Web.Lists.Include(retrievals);

                            IEnumerable<List> caseCorrectedLists = clientExecutionPlanContext.Context.ClientContext.LoadQuery(query);
                            clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();

                            var csomFilters = new CsomFilters();

                            var filters = new List<QueryField>
                                              {
                                                  new QueryField
                                                      {
                                                          PropertyName = "Name",
                                                          PropertyValue = listName
                                                      }
                                              };
                            var filteredLists = csomFilters.FilterLists(caseCorrectedLists, filters, null, null);
                            var filteredList = filteredLists as IList<List> ?? filteredLists.ToList();
                            // With no match and IgnoreMissingList false, a missing list raises the
                            // resource error. With the flag set, FirstOrDefault below yields null.
                            if (!filteredList.Any() && !folderFlag)
                            {
                                throw new System.Exception(Properties.Resources.error_ListNotFound);
                            }
                            
                            list = filteredList.FirstOrDefault();
                        }
                    }
                    else
                    {
                        list = listEntries.FirstOrDefault();
                    }
                }
                catch (ServerException)
                {
                    // A server-side failure, such as a list that does not exist, is swallowed only
                    // when IgnoreMissingList is set. The plan data is cleared so that later steps
                    // see no list.
                    if (folderFlag)
                    {
                        pd.List = null;
                        return null;
                    }
                    throw;
                }
            }

            // Without a match and without ForceCaseSensitivityRerun, list stays null and is stored
            // as such, and no error is raised.
            pd.List = list;

            return list;
        }

        public List GetListById(Guid listId)
        {
            // Defaults to raising an error instead of returning null when the list does not exist.
            return GetListById(listId, false);
        }

        public List GetListById(Guid listId, bool returnNullIfNotExists)
        {
            // We can't get the list by title for 2 reasons. 1) CSOM doesn't provide anyway to do this, and 2) the user may want to get a list title supporting "/" characters.
            List list = this.Context.ClientContext.Web.Lists.GetById(listId);

            return LoadList(list, returnNullIfNotExists, new Expression<Func<List, object>>[] { });
        }

        public List GetListById(Guid listId, bool returnNullIfNotExists, params Expression<Func<List, object>>[] retrievals)
        {
            // We can't get the list by title for 2 reasons. 1) CSOM doesn't provide anyway to do this, and 2) the user may want to get a list title supporting "/" characters.
            List list = this.Context.ClientContext.Web.Lists.GetById(listId);

            // A null or empty retrievals array falls back to an explicit empty array, so LoadList
            // always receives a non-null array.
            return retrievals?.Any() == true ? LoadList(list, returnNullIfNotExists, retrievals) : LoadList(list, returnNullIfNotExists, new Expression<Func<List, object>>[] { });
        }

        public List GetListById(Context context, Guid listId, bool returnNullIfNotExists, params Expression<Func<List, object>>[] retrievals)
        {
            // We can't get the list by title for 2 reasons. 1) CSOM doesn't provide anyway to do this, and 2) the user may want to get a list title supporting "/" characters.
            List list = context.ClientContext.Web.Lists.GetById(listId);

            return retrievals?.Any() == true ? LoadList(context, list, returnNullIfNotExists, retrievals) : LoadList(context, list, returnNullIfNotExists, new Expression<Func<List, object>>[] { });
        }

        /// <summary>
        /// Returns the SharePoint list instance with specified guid.
        /// </summary>
        /// <param name="executionPlanContext">The execution planning execution context.</param>
        /// <returns>A SharePoint list instance with specified guid</returns>
        public List GetListById(IClientExecutionPlanContext executionPlanContext)
        {
            dynamic pd = executionPlanContext.PlanData;

            Guid listId = pd.ListId;
            bool folderFlag = pd.IgnoreMissingList;

            // We can't get the list by title for 2 reasons. 1) CSOM doesn't provide anyway to do this, and 2) the user may want to get a list title supporting "/" characters.
            Expression<Func<List, object>>[] retrievals = pd.ListRetrievals;
            List list = executionPlanContext.Context.ClientContext.Web.Lists.GetById(listId);
            // GetById does not check that the list exists. A bad identifier only surfaces as a
            // ServerException when ExecuteQuery runs.
            executionPlanContext.Context.ClientContext.Load(list, retrievals);

            // On a non-terminal step the list proxy is returned unexecuted, and its properties
            // cannot be read until the context executes.
            if (executionPlanContext.IsTerminal)
            {
                try
                {
                    executionPlanContext.Context.ClientContext.ExecuteQuery();
                }
                catch (ServerException)
                {
                    if (folderFlag)
                    {
                        pd.List = null;
                        return null;
                    }
                    throw;
                }
            }

            pd.List = list;

            return list;
        }
    }
}
