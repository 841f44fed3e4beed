/*
 * Builds the SharePoint read commands that a client execution plan runs to fetch list items,
 * document sets, folders, versions, permissions and paging data. Nearly every factory method first
 * writes its arguments into the shared PlanData of the given plan context. Many also fill in
 * default list and list-item retrieval expressions when PlanData lacks them. Each then wraps a
 * function from the CSOM or REST function classes in a RunResultQuery delegate and returns it as
 * an SPClientCommand, without running it. Several methods overwrite the same PlanData properties,
 * such as ListItemId, Folder and RowLimit, so a later call on the same context replaces values an
 * earlier call left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.RESTFunctions;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.Paging;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

using Microsoft.SharePoint.Client;

using CSOMFunctions = SourceCode.SharePoint15.Client.CSOMFunctions;
using RESTFunctions = SourceCode.SharePoint15.Client.RESTFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    public static class ReadCommands
    {
        /// <summary>
        /// Backing store for the OData factory; stays null until a value is assigned through the
        /// property.
        /// </summary>
        private static SourceCode.SharePoint15.Client.Shared.REST.IODataOperationsFactory _oDataOperationsFactory;

        /// <summary>
        /// When nothing has been assigned, or null was assigned, each read returns a new
        /// ODataOperationsFactory, and that instance is not stored. Code in the same assembly can
        /// assign a different factory, and RenderListFormDataRESTCommand hands it to the REST list
        /// item functions.
        /// </summary>
        internal static SourceCode.SharePoint15.Client.Shared.REST.IODataOperationsFactory ODataOperationsFactory { get { return _oDataOperationsFactory ?? new SourceCode.SharePoint15.Client.Shared.REST.ODataOperationsFactory(); } set { _oDataOperationsFactory = value; } }

        /// <summary>
        /// Stores the item id, the optional folder URL and the missing-item flag in PlanData, then
        /// wraps ListItemFunctions.GetListItemById. Omitting folderServerRelativeUrl still writes
        /// null, which replaces any folder URL already in PlanData. Retrieval defaults are added
        /// only when absent, so retrievals the caller set earlier take precedence.
        /// </summary>
        public static SPClientCommand GetListItemByIdCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            int listItemId,
            string folderServerRelativeUrl = null,
            bool ignoreMissingItem = false,
            bool isTerminal = true)
        {
            // These three assignments always run, even with default arguments, so they replace
            // earlier values on the same context.
            clientExecutionPlanContext.PlanData.ListItemId = listItemId;
            clientExecutionPlanContext.PlanData.FolderServerRelativeUrl = folderServerRelativeUrl;
            clientExecutionPlanContext.PlanData.IgnoreMissingItem = ignoreMissingItem;

            // Speed up performance by only populating certain field classes.
            // This change is required to allow the retrieval of fields and their values regardless of the list on which they are stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();
            
            // Speed up performance by only populating certain list properties
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                clientExecutionPlanContext.PlanData.ListRetrievals = new Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    l => l.Title,
                    l => l.Fields,
                    l => l.BaseType,
                    l => l.RootFolder.ServerRelativeUrl
                };

            // Only the delegate is created here, over a fresh ListItemFunctions instance; the
            // lookup happens when the plan executes the command.
            var runCommand = new CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.ListItem>(new CSOMFunctions.ListItemFunctions().GetListItemById);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Writes the id to ForeignListItemId and the context to ForeignContext, not to ListItemId.
        /// Any ListItemId already in PlanData stays untouched while the item is read through the
        /// other context.
        /// </summary>
        public static SPClientCommand GetListItemByIdForForeignContextCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            SourceCode.SharePoint15.Client.Context foreignContext,
            int listItemId,
            bool ignoreMissingItem,
            bool isTerminal
        )
        {
            clientExecutionPlanContext.PlanData.ForeignContext = foreignContext;
            clientExecutionPlanContext.PlanData.ForeignListItemId = listItemId;
            clientExecutionPlanContext.PlanData.IgnoreMissingItem = ignoreMissingItem;

            // Speed up performance by only populating certain field classes.
            // This change is required to allow the retrieval of fields and their values regardless of the list on which they are stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();
            
            // Speed up performance by only populating certain list properties
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                clientExecutionPlanContext.PlanData.ListRetrievals = new Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    l => l.Title,
                    l => l.Fields,
                    l => l.BaseType,
                    l => l.RootFolder.ServerRelativeUrl
                };

            // Same defaults as GetListItemByIdCommand, but the wrapped function is the
            // foreign-context lookup.
            var runCommand = new CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.ListItem>(new CSOMFunctions.ListItemFunctions().GetListItemByIdForForeignContext);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Writes nothing to PlanData; the wrapped DocumentSetFunctions call works from whatever
        /// the context already holds.
        /// </summary>
        public static SPClientCommand GetDocumentSets(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var runCommand = new CSOMFunctions.RunResultQuery<IList<Microsoft.SharePoint.Client.ListItem>>(new CSOMFunctions.DocumentSetFunctions().GetDocumentSets);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Like GetDocumentSets, it sets no PlanData, so any paging or sorting inputs must already
        /// be on the context.
        /// </summary>
        public static SPClientCommand GetPagedAndSortedDocumentSets(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var runCommand = new CSOMFunctions.RunResultQuery<IList<Microsoft.SharePoint.Client.ListItem>>(new CSOMFunctions.DocumentSetFunctions().GetPagedAndSortedDocumentSets);
            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Sets the id and always sets IgnoreMissingList to false. Unlike the other by-id builders
        /// it adds only the list retrieval default, not ListItemRetrievals. The command is always
        /// created non-terminal.
        /// </summary>
        public static SPClientCommand GetMinimalListItemByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, int listItemId)
        {
            clientExecutionPlanContext.PlanData.ListItemId = listItemId;
            // Assigned unconditionally, so a true value left by an earlier step is reset here.
            clientExecutionPlanContext.PlanData.IgnoreMissingList = false;

            // Speed up performance by only populating certain list properties
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                clientExecutionPlanContext.PlanData.ListRetrievals = new Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    l => l.Title,
                    l => l.Fields,
                    l => l.BaseType,
                    l => l.RootFolder.ServerRelativeUrl
                };


            // Wraps GetMinimalListItemById rather than GetListItemById; the list retrieval
            // expressions above are the only defaults this method supplies.
            var runCommand = new CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.ListItem>(new CSOMFunctions.ListItemFunctions().GetMinimalListItemById);

            // The literal false makes this command non-terminal for every caller.
            return new SPClientCommand(false, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Only the item id is written; the command is always terminal and its result is a
        /// dictionary of field values rather than a ListItem.
        /// </summary>
        public static SPClientCommand GetListItemFieldValuesByIdCommand(ClientExecutionPlanContext clientExecutionPlanContext, int listItemId)
        {
            clientExecutionPlanContext.PlanData.ListItemId = listItemId;

            var runCommand = new CSOMFunctions.RunResultQuery<Dictionary<string, object>>(new CSOMFunctions.ListItemFunctions().GetListItemFieldValues);

            return new SPClientCommand(true, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// The field to match goes to FieldName and the value to match goes to ListItemTitle. For
        /// example, fieldTitle "Status" with value "Open" stores FieldName = "Status" and
        /// ListItemTitle = "Open" before wrapping GetListItemByFieldTitle.
        /// </summary>
        public static SPClientCommand GetListItemByFieldTitleCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            string fieldTitle,
            string value,
            bool ignoreMissingItem,
            bool isTerminal
        )
        {
            // Speed up performance by only populating certain field classes.
            // This change is required to allow the retrieval of fields and their values regardless of the list on which they are stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();
            
            // These assignments follow the retrieval default and always overwrite earlier values;
            // the list retrieval default below still only fills a gap.
            clientExecutionPlanContext.PlanData.FieldName = fieldTitle;
            clientExecutionPlanContext.PlanData.ListItemTitle = value;
            clientExecutionPlanContext.PlanData.IgnoreMissingItem = ignoreMissingItem;

            // Speed up performance by only populating certain list properties
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                clientExecutionPlanContext.PlanData.ListRetrievals = new Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    l => l.Title,
                    l => l.Fields,
                    l => l.BaseType,
                    l => l.RootFolder.ServerRelativeUrl
                };


            var runCommand = new CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.ListItem>(new CSOMFunctions.ListItemFunctions().GetListItemByFieldTitle);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// The same fields list drives both Fields and QueryFields. The method also resets several
        /// query settings, so values left by earlier commands on this context do not carry into
        /// this query.
        /// </summary>
        public static SPClientCommand GetListItemsByFieldsCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<RuntimeField> fields, bool isTerminal)
        {
            // Speed up performance by only populating certain field classes.
            // This change is required to allow the retrieval of fields and their values regardless of the list on which they are stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();

            // Both properties receive the same list reference.
            clientExecutionPlanContext.PlanData.Fields = fields;
            clientExecutionPlanContext.PlanData.QueryFields = fields;
            // Folder, IncludeFile, RowLimit, RecursiveAll and PagingIdStartingPosition are set
            // unconditionally, replacing any values already in PlanData.
            clientExecutionPlanContext.PlanData.Folder = string.Empty;
            clientExecutionPlanContext.PlanData.IncludeFile = false;
            clientExecutionPlanContext.PlanData.RowLimit = 0u;
            clientExecutionPlanContext.PlanData.RecursiveAll = true;
            clientExecutionPlanContext.PlanData.PagingIdStartingPosition = null;

            //Speed up performance by only populating certain list properties
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                clientExecutionPlanContext.PlanData.ListRetrievals = new Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    l => l.Title,
                    l => l.Fields,
                    l => l.BaseType,
                    l => l.RootFolder.ServerRelativeUrl
                };


            // The result type is a list of items, unlike the single-item lookups above.
            var runCommand = new CSOMFunctions.RunResultQuery<IList<Microsoft.SharePoint.Client.ListItem>>(new CSOMFunctions.ListItemFunctions().GetListItemsByFields);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Delegates to the shared helper with useTitle false, so the value is stored as
        /// ListItemName and matched by name.
        /// </summary>
        public static SPClientCommand GetListItemByNameCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            string listItemName,
            string folder,
            bool ignoreMissingItem = false,
            bool isTerminal = true)
        {
            // The final false selects the name branch in GetListItemByTitleOrNameCommand.
            return GetListItemByTitleOrNameCommand(clientExecutionPlanContext, listItemName, folder, ignoreMissingItem, isTerminal, false);
        }

        /// <summary>
        /// Same helper with useTitle true, so the value is stored as ListItemTitle and
        /// GetListItemByTitle is wrapped. Unlike the name variant, every argument must be passed
        /// explicitly.
        /// </summary>
        public static SPClientCommand GetListItemByTitleCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            string listItemTitle,
            string folder,
            bool ignoreMissingItem,
            bool isTerminal
        )
        {
            return GetListItemByTitleOrNameCommand(clientExecutionPlanContext, listItemTitle, folder, ignoreMissingItem, isTerminal, true);
        }

        /// <summary>
        /// Writes no item identifier; LoadListItem works from whichever id, name or title earlier
        /// steps put into PlanData. Only the retrieval defaults are added.
        /// </summary>
        public static SPClientCommand LoadListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var listItemFunctions = new CSOMFunctions.ListItemFunctions();

            // Speed up performance by only populating certain field classes.
            // This change is required to allow the retrieval of fields and their values regardless of the list on which they are stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();

            //Speed up performance by only populating certain list properties
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                clientExecutionPlanContext.PlanData.ListRetrievals = new Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    // The list properties we're interested in retrieving
                    l => l.Title,
                    l => l.Fields,
                    l => l.BaseType,
                    l => l.RootFolder.ServerRelativeUrl
                };


            // The delegate is bound to the ListItemFunctions instance created at the top of the
            // method.
            var runCommand = new CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.ListItem>(listItemFunctions.LoadListItem);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Shared body for the title and name lookups. useTitle decides which PlanData property
        /// receives retrievalValue and which function is wrapped. For example, useTitle true with
        /// "Budget" sets ListItemTitle = "Budget" and wraps GetListItemByTitle. With false it sets
        /// ListItemName = "Budget" and wraps GetListItemByName.
        /// </summary>
        private static SPClientCommand GetListItemByTitleOrNameCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            string retrievalValue,
            string folder,
            bool ignoreMissingItem,
            bool isTerminal,
            bool useTitle
        )
        {
            var listItemFunctions = new CSOMFunctions.ListItemFunctions();

            // Speed up performance by only populating certain field classes.
            // This change is required to allow the retrieval of fields and their values regardless of the list on which they are stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();

            // Declared as Delegate so either branch's RunResultQuery can be handed to the same
            // SPClientCommand constructor.
            Delegate delegateCommand;

            // Depending on whether we want to use the title or the name of the list item, we need to create the corresponding run command
            if (useTitle)
            {
                clientExecutionPlanContext.PlanData.ListItemTitle = retrievalValue;
                delegateCommand = new CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.ListItem>(listItemFunctions.GetListItemByTitle);
            }
            else
            {
                clientExecutionPlanContext.PlanData.ListItemName = retrievalValue;
                delegateCommand = new CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.ListItem>(listItemFunctions.GetListItemByName);
            }

            // Set after the branch and regardless of useTitle, so both lookups share the same
            // missing-item behaviour.
            clientExecutionPlanContext.PlanData.IgnoreMissingItem = ignoreMissingItem;

            // Speed up performance by only populating certain list properties
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                clientExecutionPlanContext.PlanData.ListRetrievals = new Expression<Func<Microsoft.SharePoint.Client.List, object>>[]
                {
                    l => l.Title,
                    l => l.Fields,
                    l => l.BaseType,
                    l => l.RootFolder.ServerRelativeUrl
                };

            // The retrieval defaults above are written before the command is returned, so they are
            // already in PlanData when the delegate later runs.
            return new SPClientCommand(isTerminal, delegateCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Stores the filter, view fields, paging values, query fields and folder URL, then wraps
        /// ListItemFunctions.GetListItems. A CAML filter is built from methodFilter only when three
        /// things hold: none exists yet, methodFilter is non-empty, and queryFields has at least
        /// one entry. Otherwise an existing CAMLLogicalFilter is kept, or none is created.
        /// </summary>
        public static SPClientCommand GetListItemsCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            IList<RuntimeField> queryFields,
            string folderServerRelativeUrl,
            IList<string> viewFields,
            string methodFilter,
            uint? pageNumber,
            uint? pageSize,
            bool isTerminal
        )
        {
            // The filter is stored before the check below, which reads it back from PlanData.
            clientExecutionPlanContext.PlanData.MethodFilter = methodFilter;
            clientExecutionPlanContext.PlanData.ViewFields = viewFields;
            clientExecutionPlanContext.PlanData.PageNumber = pageNumber;
            clientExecutionPlanContext.PlanData.PageSize = pageSize;
            clientExecutionPlanContext.PlanData.QueryFields = queryFields;
            clientExecutionPlanContext.PlanData.FolderServerRelativeUrl = folderServerRelativeUrl;

            // An existing CAMLLogicalFilter wins. A null or empty queryFields skips building one
            // even when a filter string is present, because the CAML filter needs field
            // definitions to map against.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("CAMLLogicalFilter") && 
                !String.IsNullOrEmpty(clientExecutionPlanContext.PlanData.MethodFilter) && queryFields != null && queryFields.Any())
            {
                // The explicit cast requires the parsed filter object to be a LogicalFilter.
                var logicalFilter = (LogicalFilter)FilterObjects.GetLogicalFilter(clientExecutionPlanContext.PlanData.MethodFilter);

                // Pairs the parsed filter with the query fields so the filter can be expressed
                // against those fields.
                var camlLogicalFilter = new CAMLLogicalFilter(logicalFilter, queryFields);

                clientExecutionPlanContext.PlanData.CAMLLogicalFilter = camlLogicalFilter;
            }

            // Speed up performance by only populating certain field classes.
            // This change is required to allow the retrieval of fields and their values regardless of the list on which they are stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();

            // ContainsFolderFilter is only updated when a filter string is given; with a null or
            // empty filter any earlier value stays in PlanData.
            if (!string.IsNullOrEmpty(methodFilter))
                clientExecutionPlanContext.PlanData.ContainsFolderFilter = RuntimeHelper.ContainsFolderExpression(methodFilter);

            // The wrapped GetListItems is the same function the lookup builder further down uses.
            var runCommand = new CSOMFunctions.RunResultQuery<IList<Microsoft.SharePoint.Client.ListItem>>(new CSOMFunctions.ListItemFunctions().GetListItems);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Prepares a REST read whose result is a list of dictionaries rather than ListItem
        /// objects. The list, fields, folder and row limit come from the arguments.
        /// IsLookupThresholdSafe and IncludeFolders are always set to true.
        /// </summary>
        public static SPClientCommand GetListItemsWithoutLookupValuesCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            Guid listId,
            string listServerRelativeUrl,
            bool recursive,
            uint rowLimit,
            List<RuntimeField> selectFields,
            List<RuntimeField> expandFields,
            List<RuntimeField> filterFields,
            string folder,
            bool isTerminal
        )
        {
            clientExecutionPlanContext.PlanData.Recursive = recursive;
            clientExecutionPlanContext.PlanData.ListId = listId;
            clientExecutionPlanContext.PlanData.ListServerRelativeUrl = listServerRelativeUrl;
            clientExecutionPlanContext.PlanData.Recursive = recursive;
            clientExecutionPlanContext.PlanData.SelectFields = selectFields;
            clientExecutionPlanContext.PlanData.ExpandFields = expandFields;
            clientExecutionPlanContext.PlanData.FilterFields = filterFields;
            clientExecutionPlanContext.PlanData.Folder = folder;
            clientExecutionPlanContext.PlanData.RowLimit = rowLimit;

            // Fixed to true for this command, whatever an earlier step stored.
            clientExecutionPlanContext.PlanData.IsLookupThresholdSafe = true;

            // Always true here, so folder items are requested together with regular items.
            clientExecutionPlanContext.PlanData.IncludeFolders = true;

            // Wraps the REST-based function even though it sits in the CSOM ListItemFunctions
            // class.
            var runCommand = new CSOMFunctions.RunResultQuery<List<Dictionary<string, object>>>(new CSOMFunctions.ListItemFunctions().GetListItemsWithoutLookupValuesViaREST);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Requires a non-null, non-empty viewFields list; only ViewFields is written before
        /// GetListItems is wrapped. For example, an empty list skips the branch and throws an
        /// ArgumentException.
        /// </summary>
        public static SPClientCommand GetListItemsForLookupCommand(ClientExecutionPlanContext clientExecutionPlanContext, IList<string> viewFields, string folder, bool isTerminal)
        {
            var listItemFunctions = new CSOMFunctions.ListItemFunctions();

            if (viewFields != null && viewFields.Any())
            {
                clientExecutionPlanContext.PlanData.ViewFields = viewFields;

                var runCommand = new CSOMFunctions.RunResultQuery<IList<Microsoft.SharePoint.Client.ListItem>>(listItemFunctions.GetListItems);

                return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
            }

            // Reached only when viewFields is null or empty; the message text names the fields to
            // return.
            throw new ArgumentException("fieldsToReturn");
        }

        /// <summary>
        /// CreatePagingAndSortingCamlQuery is called statically on CamlQueryFunctions, so no
        /// instance is created; the command yields a CamlQuery rather than items.
        /// </summary>
        public static SPClientCommand CreatePagingAndSortingCamlQueryCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var runCommand = new CSOMFunctions.RunResultQuery<CamlQuery>(CamlQueryFunctions.CreatePagingAndSortingCamlQuery);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Sets no PlanData; the custom CAML query must already be on the context when the command
        /// runs.
        /// </summary>
        public static SPClientCommand ExecuteGetListItemsWithCustomCamlQueryCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var runCommand = new CSOMFunctions.RunResultQuery<IList<Microsoft.SharePoint.Client.ListItem>>(new CSOMFunctions.ListItemFunctions().GetListItemsWithCustomCamlQuery);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Stores the page number and size and forces UseRestToCreatePagingIndex to false, so the
        /// shared CreatePagingIndex function is told to use CSOM. The command is created
        /// non-terminal.
        /// </summary>
        public static SPClientCommand CalculatePagingStartIdPositionCommandCSOM(ClientExecutionPlanContext clientExecutionPlanContext,uint? pageNumber, uint? pageSize, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.PageNumber = pageNumber;
            clientExecutionPlanContext.PlanData.PageSize = pageSize;

            // This flag is the only difference from the REST variant's setup of CreatePagingIndex.
            clientExecutionPlanContext.PlanData.UseRestToCreatePagingIndex = false;

            var runCommand = new CSOMFunctions.RunResultQuery<PagingIndex>(new CSOMFunctions.ListItemFunctions().CreatePagingIndex);

            return new SPClientCommand(false, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Stores the paging values plus the list id, timeout, site URL and OAuth token. It then
        /// wraps the same CreatePagingIndex used by the CSOM variant, in a non-terminal command.
        /// </summary>
        public static SPClientCommand CalculatePagingStartIdPositionCommandREST(ClientExecutionPlanContext clientExecutionPlanContext,
            Guid listId, uint? pageNumber, uint? pageSize, int serviceTimeout, string siteUrl, string oAuthToken)
        {
            var plan = clientExecutionPlanContext;
            var planData = clientExecutionPlanContext.PlanData;

            planData.PageNumber = pageNumber;
            planData.PageSize = pageSize;
            planData.ListId = listId;
            planData.ServiceTimeout = serviceTimeout;
            planData.SiteUrl = siteUrl;
            planData.OAuthToken = oAuthToken;
            
            // REST is chosen unless PlanData already holds UseCSOMPagingIndex equal to true. For
            // example, UseCSOMPagingIndex true gives UseRestToCreatePagingIndex false; an absent
            // or false value gives true. Existence is checked first so the flag is only read when
            // present.
            if (plan.PropertyExistsInPlanData("UseCSOMPagingIndex") && planData.UseCSOMPagingIndex == true)
                planData.UseRestToCreatePagingIndex = false;
            else
                planData.UseRestToCreatePagingIndex = true;

            // Same function as the CSOM variant; the flag set above steers it.
            var runCommand = new CSOMFunctions.RunResultQuery<PagingIndex>(new CSOMFunctions.ListItemFunctions().CreatePagingIndex);

            return new SPClientCommand(false, runCommand, clientExecutionPlanContext);

        }

        /// <summary>
        /// No PlanData is written; paging and sorting inputs come from earlier commands on the same
        /// context.
        /// </summary>
        public static SPClientCommand GetPagedAndSortedListItemsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var runCommand = new CSOMFunctions.RunResultQuery<IList<Microsoft.SharePoint.Client.ListItem>>(new CSOMFunctions.ListItemFunctions().GetPagedAndSortedListItems);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// The three REST single-item builders differ only in the field, value and type string they
        /// store before delegating to GetListItemByFieldCommand. Here those are "Id", the numeric
        /// id and "Counter". IsLookupThresholdSafe is always set to true.
        /// </summary>
        public static SPClientCommand GetListItemByIdRESTCommand
        (
            ClientExecutionPlanContext clientExecutionPlanContext,
            int id,
            Guid listId,
            string folder,
            bool ignoreMissingItem,
            List<RuntimeField> deferredRuntimeFields,
            List<RuntimeField> selectRuntimeFields,
            uint rowLimit)
        {
            // Field, FieldValue and TypeAsString must be in place before the call below, which
            // does not set them.
            clientExecutionPlanContext.PlanData.Field = "Id";
            clientExecutionPlanContext.PlanData.FieldValue = id;
            clientExecutionPlanContext.PlanData.TypeAsString = "Counter";
            clientExecutionPlanContext.PlanData.IsLookupThresholdSafe = true;

            return GetListItemByFieldCommand(clientExecutionPlanContext, listId, folder, ignoreMissingItem, deferredRuntimeFields, selectRuntimeFields, rowLimit);
        }

        /// <summary>
        /// Same path as the id variant, but it matches "FileLeafRef" with type "File" against
        /// listItemName.
        /// </summary>
        public static SPClientCommand GetListItemByNameRESTCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            string listItemName, Guid listId, string folder, bool ignoreMissingItem,
            List<RuntimeField> deferredRuntimeFields, List<RuntimeField> selectRuntimeFields, uint rowLimit)
        {
            // The three values differ from the id variant: "FileLeafRef", the supplied name and
            // "File".
            clientExecutionPlanContext.PlanData.Field = "FileLeafRef";
            clientExecutionPlanContext.PlanData.FieldValue = listItemName;
            clientExecutionPlanContext.PlanData.TypeAsString = "File";
            clientExecutionPlanContext.PlanData.IsLookupThresholdSafe = true;

            return GetListItemByFieldCommand(clientExecutionPlanContext, listId, folder, ignoreMissingItem, deferredRuntimeFields, selectRuntimeFields, rowLimit);
        }

        /// <summary>
        /// Matches "Title" with type "Text". For example, listItemName "Q3 Report" stores Field =
        /// "Title" and FieldValue = "Q3 Report" before delegating.
        /// </summary>
        public static SPClientCommand GetListItemByTitleRESTCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            string listItemName, Guid listId, string folder, bool ignoreMissingItem,
            List<RuntimeField> deferredRuntimeFields, List<RuntimeField> selectRuntimeFields, uint rowLimit)
        {
            // Like the other two wrappers, these assignments run before the shared builder, which
            // reads nothing but writes the remaining query settings.
            clientExecutionPlanContext.PlanData.Field = "Title";
            clientExecutionPlanContext.PlanData.FieldValue = listItemName;
            clientExecutionPlanContext.PlanData.TypeAsString = "Text";
            clientExecutionPlanContext.PlanData.IsLookupThresholdSafe = true;

            return GetListItemByFieldCommand(clientExecutionPlanContext, listId, folder, ignoreMissingItem, deferredRuntimeFields, selectRuntimeFields, rowLimit);
        }

        /// <summary>
        /// Accepts the interface type rather than the concrete context and writes the item id,
        /// field name, form type and form id. It then wraps the REST RenderListFormDataREST
        /// function, which is built with the ODataOperationsFactory property. The command is always
        /// terminal and yields a string.
        /// </summary>
        public static SPClientCommand RenderListFormDataRESTCommand(IClientExecutionPlanContext clientExecutionPlanContext, int listItemId, string fieldName,
            string formId, string formType)
        {
            clientExecutionPlanContext.PlanData.ListItemId = listItemId;
            clientExecutionPlanContext.PlanData.FieldName = fieldName;
            clientExecutionPlanContext.PlanData.FormType = formType;
            clientExecutionPlanContext.PlanData.FormId = formId;

            // Passing ODataOperationsFactory here means an injected factory, or else a new default
            // one, is what the REST functions receive.
            var runCommand = new CSOMFunctions.RunResultQuery<string>(new RESTFunctions.ListItemFunctions(ODataOperationsFactory).RenderListFormDataREST);

            return new SPClientCommand(true, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Writes the missing-item flag, list id, folder, select and deferred fields and row limit,
        /// clears ServerRelativeUrl, and wraps GetListItemsBySingleFieldREST in an always-terminal
        /// command. It does not set Field, FieldValue or TypeAsString; the three REST wrappers
        /// above write those before calling it.
        /// </summary>
        public static SPClientCommand GetListItemByFieldCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            Guid listId, string folder, bool ignoreMissingItem,
            List<RuntimeField> deferredRuntimeFields, List<RuntimeField> selectRuntimeFields, uint rowLimit)
        {
            clientExecutionPlanContext.PlanData.IgnoreMissingItem = ignoreMissingItem;
            // Cleared to null so a server-relative URL left by an earlier step is not carried into
            // this query.
            clientExecutionPlanContext.PlanData.ServerRelativeUrl = null;
            clientExecutionPlanContext.PlanData.ListId = listId;
            clientExecutionPlanContext.PlanData.Folder = folder;
            clientExecutionPlanContext.PlanData.SelectFields = selectRuntimeFields;
            clientExecutionPlanContext.PlanData.ExpandFields = deferredRuntimeFields; //Deferred fields. Gets expanded in a later command
            clientExecutionPlanContext.PlanData.RowLimit = rowLimit;

            // Yields dictionaries of field values rather than ListItem objects.
            var runCommand = new CSOMFunctions.RunResultQuery<List<Dictionary<string, object>>>(new CSOMFunctions.ListItemFunctions().GetListItemsBySingleFieldREST);

            return new SPClientCommand(true, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// The folder items of the plan's list under folderPath (the root folder when null), all
        /// levels down when PlanData.RecursiveAll is set.
        /// </summary>
        public static SPClientCommand GetListItemFoldersCommand(ClientExecutionPlanContext clientExecutionPlanContext, string folderPath, bool isTerminal = true)
        {
            // A null folderPath leaves whatever FolderPath is already in PlanData rather than
            // clearing it.
            if (folderPath != null)
                clientExecutionPlanContext.PlanData.FolderPath = folderPath;

            // Wraps ListFunctions.GetFolders, a different function class from the item lookups in
            // this class.
            var runCommand = new CSOMFunctions.RunResultQuery<IList<Microsoft.SharePoint.Client.ListItem>>(new CSOMFunctions.ListFunctions().GetFolders);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// isTerminal is stored on the context's own IsTerminal property, while the SPClientCommand
        /// is always created with true.
        /// </summary>
        public static SPClientCommand GetVersionsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            clientExecutionPlanContext.IsTerminal = isTerminal;
            // The result is the FileVersionCollection returned by GetVersions.
            var runCommand = new CSOMFunctions.RunResultQuery<FileVersionCollection>(new CSOMFunctions.ListItemFunctions().GetVersions);
            return new SPClientCommand(true, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Always sets RecursiveAll to true, replacing any earlier value, and adds only the list
        /// item retrieval default before wrapping GetListItemsForDocumentSet.
        /// </summary>
        public static SPClientCommand GetListItemsForDocumentSet(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.RecursiveAll = true;

            //Speed up performance by only populating certain list item properties
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();

            var runCommand = new CSOMFunctions.RunResultQuery<System.Collections.Generic.IList<Microsoft.SharePoint.Client.ListItem>>(new CSOMFunctions.ListItemFunctions().GetListItemsForDocumentSet);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }

        /// <summary>
        /// Stores the item id and the list item retrieval default only; no list retrieval
        /// expressions are added, unlike most of the item lookups.
        /// </summary>
        public static SPClientCommand GetPermissionsCommand(ClientExecutionPlanContext clientExecutionPlanContext, int listItemId, bool isTerminal)
        {
            clientExecutionPlanContext.PlanData.ListItemId = listItemId;

            // Speed up performance by only populating certain field classes.
            // This change is required to allow the retrieval of fields and their values regardless of the list on which they are stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
                clientExecutionPlanContext.PlanData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievals();


            // The result is the item's RoleAssignmentCollection rather than the item itself.
            var runCommand = new CSOMFunctions.RunResultQuery<Microsoft.SharePoint.Client.RoleAssignmentCollection>(new CSOMFunctions.ListItemFunctions().GetPermissions);

            return new SPClientCommand(isTerminal, runCommand, clientExecutionPlanContext);
        }
    }
}
