/*
 * Updates and deletes SharePoint lists through the client object model, and looks up lists and
 * choice-field metadata. UpdateListByField and DeleteList take their target list from the plan
 * context's dynamic PlanData and queue the change on the shared ClientContext. They call
 * ExecuteQuery only when the context is terminal; otherwise the request stays pending on the
 * ClientContext. UpdateListByField also writes the list back into PlanData. The GetListByTitle
 * overloads build a list reference by title and hand it to LoadList or LoadListForFormUrls, while
 * GetListFieldMetaData runs its query at once to fetch choice values.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListFunctions : ListBaseFunctions, IListFunctions
    {
        public List UpdateListByField(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // PlanData is dynamic, so List, ListUpdateFields and ListRetrievals are bound at run
            // time, and a missing member or mismatched type fails only then.
            dynamic planData = clientExecutionPlanContext.PlanData;
            List oList = planData.List;
            List<QueryField> list_QueryFields = planData.ListUpdateFields;
            // With no update fields, nothing is loaded, updated or executed, and the list from
            // PlanData, which may be null, is returned as is.
            if (list_QueryFields != null && list_QueryFields.Any())
            {
                if (oList == null)
                {
                    throw new ArgumentNullException(Resources.error_ListNotFound);
                }
                Expression<Func<List, object>>[] listRetrievals = planData.ListRetrievals;
                foreach (var field in list_QueryFields)
                {
                    // Fields with a null value are skipped, so a property cannot be cleared to
                    // null. An empty string still sets Title or Description.
                    if (field.PropertyValue != null)
                    {
                        string propertyValue = field.PropertyValue.ToString();
                        // Names are matched case-insensitively, and unrecognised names hit the
                        // default branch and are ignored. For example, "EnableVersioning" with
                        // "True" turns versioning on.
                        switch (field.PropertyName.ToLowerInvariant())
                        {
                            case "title":
                                oList.Title = propertyValue;
                                break;
                            case "description":
                                oList.Description = propertyValue;
                                break;
                            case "contenttypesenabled":
                                // bool.TryParse accepts only true or false, in any letter case. A
                                // value such as "yes" or "1" fails the parse and leaves the
                                // property unchanged without any error. The same applies to every
                                // boolean case below.
                                if (bool.TryParse(propertyValue, out bool contentTypesEnabled))
                                {
                                    oList.ContentTypesEnabled = contentTypesEnabled;
                                }
                                break;
                            case "enableattachments":
                                if (bool.TryParse(propertyValue, out bool enableAttachments))
                                {
                                    oList.EnableAttachments = enableAttachments;
                                }
                                break;
                            case "enablefoldercreation":
                                if (bool.TryParse(propertyValue, out bool enableFolderCreation))
                                {
                                    oList.EnableFolderCreation = enableFolderCreation;
                                }
                                break;
                            case "enableminorversions":
                                if (bool.TryParse(propertyValue, out bool enableMinorVersions))
                                {
                                    oList.EnableMinorVersions = enableMinorVersions;
                                }
                                break;
                            case "enablemoderation":
                                if (bool.TryParse(propertyValue, out bool enableModeration))
                                {
                                    oList.EnableModeration = enableModeration;
                                }
                                break;
                            case "enableversioning":
                                if (bool.TryParse(propertyValue, out bool enableVersioning))
                                {
                                    oList.EnableVersioning = enableVersioning;
                                }
                                break;
                            case "forcecheckout":
                                if (bool.TryParse(propertyValue, out bool forceCheckout))
                                {
                                    oList.ForceCheckout = forceCheckout;
                                }
                                break;
                            case "hidden":
                                if (bool.TryParse(propertyValue, out bool hidden))
                                {
                                    oList.Hidden = hidden;
                                }
                                break;
                            case "nocrawl":
                                if (bool.TryParse(propertyValue, out bool noCrawl))
                                {
                                    oList.NoCrawl = noCrawl;
                                }
                                break;
                            case "onquicklaunch":
                                if (bool.TryParse(propertyValue, out bool onquicklaunch))
                                {
                                    oList.OnQuickLaunch = onquicklaunch;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Queues a load of the requested list properties, so they are filled in once
                // ExecuteQuery runs with the update.
                clientExecutionPlanContext.Context.ClientContext.Load(oList, listRetrievals);

                // Update only queues the changed properties; the server sees them when
                // ExecuteQuery is called, here or by a later terminal step.
                oList.Update();

                if (clientExecutionPlanContext.IsTerminal)
                {
                    clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
                }

                // Storing the list back lets later plan steps work on the same client object and
                // its pending changes.
                planData.List = oList;
            }
            return oList;
        }

        public void DeleteList(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            List oList = planData.List;
            if (oList != null)
            {
                /// Delete List without going to the Recycle Bin.
                oList.DeleteObject();

                // As with updates, a non-terminal context only queues the deletion. A null list
                // makes the method do nothing.
                if (clientExecutionPlanContext.IsTerminal) clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }
        }

        public static Field GetField(List list, string titleOrInternalName)
        {
            // Static pass-through so callers without an instance can resolve a field by title or
            // internal name.
            return GetFieldByTitleOrInternalName(list, titleOrInternalName);
        }

        /// <summary>
        /// Gets the Metadata from a list based on the type within it's choices.
        /// </summary>
        /// <param name="list">The List from which to get the metadata.</param>
        /// <param name="titleOrInternalName">The Title or Internalname of the field that is to return the metadata from.</param>
        public FieldMultiChoice GetListFieldMetaData(List list, string titleOrInternalName)
        {
            Field field = GetField(list, titleOrInternalName);
            // Only the multi-choice, choice and outcome-choice kinds are handled; any other kind
            // returns null without a server round trip.
            switch (field.FieldTypeKind)
            {
                case FieldType.MultiChoice:
                    // CastTo gives a typed view of the same field so Choices can be requested.
                    // ExecuteQuery runs immediately and also sends any other requests already
                    // queued on this context.
                    FieldMultiChoice fieldMultiChoise = Context.ClientContext.CastTo<FieldMultiChoice>(field);
                    Context.ClientContext.Load(fieldMultiChoise, fmc => fmc.Choices);
                    Context.ClientContext.ExecuteQuery();
                    return fieldMultiChoise as FieldMultiChoice;
                case FieldType.Choice:
                // Choice and OutcomeChoice are both read through FieldChoice.
                case FieldType.OutcomeChoice:
                    FieldChoice fieldChoise = Context.ClientContext.CastTo<FieldChoice>(field);
                    Context.ClientContext.Load(fieldChoise, fc => fc.Choices);
                    Context.ClientContext.ExecuteQuery();
                    return fieldChoise;
            }
            return null;
        }

        public List GetListByTitle(string listTitle, params Expression<Func<List, object>>[] retrievals)
        {
            // A params array is empty when no expressions are passed, so that case falls back to
            // the overload that loads without retrievals.
            if (retrievals != null && retrievals.Any())
            {
                return GetListByTitle(listTitle, false, retrievals);
            }

            return GetListByTitle(listTitle, false);
        }

        public List GetListByTitle(string listTitle, bool returnNullIfNotExists)
        {
            // GetByTitle only builds a client-side reference. Whether the list exists is not known
            // until it is loaded, which LoadList handles according to returnNullIfNotExists.
            var list = Context.ClientContext.Web.Lists.GetByTitle(listTitle);

            return LoadList(list, returnNullIfNotExists);
        }

        public List GetListByTitle(string listTitle, bool returnNullIfNotExists, params Expression<Func<List, object>>[] retrievals)
        {
            var list = Context.ClientContext.Web.Lists.GetByTitle(listTitle);
            // A null or empty retrievals array is treated the same as no retrievals.
            if (retrievals != null && retrievals.Any())
            {
                return LoadList(list, returnNullIfNotExists, retrievals);
            }

            return LoadList(list, returnNullIfNotExists);
        }

        public List GetListByTitleForFormUrls(string listTitle, bool returnNullIfNotExists)
        {
            var list = Context.ClientContext.Web.Lists.GetByTitle(listTitle);
            // Same lookup as GetListByTitle, but the loading is delegated to LoadListForFormUrls
            // instead of LoadList.
            return LoadListForFormUrls(list, returnNullIfNotExists);
        }
    }
}
