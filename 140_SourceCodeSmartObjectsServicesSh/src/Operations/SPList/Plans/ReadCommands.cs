/*
 * Builds SharePoint read commands for an execution plan. Most factories write their arguments into
 * the context's shared dynamic PlanData and then wrap a CSOM or REST function in an
 * SPClientCommand, which runs later against that same context. Several factories fill
 * ListRetrievals, IgnoreMissingList or RootWebUrl only when they are absent, so values set earlier
 * in the plan win. List field reads go through a process-wide cache keyed by list id: a command
 * either filters the cached fields or reads the list over REST, builds K2 fields from it, caches
 * the unfiltered set and filters it. The by-id REST command can also register a cloned snapshot of
 * PlanData in a command chain.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.CSOMFunctions.Bases;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SharePoint15.Client.Shared.REST;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Dynamic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.K2Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Builders.K2Field;
using Microsoft.SharePoint.Client;
using RESTListFunctions = SourceCode.SharePoint15.Client.RESTFunctions.ListFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    public static class ReadCommands
    {
        #region Fields

        /// <summary>
        /// There is one instance for the whole process, shared by every plan and thread. Entries
        /// are keyed by list id alone and are never removed, only overwritten by a later refresh.
        /// </summary>
        private static readonly ListFieldCache _listFieldCache = new ListFieldCache();

        #endregion

        #region Methods

        /// <summary>
        /// Fills plan data first and builds the list query at once from the context, so
        /// GetListsQuery sees the values just assigned. GetLists itself runs only when the returned
        /// command executes. IncludeCollections is always reset to false here.
        /// </summary>
        public static SPClientCommand GetListsCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            IList<QueryField> queryFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            var listFunctions = new ListFunctions();

            planData.IncludeCollections = false;
            planData.QueryFields = queryFields;
            // The web's list collection from the current client context, not any foreign context
            // held in plan data.
            planData.ListCollection = clientExecutionPlanContext.Context.ClientContext.Web.Lists;
            planData.ListQuery = listFunctions.GetListsQuery(clientExecutionPlanContext);
            var getListsDelegate = new RunResultQuery<IEnumerable<List>>(listFunctions.GetLists);

            return new SPClientCommand(isTerminal, getListsDelegate, clientExecutionPlanContext);
        }

        /// <summary>
        /// ListId and IgnoreMissingList overwrite any earlier values in plan data. ListRetrievals
        /// is only defaulted, so a caller that needs more list properties must set them before
        /// calling.
        /// </summary>
        public static SPClientCommand GetListByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            Guid listId, bool ignoreMissingList = false, bool isTerminal = false)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ListId = listId;
            planData.IgnoreMissingList = ignoreMissingList;
            // Plans set ListRetrievals before queuing the list; the minimal set serves the others.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                planData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();

            return new SPClientCommand(isTerminal, new RunResultQuery<List>(new ListFunctions().GetListById), clientExecutionPlanContext);
        }

        /// <summary>
        /// Same pattern as the by-id variant, keyed by title instead. A title and an id from
        /// earlier commands can both remain in plan data.
        /// </summary>
        public static SPClientCommand GetListByTitleCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            string listTitle, bool ignoreMissingList = false, bool isTerminal = false)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ListTitle = listTitle;
            planData.IgnoreMissingList = ignoreMissingList;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                planData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();

            return new SPClientCommand(isTerminal, new RunResultQuery<List>(new ListFunctions().GetListByTitle), clientExecutionPlanContext);
        }

        /// <summary>
        /// Stores the foreign context and title beside the current context's data.
        /// IgnoreMissingList is only defaulted to false, so a true value set earlier by another
        /// command stays in force.
        /// </summary>
        public static SPClientCommand GetListForForeignContextByTitleCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            Context foreignContext, string foreignListTitle, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ForeignContext = foreignContext;
            planData.ForeignListTitle = foreignListTitle;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("IgnoreMissingList"))
                planData.IgnoreMissingList = false;

            return new SPClientCommand(isTerminal, new RunResultQuery<List>(new ListFunctions().GetListByTitleForForeignContext), clientExecutionPlanContext);
        }

        /// <summary>
        /// Defaults RootWebUrl to the context's site URL and ListRetrievals to the lookup set, but
        /// only where these are absent. The command is always non-terminal, since no isTerminal
        /// argument is taken.
        /// </summary>
        public static SPClientCommand GetLookupListByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, Guid listId)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ListId = listId;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("RootWebUrl"))
                planData.RootWebUrl = clientExecutionPlanContext.Context.SiteUrl;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                planData.ListRetrievals = PropertyRetrievals.GetLookupListRetrievals();

            return new SPClientCommand(false, new RunResultQuery<List>(new ListFunctions().GetLookupListById), clientExecutionPlanContext);
        }

        /// <summary>
        /// Sets only ListId. Any IgnoreMissingList or ListRetrievals left in plan data by earlier
        /// commands is left as it is.
        /// </summary>
        public static SPClientCommand CheckListExistsByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            Guid listId, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.ListId = listId;

            return new SPClientCommand(isTerminal, new RunResultQuery<bool>(new ListFunctions().CheckExistById), clientExecutionPlanContext);
        }

        /// <summary>
        /// The delegate's result is a string rather than a List object, and the property selection
        /// comes from selectFields as given.
        /// </summary>
        public static SPClientCommand GetListWithSpecifiedPropertiesCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            string idOrTitleProperty, string idOrTitlePropertyValue, List<string> selectFields, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.IdOrTitleProperty = idOrTitleProperty;
            planData.IdOrTitlePropertyValue = idOrTitlePropertyValue;
            planData.SelectFields = selectFields;

            return new SPClientCommand(isTerminal, new RunResultQuery<string>(new ListFunctions().GetListProperties), clientExecutionPlanContext);
        }

        /// <summary>
        /// Only the content type id is stored. The list the delegate works against is not set here,
        /// so it comes from the context as it already stands.
        /// </summary>
        public static SPClientCommand GetListContentTypeByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            string contentTypeId, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.ContentTypeId = contentTypeId;

            return new SPClientCommand(isTerminal, new RunResultQuery<ContentType>(new ContentTypeFunctions().GetListContentTypeById), clientExecutionPlanContext);
        }

        public static SPClientCommand GetListContentTypeByNameComand(ClientExecutionPlanContext clientExecutionPlanContext,
            string contentTypeName, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.ContentTypeName = contentTypeName;

            return new SPClientCommand(isTerminal, new RunResultQuery<ContentType>(new ContentTypeFunctions().GetListContentTypeByName), clientExecutionPlanContext);
        }

        /// <summary>
        /// Adds nothing to plan data; the delegate works from the context exactly as earlier
        /// commands left it.
        /// </summary>
        public static SPClientCommand GetListDefaultContentTypeCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            return new SPClientCommand(isTerminal, new RunResultQuery<ContentType>(new ContentTypeFunctions().GetListDefaultContentType), clientExecutionPlanContext);
        }

        /// <summary>
        /// Passes a null list context, so a chained snapshot made by the full overload gets no
        /// ListContext entry.
        /// </summary>
        public static SPClientCommand GetListByIdCommandREST(ClientExecutionPlanContext clientExecutionPlanContext,
            Guid listId, IList<string> selectFields, IList<string> expandFields)
        {
            return GetListByIdCommandREST(clientExecutionPlanContext, null, listId, selectFields, expandFields);
        }

        public static SPClientCommand GetListByIdCommandREST(ClientExecutionPlanContext clientExecutionPlanContext,
            Context listContext, Guid listId, IList<string> selectFields, IList<string> expandFields)
        {
            // Validation runs before any plan data is written, so a null or empty selection leaves
            // the plan untouched.
            if (selectFields == null || !selectFields.Any())
                throw new ArgumentException("selectFields");

            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ListId = listId;
            planData.ListSelectFields = selectFields;
            planData.ListExpandFields = expandFields;

            var listFunctions = new RESTListFunctions();
            var getListByIdCommandPlan = new RunResultQuery<string>(listFunctions.GetListById);
            // The REST command is always built as terminal; no isTerminal argument is taken.
            var getListByIdCommand = new SPClientCommand(true, getListByIdCommandPlan, clientExecutionPlanContext);

            // When the plan is chained, ChainPosition and the chain itself must already be in plan
            // data. The clone freezes ListId and the select and expand lists as they are now, so
            // later commands that overwrite these shared keys do not change the chained entry.
            if (clientExecutionPlanContext.PropertyExistsInPlanData(ListPropertyNames.IsChained))
            {
                int chainPosition = planData.ChainPosition;
                SPClientCommandChain chain = planData.GetListByIdCommandRESTChain;

                dynamic clonedPlanData = ExpandoExtensions.Clone(planData);

                // Only the snapshot gets the list context, so the shared plan data keeps whatever
                // ListContext it had.
                if (listContext != null)
                {
                    clonedPlanData.ListContext = listContext;
                }

                chain.ChainedCommands.Add(chainPosition, clonedPlanData);
            }

            return getListByIdCommand;
        }

        /// <summary>
        /// Unlike the by-id variant, this one has no chaining step and no list context. The command
        /// it builds is always terminal.
        /// </summary>
        public static SPClientCommand GetListByTitleCommandREST(ClientExecutionPlanContext clientExecutionPlanContext,
            string listTitle, IList<string> selectFields, IList<string> expandFields)
        {
            if (selectFields == null || !selectFields.Any())
                throw new ArgumentException("selctFields");

            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ListTitle = listTitle;
            planData.ListSelectFields = selectFields;
            planData.ListExpandFields = expandFields;

            var listFunctions = new RESTListFunctions();
            var getListByTitleCommandPlan = new RunResultQuery<string>(listFunctions.GetListByTitle);

            return new SPClientCommand(true, getListByTitleCommandPlan, clientExecutionPlanContext);
        }

        /// <summary>
        /// All filter values are written to plan data before the cache check. Both paths read them
        /// from there when the command runs, not when it is built.
        /// </summary>
        public static SPClientCommand GetListFieldsByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            Guid listId, bool rebuildListFieldCache, string fieldTypeAsString, string fieldInternalName,
            string fieldTitle, string contentTypeId, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ListId = listId;
            planData.RebuildListFieldCache = rebuildListFieldCache;
            planData.FieldTypeAsString = fieldTypeAsString;
            planData.FieldTitle = fieldTitle;
            planData.FieldInternalName = fieldInternalName;
            planData.ContentTypeId = contentTypeId;

            // The cache is keyed by list id only and holds the unfiltered field set, so requests
            // naming a content type always read fresh. Set rebuildListFieldCache to force a fresh
            // REST read.
            if (!rebuildListFieldCache && string.IsNullOrWhiteSpace(contentTypeId) && _listFieldCache.ContainsEntry(listId))
            {
                // The lambda ignores its context argument and reads the filter values from the
                // captured planData when it runs. If another command overwrites FieldInternalName,
                // FieldTitle or FieldTypeAsString before execution, the newer values are used.
                var getCachedFieldDelegate = new RunResultQuery<IEnumerable<IK2Field>>(fieldsCache =>
                {
                    var fields = _listFieldCache.GetListFieldsFromCache(listId).ToList();

                    string internalName = planData.FieldInternalName;
                    string fieldTitle1 = planData.FieldTitle;
                    string fieldTypeAsString1 = planData.FieldTypeAsString;

                    return fields.FilterOnProperties(internalName, fieldTitle1, fieldTypeAsString1);
                });

                // The cached path always builds a terminal command, whatever isTerminal was
                // passed.
                var getFieldNamesCommand = new SPClientCommand(true, getCachedFieldDelegate, clientExecutionPlanContext);
                return getFieldNamesCommand;
            }

            // The refresh path requires a List entry in plan data, because the ListFields
            // constructor throws without it. The REST read it triggers also replaces the cache
            // entry for this list when no content type is named.
            var refreshListFieldsDelegate =
                new RunResultQuery<IEnumerable<IK2Field>>(_listFieldCache.RefreshListFields);

            return new SPClientCommand(isTerminal, refreshListFieldsDelegate, clientExecutionPlanContext);
        }

        public static SPClientCommand GetListFieldByTitleOrInternalNameCommand(
            ClientExecutionPlanContext clientExecutionPlanContext, string fieldInternalNameOrTitle, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.FieldInternalNameOrTitle = fieldInternalNameOrTitle;

            var getListFieldByTitleOrInternalNameCommandPlan =
                new RunResultQuery<Microsoft.SharePoint.Client.Field>(
                    new ListFunctions().GetFieldByTitleOrInternalName);
            var getListFieldByTitleOrInternalNameCommand = new SPClientCommand(isTerminal,
                getListFieldByTitleOrInternalNameCommandPlan, clientExecutionPlanContext);

            return getListFieldByTitleOrInternalNameCommand;
        }

        /// <summary>
        /// CreateViewFields is forced to true on each call, overwriting any earlier value in plan
        /// data.
        /// </summary>
        public static SPClientCommand GetListViewFieldsByViewTitleCommand(
            ClientExecutionPlanContext clientExecutionPlanContext, string viewTitle, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ViewTitle = viewTitle;

            var listFunctions = new ListFunctions();

            planData.CreateViewFields = true;

            var getListViewFields = new RunResultQuery<ViewFieldCollection>(listFunctions.GetListViewFields);

            return new SPClientCommand(isTerminal, getListViewFields, clientExecutionPlanContext);
        }

        #endregion

        #region Classes

        /// <summary>
        /// Cached sets are the fully built K2 fields, after the configuration and hidden-field
        /// filtering done in GetListFields. A later change to those configuration flags is not
        /// reflected until a refresh.
        /// </summary>
        private class ListFieldCache
        {
            #region Fields

            private readonly ConcurrentDictionary<Guid, IList<IK2Field>> _cache =
                new ConcurrentDictionary<Guid, IList<IK2Field>>();

            #endregion

            #region Methods

            /// <summary>
            /// The context passed in must be a ClientExecutionPlanContext, because ListFields casts
            /// it. Filtering by name, title and type happens after caching, so the cache always
            /// holds the full set.
            /// </summary>
            public IEnumerable<IK2Field> RefreshListFields(IClientExecutionPlanContext executionPlanContext)
            {
                dynamic planData = executionPlanContext.PlanData;
                Guid listId = planData.ListId;

                var listFieldsHelper = new ListFields(executionPlanContext);
                var fields = listFieldsHelper.GetListFields(listId).ToList();
                // The full, unfiltered field set is cached so later cached calls can filter by
                // different name, title or type; it overwrites any earlier entry for this list.
                // Content-type-filtered sets are not cached.
                string contentTypeId = planData.ContentTypeId;
                if (string.IsNullOrWhiteSpace(contentTypeId))
                    _cache[listId] = fields;

                string fieldInternalName = planData.FieldInternalName;
                string fieldTitle = planData.FieldTitle;
                string fieldTypeAsString = planData.FieldTypeAsString;

                return fields.FilterOnProperties(fieldInternalName, fieldTitle, fieldTypeAsString);
            }

            /// <summary>
            /// A true result here lets the next read skip REST. Since entries are never removed,
            /// once a list is cached it stays cached until the process ends or a refresh overwrites
            /// it.
            /// </summary>
            public bool ContainsEntry(Guid listId)
            {
                return _cache.ContainsKey(listId);
            }

            public IEnumerable<IK2Field> GetListFieldsFromCache(Guid listId)
            {
                // Returns null for an unknown id. The only caller checks ContainsEntry first, and
                // entries are never removed.
                if (!_cache.TryGetValue(listId, out var fields))
                    return null;

                return fields;
            }

            #endregion

            #region Classes

            /// <summary>
            /// Turns one REST read of a list into the K2 field set, optionally restricted to one
            /// content type.
            /// </summary>
            private class ListFields
            {
                #region Fields

                private readonly ClientExecutionPlanContext _clientExecutionPlanContext;

                #endregion

                #region Constructors

                public ListFields(IClientExecutionPlanContext clientExecutionPlanContext)
                {
                    // A hard cast, so any other IClientExecutionPlanContext implementation throws
                    // here. The List check is a precondition only; GetListFields reads the list
                    // again over REST rather than using that entry.
                    _clientExecutionPlanContext = (ClientExecutionPlanContext) clientExecutionPlanContext;

                    if (!_clientExecutionPlanContext.PropertyExistsInPlanData("List"))
                        throw new ArgumentException("List");
                }

                #endregion

                #region Methods

                public IEnumerable<IK2Field> GetListFields(Guid listId)
                {
                    K2List k2List = null;
                    // Runs the REST call on a pool thread and blocks until it ends; any exception,
                    // including WebException, surfaces as an AggregateException from WaitAll.
                    Task.WaitAll(Task.Factory.StartNew(() =>
                    {
                        k2List = GetListFieldsREST(listId) as K2List;
                    }));

                    // Either every list field or the fields of matching content types. Several
                    // content types with the same id would each add their fields, so duplicates
                    // are possible.
                    var contentTypeFields = new List<IK2Field>();

                    dynamic planData = _clientExecutionPlanContext.PlanData;

                    string contentTypeId = planData.ContentTypeId;

                    if (string.IsNullOrWhiteSpace(contentTypeId))
                    {
                        contentTypeFields.AddRange(k2List.Fields);
                    }
                    else
                    {
                        // ContentTypeOrder is fetched by the REST query for this mapping. If the
                        // default id is used, contentTypeId holds a real id from here on.
                        if (contentTypeId.Equals(ContentTypeName.Default, StringComparison.OrdinalIgnoreCase))
                        {
                            //for the default content type, use the first content type in the list's order
                            contentTypeId = k2List.RootFolder.ContentTypeOrder[0];
                        }

                        contentTypeFields.AddRange(k2List.ContentTypes.Where(ct =>
                            ((K2ContentType)ct).GetProperty<string>(SharePointContentType.Id).Equals(contentTypeId, StringComparison.OrdinalIgnoreCase))
                            .SelectMany(ct => (IEnumerable<IK2Field>)ct.Fields));
                    }

                    // Built once per call and shared by every field builder. The hidden-field
                    // flags it carries are passed again to ShouldIgnoreFieldCreation below.
                    var spfCreateInfo = new K2FieldCreationInfo(_clientExecutionPlanContext.Context,
                        SharePointService.Configuration.UseInternalFieldNames,
                        SharePointService.Configuration.ParseLookupFieldValues, k2List, null,
                        _clientExecutionPlanContext.Logger,
                        SharePointService.Configuration.IncludeHiddenLibraryFields,
                        SharePointService.Configuration.IncludeHiddenListFields);

                    var returnFields = new List<IK2Field>();
                    foreach (IK2Field field in contentTypeFields.FilterFieldsByConfiguredProperties(
                        RuntimeHelper.GetSharePointVersion(_clientExecutionPlanContext.Context)))
                    {
                        // BaseType is requested in the REST select. It is read again for each
                        // field, but the value is the same for the whole list.
                        var baseType = (BaseType) k2List.GetProperty<int>(SharePointList.BaseType);
                        if (!field.ShouldIgnoreFieldCreation(baseType, spfCreateInfo.IncludeHiddenLibraryFields,
                            spfCreateInfo.IncludeHiddenListFields))
                        {
                            string internalName = field.GetProperty<string>(SharePointField.InternalName);
                            string type = field.GetProperty<string>(SharePointField.TypeAsString);

                            // Skips a field only when both its type and its internal name are
                            // ContentTypeId. A field matching only one of them is still built.
                            if (!type.Equals("ContentTypeId") || !internalName.Equals("ContentTypeId"))
                            {
                                // The builder is located by the field's type string, and one
                                // SharePoint field can yield several K2 fields.
                                IList<IK2Field> newFields =
                                    ((ILocator) new K2FieldBuilderLocator(field, spfCreateInfo))
                                        .Locate<IK2FieldBuilder<IList<IK2Field>>>(type).Create();

                                foreach (var nf in newFields)
                                {
                                    type = nf.GetProperty<string>(SharePointField.TypeAsString);
                                    // Any generated field typed ContentTypeId is retyped as
                                    // Computed, for example a field with another internal name
                                    // that passed the check above.
                                    if (type.Equals("ContentTypeId"))
                                    {
                                        nf.SetProperty(SharePointField.TypeAsString, "Computed");
                                    }
                                }

                                returnFields.AddRange(newFields);
                            }
                        }
                    }

                    // Synthetic folder and link-to-item fields are added only for the unfiltered
                    // set. Each builder contributes at most its first field.
                    if (string.IsNullOrWhiteSpace(contentTypeId))
                    {
                        var folderCreationFields = new K2FolderFieldBuilder(spfCreateInfo).Create();
                        var itemK2Field = folderCreationFields.FirstOrDefault();
                        if (itemK2Field != null)
                            returnFields.Add(itemK2Field);
                        var linkToItemsCreationFields = new K2LinkToItemFieldBuilder(spfCreateInfo).Create();
                        var itemK2Field1 = linkToItemsCreationFields.FirstOrDefault();
                        if (itemK2Field1 != null)
                            returnFields.Add(itemK2Field1);
                    }

                    // For lists built on the Events template, five scheduling fields are dropped
                    // by internal name. For every other template the list is returned unchanged.
                    return k2List.GetProperty<int>(SharePointList.BaseTemplate) ==
                        (int) Microsoft.SharePoint.Client.ListTemplateType.Events
                        ? returnFields.Select(k2Field => new {k2Field, internalName = k2Field.GetProperty<string>(SharePointField.InternalName)})
                            .Where(f => !(f.internalName.Equals("ParticipantsPicker") || f.internalName.Equals("ParticipantsPicker_Value") ||
                                f.internalName.Equals("Facilities") || f.internalName.Equals("FreeBusy") ||
                                f.internalName.Equals("Overbook")))
                            .Select(f => f.k2Field).ToList()
                        : returnFields;

                }

                /// <summary>
                /// Fetches the list with its fields and content types in one GET. The raw JSON is
                /// parsed into a K2List rather than through the CSOM object model.
                /// </summary>
                private IK2List GetListFieldsREST(Guid listId)
                {
                    var queryStringBuilder = new StringBuilder();

                    var restQueryFunctions =
                        new ODataOperations(_clientExecutionPlanContext.Context.ServiceTimeOut,
                            _clientExecutionPlanContext.Context.SiteUrl);

                    // Query String
                    queryStringBuilder.Append(restQueryFunctions.PrepareListBaseQuery(
                        _clientExecutionPlanContext.Context.SiteUrl, listId));
                    // BaseType and BaseTemplate feed the per-field checks and the Events filter.
                    // RootFolder/ContentTypeOrder resolves the default content type, and the
                    // ContentTypes parts serve content type filtering.
                    queryStringBuilder.Append(restQueryFunctions.AddSelectQueryOption(
                        new[] {
                            "ContentTypesEnabled",
                            "EnableVersioning",
                            "BaseType",
                            "BaseTemplate",
                            "Fields",
                            "RootFolder",
                            "RootFolder/ContentTypeOrder",
                            "ContentTypes",
                            "ContentTypes/Id",
                            "ContentTypes/Name",
                            "ContentTypes/Hidden",
                            "ContentTypes/Fields"
                        },
                        QueryStringParameterType.Normal));
                    // Fields, ContentTypes and their nested parts are deferred collections in
                    // OData, so without this expand their contents would not be in the response.
                    queryStringBuilder.Append(restQueryFunctions.AddExpandQueryOption(
                        new[] {
                            "Fields",
                            "RootFolder/ContentTypeOrder",
                            "ContentTypes",
                            "ContentTypes/Fields"
                        },
                        QueryStringParameterType.ODataV3));

                    string queryString = queryStringBuilder.ToString();

                    const HTTPMethodType queryType = HTTPMethodType.GET;
                    // Sent with the context's OAuth token and service timeout. Errors surface to
                    // GetListFields through WaitAll.
                    string response = restQueryFunctions.ExecuteRESTSingleResultQueryWithoutParsing(queryString,
                        queryType, _clientExecutionPlanContext.Context.OAuthToken);

                    return K2List.CreateNew(response);

                    #endregion
                }
            }

            #endregion
        }

        #endregion
    }
}
