using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Objects;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    /// <summary>
    /// Client Side Object Model functions/actions for SharePoint Lists.
    /// </summary>
    public partial class ListFunctions : ListBaseFunctions, IListFunctions
    {
        /// <summary>
        /// Updates column properties for SharePoint lists.
        /// </summary>
        /// <param name="clientExecutionPlanContext">Function Environment Object (FEO)</param>
        /// <returns>No items returned.</returns>
        public void UpdateListColumn(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Plan data is dynamic, so a missing or mistyped member fails only at run time, as a
            // binder exception.
            dynamic planData = clientExecutionPlanContext.PlanData;

            List spList = planData.List;
            string columnName = planData.ColumnName;
            Dictionary<string, string> columnProps = planData.ColumnProps as Dictionary<string, string>;

            if (spList == null)
            {
                throw new ArgumentNullException(Properties.Resources.error_ListNotFound);
            }

            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentException(Properties.Resources.error_ArgumentException_Default, "columnName");
            }

            // An empty or missing property map does nothing: no field is loaded, no update is
            // queued and no query runs, even when this is the terminal function.
            if ((columnProps != null) && (columnProps.Any()))
            {
                Field spField = spList.Fields.GetByInternalNameOrTitle(columnName);
                clientExecutionPlanContext.Context.ClientContext.Load(spField);

                // Flag to track whether at least one attempt to update the column was successfully executed.
                bool isValidUpdate = false;

                // The field lookup and every update are batched into one server round trip; the
                // scope lets a server-side failure, such as an unknown column name, be handled
                // inside that batch instead of surfacing from ExecuteQuery.
                ExceptionHandlingScope excHandling = new ExceptionHandlingScope(clientExecutionPlanContext.Context.ClientContext);
                using (excHandling.StartScope())
                {
                    using (excHandling.StartTry())
                    {
                        foreach (KeyValuePair<string, string> prop in columnProps)
                        {
                            // Keys match case-insensitively, so "title" and "Title" both set the
                            // title; unknown keys are skipped without error.
                            switch (prop.Key.ToUpperInvariant())
                            {
                                #region TITLE

                                case "TITLE":
                                    {
                                        spField.Title = prop.Value;
                                        isValidUpdate = true;
                                        break;
                                    }

                                #endregion TITLE

                                #region DESCRIPTION

                                case "DESCRIPTION":
                                    {
                                        spField.Description = prop.Value;
                                        isValidUpdate = true;
                                        break;
                                    }

                                #endregion DESCRIPTION

                                #region REQUIRED

                                case "REQUIRED":
                                    {
                                        bool isRequired;
                                        // Only "true" or "false" in any casing parse; anything
                                        // else leaves Required unchanged rather than failing the
                                        // whole update.
                                        if (bool.TryParse(prop.Value, out isRequired))
                                        {
                                            spField.Required = isRequired;
                                            isValidUpdate = true;
                                        }
                                        break;
                                    }

                                #endregion REQUIRED

                                #region ENFORCEUNIQUEVALUES

                                case "ENFORCEUNIQUEVALUES":
                                    {
                                        bool isEnforceUnique;
                                        if (bool.TryParse(prop.Value, out isEnforceUnique))
                                        {
                                            spField.EnforceUniqueValues = isEnforceUnique;
                                            isValidUpdate = true;
                                        }
                                        break;
                                    }


                                #endregion ENFORCEUNIQUEVALUES

                                #region DEFAULTVALUE

                                case "DEFAULTVALUE":
                                    {
                                        spField.DefaultValue = prop.Value;
                                        isValidUpdate = true;
                                        break;
                                    }

                                    #endregion DEFAULTVALUE
                            }

                            // The flag is never reset, so once one property has been applied,
                            // Update is queued again for every later entry, including unrecognised
                            // keys and values that failed to parse.
                            if (isValidUpdate)
                            {
                                spField.Update();
                            }
                        }
                    }

                    using (excHandling.StartCatch())
                    {
                        // Placeholder for a catch statement.
                    }
                }

                // Execute the query if this is the terminating function.
                if (clientExecutionPlanContext.IsTerminal)
                {
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                    if (excHandling.HasException)
                    {
                        throw new InvalidOperationException(excHandling.ErrorMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a SharePoint List by List ID. This function checks the site collection and web hierarchy from the current, top-level web until the collection root for the SharePoint List.
        /// </summary>
        /// <param name="clientExecutionPlanContext">Function Environment Object (FEO)</param>
        /// <returns>Returns a SharePoint <see cref="Microsoft.SharePoint.Client.List">List</see>.</returns>
        public List GetLookupListById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            Guid listId = planData.ListId;
            string rootWebUrl = planData.RootWebUrl;
            this.Context = clientExecutionPlanContext.Context;
            Expression<Func<List, object>>[] listRetrievals = planData.ListRetrievals;

            Context context;
            List spList = GetLookupListById(rootWebUrl, listId, listRetrievals, out context);
            // The found list and its base type are written back to the plan data for later
            // functions, and the caller's context is replaced with the one the list was found
            // under.
            planData.List = spList;
            // A list found nowhere comes back as null, so this read throws a null reference
            // exception instead of reporting that the list was missing.
            planData.ListBaseType = spList.BaseType;

            clientExecutionPlanContext.Context = context;
            return spList;
        }

        /// <summary>
        /// Gets a SharePoint List by List ID. This function checks the site collection and web hierarchy from the current, top-level web until the collection root for the SharePoint List.
        /// </summary>
        /// <param name="rootWebUrl">Root web to start the search.</param>
        /// <param name="listId">ID of the List to search for in memory.</param>
        /// <param name="listRetrievals">An array of expressions retrieving certain List properties. Updates the List if its not in memory.</param>
        /// <param name="context">The context with which the list can be retrieved</param>
        /// <returns>Returns a SharePoint <see cref="Microsoft.SharePoint.Client.List">List</see>.</returns>
        public List GetLookupListById(string rootWebUrl, Guid listId, Expression<Func<List, object>>[] listRetrievals, out Context context)
        {
            context = this.Context;
            List spList = this.GetListById(listId, true, listRetrievals);
            if (spList != null)
            {
                return spList;
            }

            // The current site URL is captured before the context is replaced, because the walk
            // below needs the path between the root and this site.
            Uri targetUri = new Uri(context.SiteUrl);

            context = new Context(rootWebUrl, context);
            spList = this.GetListById(context, listId, true, listRetrievals);
            if (spList != null)
            {
                return spList;
            }

            string checkUrl = rootWebUrl;
            string[] targetUrls = targetUri.ToString().Substring(checkUrl.Length).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string path in targetUrls)
            {
                // Each pass adds one segment, so the search moves from the root toward the current
                // site, one level deeper each time.
                checkUrl = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", checkUrl.Trim(new char[] { '/' }), path.Trim(new char[] { '/' }));

                // The current site was already searched first, so the walk stops on reaching it
                // instead of querying it twice.
                if (checkUrl.Equals(this.Context.SiteUrl, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                // Each new context is built from the previous one, so the context handed back
                // belongs to the site where the list was found.
                context = new Context(checkUrl, context);
                spList = this.GetListById(context, listId, true, listRetrievals);
                if (spList != null)
                {
                    return spList;
                }
            }

            return null;
        }
    }
}
