/*
 * Builds execution plans for reading SharePoint list items, their versions, permissions, lookup
 * values and form data. Each public method reads its inputs, writes settings into the plan data
 * that the context shares with every command, and returns an SPExecutionPlan whose commands run in
 * the order they were added. Most plans first read the list by its ID and then queue the item or
 * items read. The "WithoutLookupValues" and form-render plans instead compute the absolute site
 * URL and copy the OAuth token and timeout into plan data before building a REST command. Missing
 * or malformed required inputs throw ArgumentException while the plan is built, not when it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using ServiceObjectHelper = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper;
using ModelValue =SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using ListReadCommands = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    using CSOMFunctions = SourceCode.SharePoint15.Client.CSOMFunctions;
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public partial class ReadPlanIndex : SPListItemPlanBase
    {
        /// <summary>
        /// Adds no state of its own: the context, service, input properties and method parameters
        /// all go to the base class, which exposes them to the plan methods.
        /// </summary>
        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties,
           IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        /// <summary>
        /// Plans a read of one item by file name: the list by ID first, then the item with that
        /// name inside the list.
        /// </summary>
        public IExecutionPlan GetListItemByNamePlan()
        {
            // The name comes from the "LinkFilename" input, and an empty or absent value stops the
            // plan before any command is added.
            var name = InputProperties.GetPropertyStringValue("LinkFilename");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, ModelValue.PropertyDefinitions.Name.DisplayName));
            // When the IgnoreMissingItem input is absent, false is used, so a missing item is not
            // ignored by default.
            var ignoreMissingItem = ServiceObjectHelper.GetPropertyValue(ModelValue.PropertyDefinitions.IgnoreMissingItem.Name, InputProperties, false);
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            // The folder here is taken from plan data, not from the Folder input that the title
            // and ID plans read.
            string folderServerRelativeUrl = ClientExecutionPlanContext.PlanData.FolderServerRelativeUrl;
            // These two plan-data settings are in place before the list command is created, so a
            // missing list is not ignored and only the minimal list properties are requested.
            ClientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();
            // The cast requires plan data to hold a Guid in ListId; the list command sits at index
            // 0 so the item lookup that follows has its list.
            executionPlan.Commands.Add(ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, false, false));
            var command = ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, name, folderServerRelativeUrl, ignoreMissingItem, true);
            executionPlan.Commands.Add(command);
            // The plan keeps the same context object whose plan data was just changed, so commands
            // and plan share these settings.
            executionPlan.ClientExecutionPlanContext = ClientExecutionPlanContext;
            return executionPlan;
        }

        /// <summary>
        /// Same shape as the name plan, but the item is found by its Title input and the folder
        /// comes from the Folder input.
        /// </summary>
        public IExecutionPlan GetListItemByTitlePlan()
        {
            var title = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.Title.Name);
            if (string.IsNullOrEmpty(title))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, ModelValue.PropertyDefinitions.Title.DisplayName));
            var folderServerRelativeUrl = InputProperties.GetFolderValue();
            var ignoreMissingItem = ServiceObjectHelper.GetPropertyValue(ModelValue.PropertyDefinitions.IgnoreMissingItem.Name, InputProperties, false);
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            ClientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();
            executionPlan.Commands.Add(ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, false, false));
            var command = ReadCommands.GetListItemByTitleCommand(ClientExecutionPlanContext, title, folderServerRelativeUrl, ignoreMissingItem, true);
            executionPlan.Commands.Add(command);
            executionPlan.ClientExecutionPlanContext = ClientExecutionPlanContext;
            return executionPlan;
        }

        /// <summary>
        /// Turns a recurring-calendar ID into the numeric item ID by taking the part before the
        /// first dot; for example "12.0.5" splits into "12", "0", "5" and returns 12.
        /// </summary>
        private int GetRecurrenceCalendarListItemId(string idString)
        {
            // Only strings that contain a dot are tried; null, empty or dot-free strings fall
            // through to the exception below.
            if (!string.IsNullOrEmpty(idString) && idString.Contains("."))
            {
                // Empty parts are dropped, so ".5" yields "5" and returns 5, while "." yields no
                // parts and the null result leads to the exception.
                var id = idString.ToString().Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(0);
                if (id != null)
                {
                    int val;
                    if (int.TryParse(id, out val))
                        return val;
                }
            }

            // Reached for every string whose leading part is not an int, such as "abc.1".
            throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "ID"));
        }

        /// <summary>
        /// Plans a read of one item by ID, accepting either a plain integer or a recurring-calendar
        /// ID with dots.
        /// </summary>
        public IExecutionPlan GetListItemByIdPlan()
        {
            var idString = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.Id.Name);
            var plandata = ClientExecutionPlanContext.PlanData;
            int id;
            // A plain integer such as "7" is used as is; anything else goes through the recurrence
            // parser, which throws if it cannot find a leading integer.
            if (!int.TryParse(idString, out id))
            {
                id = GetRecurrenceCalendarListItemId(idString);
                // For a recurrence ID the full string is kept in plan data while the command gets
                // only the numeric prefix, e.g. "12.0.5" gives RecurrenceId "12.0.5" and id 12.
                plandata.RecurrenceId = idString;
            }
            var folderServerRelativeUrl = InputProperties.GetFolderValue();
            var ignoreMissingItem = ServiceObjectHelper.GetPropertyValue(ModelValue.PropertyDefinitions.IgnoreMissingItem.Name, InputProperties, false);
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            plandata.IgnoreMissingList = false;
            plandata.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();
            // plandata and ClientExecutionPlanContext.PlanData are the same object, so the
            // settings written just above are seen by this command.
            executionPlan.Commands.Add(ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, false, false));
            var command = ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, id, folderServerRelativeUrl, ignoreMissingItem, true);
            executionPlan.Commands.Add(command);
            executionPlan.ClientExecutionPlanContext = ClientExecutionPlanContext;
            return executionPlan;
        }

        /// <summary>
        /// Builds the shared items read as the final command of the plan.
        /// </summary>
        public IExecutionPlan GetListItemsPlan()
        {
            return BuildBasicGetListItemsExecutionPlan(true);
        }

        /// <summary>
        /// Reads the LookupDisplayColumn input and marks the plan's own list as the source lookup
        /// list before building the lookup plan.
        /// </summary>
        public IExecutionPlan GetListItemsForLookupPlan()
        {
            var lookUpDisplaycolumn = ServiceObjectHelper.GetPropertyValue(ModelValue.PropertyDefinitions.LookupDisplayColumn.Name, InputProperties);
            // Setting SourceLookupListId here makes the existence check in GetLookupItemsPlan
            // true, so the lookup reads this same list.
            ClientExecutionPlanContext.PlanData.SourceLookupListId = ClientExecutionPlanContext.PlanData.ListId;
            return GetLookupItemsPlan(lookUpDisplaycolumn);
        }

        /// <summary>
        /// Plans a read of every item of the lookup source list, returning each item's ID and the
        /// one display column.
        /// </summary>
        internal IExecutionPlan GetLookupItemsPlan(string lookUpDisplaycolumn)
        {
            // Plan data keeps the column name as given, even when the query column is changed to
            // Title below.
            ClientExecutionPlanContext.PlanData.LookupDisplayColumnName = lookUpDisplaycolumn;
            var listId = (Guid)ClientExecutionPlanContext.PlanData.ListId;
            // A SourceLookupListId in plan data takes priority over ListId; without it the plan's
            // own list is read.
            if (ClientExecutionPlanContext.PropertyExistsInPlanData("SourceLookupListId"))
                listId = (Guid)ClientExecutionPlanContext.PlanData.SourceLookupListId;
            // The item retrievals hold one expression, so only the item Id is requested through
            // them; the display column goes to the command separately.
            var lookupItemRetrievals = new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.ListItem, object>>[1];
            // "LinkTitleNoMenu" is matched without regard to case and replaced by "Title" for the
            // query only.
            if (String.Equals(lookUpDisplaycolumn, "LinkTitleNoMenu", StringComparison.OrdinalIgnoreCase))
            {
                lookUpDisplaycolumn = "Title";
            }

            lookupItemRetrievals[0] = (l => l.Id);
            ClientExecutionPlanContext.PlanData.ListItemRetrievals = lookupItemRetrievals;
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            
            ClientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();
            executionPlan.Commands.Add(ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false));
            // RecursiveAll and IncludeViewFields are set on the shared plan data that the lookup
            // command receives, so items in subfolders are included.
            ClientExecutionPlanContext.PlanData.RecursiveAll = true;
            ClientExecutionPlanContext.PlanData.IncludeViewFields = true;
            // The display column list always holds exactly one name.
            IList<String> lookUpDisplayColumns = new List<String>();
            lookUpDisplayColumns.Add(lookUpDisplaycolumn);
            var command = ReadCommands.GetListItemsForLookupCommand(ClientExecutionPlanContext, 
                                                                    lookUpDisplayColumns, 
                                                                    string.Empty,
                                                                    true);
            executionPlan.Commands.Add(command);
            return executionPlan;
        }

        /// <summary>
        /// Returns a Plan for getting the Timezone of the SharePoint code
        /// </summary>
        /// <returns></returns>
        public IExecutionPlan GetSharePointTimeZonePlan()
        {
            // Queues a single command whose delegate runs ExecuteQuery on the client context,
            // sending whatever that context has queued.
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            CSOMFunctions.RunVoidQuery execute = (executionPlanContext) => {
                executionPlanContext.Context.ClientContext.ExecuteQuery();
            };
            var command = new SPClientCommand(true, execute, ClientExecutionPlanContext);
            executionPlan.Commands.Add(command);
            return executionPlan;
        }

        /// <summary>
        /// Builds a list URL from the site URL and list name: "/sites/hr" and "Docs" give
        /// "/sites/hr/Docs" for a library and "/sites/hr/Lists/Docs" otherwise.
        /// </summary>
        private static string GetListServerRelativeUrl(string relativeSiteUrl, string listName, bool isLibrary)
        {
            string serverRelativeUrl;
            if (isLibrary)
                serverRelativeUrl = string.Format("{0}/{1}", relativeSiteUrl, listName);
            else
                serverRelativeUrl = string.Format("{0}/Lists/{1}", relativeSiteUrl, listName);
            return serverRelativeUrl;
        }

        /// <summary>
        /// Reads the Recursive value from the query fields in plan data and returns true or false
        /// for the first recognised value.
        /// </summary>
        private static bool GetRecursiveAllValue(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            var queryFields = (IList<RuntimeField>)planData.QueryFields;
            foreach (var field in queryFields)
            {
                if (field.InternalName.Equals(ModelValue.PropertyDefinitions.Recursive.Name) && field.Value != null && !string.IsNullOrEmpty(field.Value.ToString()))
                {
                    // The match is case sensitive, so "Yes" or "TRUE" is not recognised and the
                    // loop moves on to the next field.
                    switch (field.Value.ToString())
                    {
                        case "yes":
                        case "1":
                        case "true":
                            return true;
                        case "false":
                        case "0":
                        case "no":
                            return false;
                    }
                }
            }
            // Returns false when no field carries a recognised Recursive value, including when the
            // list is empty.
            return false;
        }

        /// <summary>
        /// Plans a single REST read of the list's items without resolving lookup values, filtered
        /// by the inputs and limited by RowLimit.
        /// </summary>
        public IExecutionPlan GetListItemsWithoutLookupValuesPlan()
        {
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // row limit
            var rowLimitValue = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.RowLimit.Name);
            // An empty RowLimit gives 100000; a non-numeric or negative value makes uint.Parse
            // throw.
            var rowLimit = (uint)(!string.IsNullOrEmpty(rowLimitValue) ? uint.Parse(rowLimitValue) : 100000);

            // The token and timeout are copied from the context into plan data, so the command,
            // which receives the same context, finds them there.
            ClientExecutionPlanContext.PlanData.OAuthToken = ClientExecutionPlanContext.Context.OAuthToken;
            ClientExecutionPlanContext.PlanData.ServiceTimeOut = ClientExecutionPlanContext.Context.ServiceTimeOut;

            // The configured site URL is merged with the relative site URL and stored as an
            // absolute URL in plan data.
            string relativeSiteUrl = ClientExecutionPlanContext.PlanData.RelativeSiteUrl;
            var url = new Uri(SharePointService.Configuration.SiteUrl);
            url = url.MergeUri(relativeSiteUrl);
            ClientExecutionPlanContext.PlanData.SiteUrl = url.AbsoluteUri;

            var folderServerRelativeUrl = InputProperties.GetFolderValue();
            // The cast requires IsLibrary to be set to a bool in plan data; it decides whether
            // "/Lists/" appears in the list URL.
            var isLibrary = (bool)ClientExecutionPlanContext.PlanData.IsLibrary;
            string listServerRelativeUrl = GetListServerRelativeUrl(relativeSiteUrl, ClientExecutionPlanContext.PlanData.ListName, isLibrary);

            // fields to query

            var filterFields = RuntimeHelper.GetFilterFields(InputProperties, listServerRelativeUrl);
            // Filter fields on ContentTypeId get the entity property name "ContentTypeId" set
            // explicitly.
            foreach(var filterField in filterFields)
            {
                if (filterField.InternalName.Equals("ContentTypeId"))
                    filterField.EntityPropertyName = "ContentTypeId";    
            }
                
            // Both lists are filled from the return properties in plan data, which must hold an
            // IList of Property.
            List<RuntimeField> listItemSelectFields, listItemDeferredFields;
            ((IList<Property>)ClientExecutionPlanContext.PlanData.ReturnProperties).GetListItemSelectAndDeferredFields(out listItemDeferredFields, out listItemSelectFields, true);

            // This plan has one command and no separate list read; the list is identified by
            // ListId and its server-relative URL.
            var command = ReadCommands.GetListItemsWithoutLookupValuesCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, listServerRelativeUrl, false, rowLimit, listItemSelectFields, listItemDeferredFields, filterFields, folderServerRelativeUrl, true);
            
            executionPlan.Commands.Add(command);

            return executionPlan;
        }

        /// <summary>
        /// Plans a REST read of one item by ID without lookup values.
        /// </summary>
        public IExecutionPlan GetListItemByIdWithoutLookupValuesPlan()
        {
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            int id;
            // Only a plain integer is accepted here; recurrence IDs such as "12.0.5" throw instead
            // of being parsed.
            if (!int.TryParse(InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.Id.Name), out id))
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "ID"));

            // row limit
            var rowLimitValue = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.RowLimit.Name);
            var rowLimit = (uint)(!string.IsNullOrEmpty(rowLimitValue) ? uint.Parse(rowLimitValue) : 100000);

            ClientExecutionPlanContext.PlanData.OAuthToken = ClientExecutionPlanContext.Context.OAuthToken;
            ClientExecutionPlanContext.PlanData.ServiceTimeOut = ClientExecutionPlanContext.Context.ServiceTimeOut;

            string relativeSiteUrl = ClientExecutionPlanContext.PlanData.RelativeSiteUrl;
            var url = new Uri(SharePointService.Configuration.SiteUrl);
            url = url.MergeUri(relativeSiteUrl);
            ClientExecutionPlanContext.PlanData.SiteUrl = url.AbsoluteUri;

            var folderServerRelativeUrl = InputProperties.GetFolderValue();
            // A missing IgnoreMissingItem input defaults to false.
            var ignoreMissingItem = ServiceObjectHelper.GetPropertyValue(ModelValue.PropertyDefinitions.IgnoreMissingItem.Name, InputProperties, false);

            List<RuntimeField> listItemSelectFields, listItemDeferredFields;
            ((IList<Property>)ClientExecutionPlanContext.PlanData.ReturnProperties).GetListItemSelectAndDeferredFields(out listItemSelectFields, out listItemDeferredFields, true);
            var command = ReadCommands.GetListItemByIdRESTCommand(ClientExecutionPlanContext, id, (Guid)ClientExecutionPlanContext.PlanData.ListId, folderServerRelativeUrl, ignoreMissingItem, listItemSelectFields, listItemDeferredFields, rowLimit);

            executionPlan.Commands.Add(command);

            return executionPlan;
        }

        /// <summary>
        /// Plans a REST read of one item by file name without lookup values.
        /// </summary>
        public IExecutionPlan GetListItemByNameWithoutLookupValuesPlan()
        {
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            // An empty LinkFilename input throws before any plan data is changed.
            var name = InputProperties.GetPropertyStringValue("LinkFilename");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, ModelValue.PropertyDefinitions.Name.DisplayName));
            
            // row limit
            var rowLimitValue = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.RowLimit.Name);
            var rowLimit = (uint)(!string.IsNullOrEmpty(rowLimitValue) ? uint.Parse(rowLimitValue) : 100000);
            
            ClientExecutionPlanContext.PlanData.OAuthToken = ClientExecutionPlanContext.Context.OAuthToken;
            ClientExecutionPlanContext.PlanData.ServiceTimeOut = ClientExecutionPlanContext.Context.ServiceTimeOut;

            string relativeSiteUrl = ClientExecutionPlanContext.PlanData.RelativeSiteUrl;
            var url = new Uri(SharePointService.Configuration.SiteUrl);
            url = url.MergeUri(relativeSiteUrl);
            ClientExecutionPlanContext.PlanData.SiteUrl = url.AbsoluteUri;

            var isLibrary = (bool)ClientExecutionPlanContext.PlanData.IsLibrary;
            string listServerRelativeUrl = GetListServerRelativeUrl(relativeSiteUrl, ClientExecutionPlanContext.PlanData.ListName, isLibrary);
            // The list URL is also stored in plan data, alongside the site URL, before the command
            // is built.
            ClientExecutionPlanContext.PlanData.ListServerRelativeUrl = listServerRelativeUrl;

            var folderServerRelativeUrl = InputProperties.GetFolderValue();
            var ignoreMissingItem = ServiceObjectHelper.GetPropertyValue(ModelValue.PropertyDefinitions.IgnoreMissingItem.Name, InputProperties, false);
            
            List<RuntimeField> listItemSelectFields, listItemDeferredFields;
            ((IList<Property>)ClientExecutionPlanContext.PlanData.ReturnProperties).GetListItemSelectAndDeferredFields(out listItemDeferredFields, out listItemSelectFields, true);
            var command = ReadCommands.GetListItemByNameRESTCommand(ClientExecutionPlanContext, name, (Guid)ClientExecutionPlanContext.PlanData.ListId, folderServerRelativeUrl, ignoreMissingItem, listItemDeferredFields, listItemSelectFields, rowLimit);
            
            executionPlan.Commands.Add(command);

            return executionPlan;
        }

        /// <summary>
        /// Plans a REST request for list form data of one item, identified by its ID and the field,
        /// form type and form ID parameters.
        /// </summary>
        public IExecutionPlan GetRenderListFormDataFormLookupsExecutionPlan()
        {
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var id = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.Id.Name);
            int itemId;
            // A non-integer or missing ID throws before plan data is changed.
            if (!Int32.TryParse(id, out itemId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "ID"));
            }
            var pData = ClientExecutionPlanContext.PlanData;
            // These three values come from the method parameters, not from the input properties.
            var fieldName = RuntimeHelper.GetMethodParameterValue(this.Parameters, SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters.ParameterDefinitions.FieldInternalName.Name);
            var formType = RuntimeHelper.GetMethodParameterValue(this.Parameters, SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters.ParameterDefinitions.FormType.Name);
            var formId = RuntimeHelper.GetMethodParameterValue(this.Parameters, SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters.ParameterDefinitions.FormId.Name);

            string relativeSiteUrl = pData.RelativeSiteUrl;
            var url = new Uri(SharePointService.Configuration.SiteUrl);
            url = url.MergeUri(relativeSiteUrl);
            // The absolute site URL, token and timeout are stored in plan data, where the command
            // shares the same context.
            pData.SiteUrl = url.AbsoluteUri;

            pData.OAuthToken = ClientExecutionPlanContext.Context.OAuthToken;
            pData.ServiceTimeOut = ClientExecutionPlanContext.Context.ServiceTimeOut;

            var command = ReadCommands.RenderListFormDataRESTCommand(ClientExecutionPlanContext,itemId, fieldName, formId, formType);
            executionPlan.Commands.Add(command);
            return executionPlan;

        }

        /// <summary>
        /// Plans a REST read of one item by title without lookup values; an empty Title input
        /// throws.
        /// </summary>
        public IExecutionPlan GetListItemByTitleWithoutLookupValuesPlan()
        {
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var title = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.Title.Name);
            if (string.IsNullOrEmpty(title))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, ModelValue.PropertyDefinitions.Title.DisplayName));

            // row limit
            var rowLimitValue = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.RowLimit.Name);
            var rowLimit = (uint)(!string.IsNullOrEmpty(rowLimitValue) ? uint.Parse(rowLimitValue) : 100000);

            ClientExecutionPlanContext.PlanData.OAuthToken = ClientExecutionPlanContext.Context.OAuthToken;
            ClientExecutionPlanContext.PlanData.ServiceTimeOut = ClientExecutionPlanContext.Context.ServiceTimeOut;

            string relativeSiteUrl = ClientExecutionPlanContext.PlanData.RelativeSiteUrl;
            var url = new Uri(SharePointService.Configuration.SiteUrl);
            url = url.MergeUri(relativeSiteUrl);
            ClientExecutionPlanContext.PlanData.SiteUrl = url.AbsoluteUri;

            var isLibrary = (bool)ClientExecutionPlanContext.PlanData.IsLibrary;
            string listServerRelativeUrl = GetListServerRelativeUrl(relativeSiteUrl, ClientExecutionPlanContext.PlanData.ListName, isLibrary);
            // As in the name variant, the computed list URL is kept in plan data.
            ClientExecutionPlanContext.PlanData.ListServerRelativeUrl = listServerRelativeUrl;

            var folderServerRelativeUrl = InputProperties.GetFolderValue();
            var ignoreMissingItem = ServiceObjectHelper.GetPropertyValue(ModelValue.PropertyDefinitions.IgnoreMissingItem.Name, InputProperties, false);
            
            List<RuntimeField> listItemSelectFields, listItemDeferredFields;
            ((IList<Property>)ClientExecutionPlanContext.PlanData.ReturnProperties).GetListItemSelectAndDeferredFields(out listItemDeferredFields, out listItemSelectFields, true);
            var command = ReadCommands.GetListItemByTitleRESTCommand(ClientExecutionPlanContext, title, (Guid)ClientExecutionPlanContext.PlanData.ListId, folderServerRelativeUrl, ignoreMissingItem, listItemDeferredFields, listItemSelectFields, rowLimit);

            executionPlan.Commands.Add(command);

            return executionPlan;
        }

        /// <summary>
        /// Plans a read of an item's versions in four steps: list, item, document, then versions.
        /// The flag picks whether the item is found by file name or by ID.
        /// </summary>
        public IExecutionPlan GetVersionsExecutionPlan(bool DocumentLibrary = false)
        {
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var pData = ClientExecutionPlanContext.PlanData;
            var listId = (Guid)pData.ListId;
            var commandForList = ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            executionPlan.Commands.Add(commandForList);

            if (DocumentLibrary)
            {
                var id = InputProperties.GetPropertyStringValue("LinkFilename");
                var folderName = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.Folder.Name);
                // FileName and Folder are written to plan data before the empty check, so they are
                // set even when the method then throws.
                pData.FileName = id;
                pData.Folder = folderName;
                if (string.IsNullOrEmpty(id))
                    throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));

                // The library branch looks the item up by name in the Folder input, not ignoring a
                // missing item.
                var listItemCommand = ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, id, folderName, false, true);
                executionPlan.Commands.Add(listItemCommand);
            }
            else
            {
                var id = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.Id.Name);
                var folderName = InputProperties.GetFolderValue();
                // The ID is stored as the input string; the check below then requires it to be
                // non-empty and an integer.
                pData.ID = id;
                if (string.IsNullOrEmpty(id))
                    throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, ModelValue.PropertyDefinitions.Id.DisplayName));

                int itemId;
                // A non-integer ID, such as "12.0.5", throws with the invalid-format message
                // rather than the missing-field one.
                if (!int.TryParse(id, out itemId))
                    throw new ArgumentException(string.Format(Properties.Resources.error_InvalidIdFormat, ModelValue.PropertyDefinitions.Id.DisplayName));

                // The ID branch passes an empty folder, so the item is looked up by ID alone.
                var listItemCommand = ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, itemId, string.Empty, false, true);
                executionPlan.Commands.Add(listItemCommand);
            }

            // The document and versions commands come after the item command, so they run once the
            // item is loaded.
            var getDocumentCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans.ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            var getVersionsCommand = ReadCommands.GetVersionsCommand(ClientExecutionPlanContext, true);
            executionPlan.Commands.Add(getDocumentCommand);
            executionPlan.Commands.Add(getVersionsCommand);

            return executionPlan;
        }
    

        /// <summary>
        /// Reads the plan's list, then its items that the inputs and the method filter select,
        /// in the Folder input (all levels down when Recursive is set) and up to RowLimit.
        /// </summary>
        internal IExecutionPlan BuildBasicGetListItemsExecutionPlan(bool isTerminal)
        {
            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            var plandata = ClientExecutionPlanContext.PlanData;

            plandata.IgnoreMissingList = false;
            // ListRetrievals is only set when missing, so retrievals a caller placed in plan data
            // first, as the view plan does, are kept.
            if (!ClientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                plandata.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();
            executionPlan.Commands.Add(ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)plandata.ListId, false, false));

            var rowLimitValue = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.RowLimit.Name);
            // RowLimit is written only when given; otherwise plan data keeps whatever it held
            // before.
            if (!string.IsNullOrEmpty(rowLimitValue))
                plandata.RowLimit = uint.Parse(rowLimitValue);
            // A RecursiveAll already in plan data wins over the Recursive input, which defaults to
            // false.
            if (!ClientExecutionPlanContext.PropertyExistsInPlanData("RecursiveAll"))
                plandata.RecursiveAll = ServiceObjectHelper.GetPropertyValue(ModelValue.PropertyDefinitions.Recursive.Name, InputProperties, false);

            // A MethodFilter in plan data is passed to the command; without one the command
            // receives null.
            string methodFilter = ClientExecutionPlanContext.PropertyExistsInPlanData("MethodFilter") ? plandata.MethodFilter : null;
            // The filter fields and the Folder input decide which items the command selects.
            var queryFields = RuntimeHelper.GetFilterFields(InputProperties);
            var command = ReadCommands.GetListItemsCommand(ClientExecutionPlanContext, queryFields, InputProperties.GetFolderValue(), null, methodFilter, null, null, isTerminal);
            executionPlan.Commands.Add(command);
            executionPlan.ClientExecutionPlanContext = ClientExecutionPlanContext;
            return executionPlan;
        }

        /// <summary>
        /// The items the list's view given by the ViewTitle input selects, with its fields.
        /// </summary>
        public IExecutionPlan GetListItemsByViewExecutionPlan()
        {
            var viewTitle = InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.ViewTitle.Name);
            if (string.IsNullOrEmpty(viewTitle))
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, ModelValue.PropertyDefinitions.ViewTitle.DisplayName));

            // The views are read with the list, so the view step can take its fields.
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals()
                .Concat(new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.List, object>>[] { l => Microsoft.SharePoint.Client.ClientObjectQueryableExtension.Include(l.Views, v => v.Title, v => v.ViewFields) })
                .ToArray();

            // The base plan holds the list read at index 0 and the items read after it.
            var executionPlan = (SPExecutionPlan)BuildBasicGetListItemsExecutionPlan(true);
            // Inserting at index 1 makes the view step run after the list and its views are loaded
            // but before the items read.
            executionPlan.Commands.Insert(1, ListReadCommands.GetListViewFieldsByViewTitleCommand(ClientExecutionPlanContext, viewTitle, false));
            return executionPlan;
        }

        /// <summary>
        /// The items the inputs select, with the RowLimit and Recursive method options.
        /// </summary>
        public IExecutionPlan GetListItemsWithMethodOptionsExecutionPlan()
        {
            // Builds the same plan as GetListItemsPlan; RowLimit and Recursive are read inside the
            // shared builder.
            return BuildBasicGetListItemsExecutionPlan(true);
        }

        /// <summary>
        /// The role assignments of the list item given by the ID input.
        /// </summary>
        public IExecutionPlan GetPermissionsOnListItemByIdExecutionPlan()
        {
            int id;
            // A missing or non-integer ID throws before the plan or any plan data is touched.
            if (!int.TryParse(InputProperties.GetPropertyStringValue(ModelValue.PropertyDefinitions.Id.Name), out id))
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "ID"));

            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            ClientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            ClientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();
            executionPlan.Commands.Add(ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, (Guid)ClientExecutionPlanContext.PlanData.ListId, false, false));
            // The permissions command follows the list read, so the item is looked up in the list
            // loaded by the first command.
            executionPlan.Commands.Add(ReadCommands.GetPermissionsCommand(ClientExecutionPlanContext, id, true));
            executionPlan.ClientExecutionPlanContext = ClientExecutionPlanContext;
            return executionPlan;
        }
    }
}
