/*
 * Builds execution plans that read SharePoint document sets from a list. Each public method writes
 * settings onto the shared plan data of the client execution plan context and checks its inputs.
 * It then returns an SPExecutionPlan whose commands are added in order, each plan beginning with
 * the command that fetches the list by its id. A single set is found by LinkFilename or by numeric
 * Id, and the document-reading plans append commands for the set's items and then its documents.
 * Plan data is changed in place, so the values set here are what the added commands later read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Helpers;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocumentSet.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    /// <summary>
    /// Holds no state of its own; every method works through the ClientExecutionPlanContext and
    /// InputProperties supplied by SPListItemPlanBase.
    /// </summary>
    public class ReadPlanIndex : SPListItemPlanBase
    {
        /// <summary>
        /// Hands every argument straight to the base class; nothing else is initialized here.
        /// </summary>
        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        /// <summary>
        /// Plan for one document set named by the LinkFilename input, optionally inside the Folder
        /// input, made of two commands: list lookup, then item lookup by name.
        /// </summary>
        public IExecutionPlan GetDocumentSetExecutionPlan()
        {
            var planData = ClientExecutionPlanContext.PlanData;

            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var linkName = InputProperties.GetPropertyStringValue("LinkFilename");
            var folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            Guid listId = planData.ListId;

            // Validation happens before plan data is touched, so a missing name throws
            // ArgumentException and leaves FileSystemObjectType unchanged.
            if (string.IsNullOrEmpty(linkName))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            // Every method in this class sets FileSystemObjectType to Invalid on the shared plan
            // data before building its commands.
            planData.FileSystemObjectType = FileSystemObjectType.Invalid;

            var getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);
            var getDocumetSet = SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, linkName, folderName, false, true);

            // The list command goes first, so the item lookup added after it comes second in the
            // plan.
            executionPlan.Commands.Add(getListCommand);
            executionPlan.Commands.Add(getDocumetSet);

            return executionPlan;
        }

        /// <summary>
        /// Plan that lists document sets in the list, with optional CAML filtering and optional
        /// paging; the paging commands are added only when pagingEnabled is true and both page
        /// values are positive.
        /// </summary>
        public IExecutionPlan GetDocumentSetsExecutionPlan(bool pagingEnabled)
        {
            var planData = ClientExecutionPlanContext.PlanData;

            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            planData.Folder = folderName;
            planData.PreOrderd = true;
            planData.UseCSOMPagingIndex = true;
            // Recursion comes from the K2_Int_Recursive input and defaults to false when that
            // value is not supplied.
            planData.RecursiveAll = ServiceObjectHelper.GetPropertyValue<bool>("K2_Int_Recursive", InputProperties, false);

            Guid listId = planData.ListId;
            // Only input properties that carry values become query fields.
            planData.QueryFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(ClientExecutionPlanContext.Context, InputProperties);
            planData.IsDocumentSetCommand = false;
            planData.FileSystemObjectType = FileSystemObjectType.Invalid;
            var getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);

            executionPlan.Commands.Add(getListCommand);

            // Filter settings are built only when a method filter string is present; otherwise
            // CAMLLogicalFilter and PropertyTypeAsStrings are left as they were.
            if (!string.IsNullOrEmpty(planData.MethodFilter))
            {
                var fieldsfilter = RuntimeHelper.GetFilterFields(InputProperties);

                LogicalFilter logicalFilter = FilterObjects.GetLogicalFilter(planData.MethodFilter);
                planData.CAMLLogicalFilter = new CAMLLogicalFilter(logicalFilter, fieldsfilter);

                // LookupAlphaNumericFields is overwritten only when the filter yielded some, so an
                // empty result keeps any earlier value.
                if (FilterObjects.LookupAlphaNumericFields.Any())
                {
                    planData.LookupAlphaNumericFields = FilterObjects.LookupAlphaNumericFields;
                }
                // Since the Object Browser don't provide a dynamic CSOM filter component, with input
                // parameters types, we need to override it at runtime... not so good, but right now its
                // the only way to go.
                var propertyTypeAsStrings = new Dictionary<string, string>();
                // Maps each property name to its typeasstring metadata; properties without that
                // entry are skipped, and Dictionary.Add throws if two properties share a name.
                foreach (var property in InputProperties)
                {
                    if (property.MetaData.ServiceProperties["typeasstring"] != null)
                    {
                        var propTypeAsString = property.MetaData.ServiceProperties["typeasstring"].ToString();
                        propertyTypeAsStrings.Add(property.Name, propTypeAsString);
                    }
                }
                planData.PropertyTypeAsStrings = propertyTypeAsStrings;
            }

            var getDocumentSets = SPListItem.Plans.ReadCommands.GetDocumentSets(ClientExecutionPlanContext, true);

            executionPlan.Commands.Add(getDocumentSets);

            // Both stay null when paging is disabled, so the plan is just the list lookup plus
            // GetDocumentSets.
            uint? pageSize = null;
            uint? pageNumber = null;

            if (pagingEnabled)
            {
                pageNumber = planData.PageNumber;
                pageSize = planData.PageSize;

                // A null compares as false here, so a missing value also skips paging. Example:
                // page 2 with size 50 adds the two paging commands, while page 0 or size 0 returns
                // the two-command plan.
                if (pageNumber > 0 && pageSize > 0)
                {
                    // adding extra fields for sorting options
                    var fieldsfilter = RuntimeHelper.GetFilterFields(InputProperties);
                    var fields = RuntimeHelper.BuildBasicRuntimeFieldListFromProperties(InputProperties);

                    planData.InputPropertyFilterFields = fieldsfilter;
                    planData.MethodFilterFields = fields;
                    // Each request is capped at one page of rows.
                    planData.RowLimit = planData.PageSize;
                    planData.IsDocSetQuery = true;
                    // Marks the first command, the list lookup, as terminal once paging is in use.
                    executionPlan.Commands.ElementAt(0).IsTerminal = true;

                    // Runs after GetDocumentSets and finds where the requested page starts over
                    // REST, using the context's timeout, site URL and OAuth token; the paged,
                    // sorted read is added right after it.
                    executionPlan.Commands.Add(SPListItem.Plans.ReadCommands.CalculatePagingStartIdPositionCommandREST(ClientExecutionPlanContext, listId, pageNumber, pageSize, ClientExecutionPlanContext.Context.ServiceTimeOut, ClientExecutionPlanContext.Context.SiteUrl, ClientExecutionPlanContext.Context.OAuthToken));
                    executionPlan.Commands.Add(SPListItem.Plans.ReadCommands.GetPagedAndSortedDocumentSets(ClientExecutionPlanContext, true));
                    // Returns the four-command paged plan; the return below gives the two-command
                    // plan.
                    return executionPlan;
                }
            }

            return executionPlan;
        }

        /// <summary>
        /// Plan that reads the documents inside one document set named by LinkFilename. It makes
        /// four commands in order: list, set item by name, the set's list items, then the
        /// documents.
        /// </summary>
        public IExecutionPlan GetDocumentSetDocumentsExecutionPlan()
        {
            var planData = ClientExecutionPlanContext.PlanData;

            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var linkName = InputProperties.GetPropertyStringValue("LinkFilename");
            var folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            Guid listId = planData.ListId;

            planData.IsDocumentSetCommand = false;
            planData.FileSystemObjectType = FileSystemObjectType.Invalid;

            // Unlike the single-set method, plan data is already changed before this check, so a
            // failed call still leaves IsDocumentSetCommand false and FileSystemObjectType
            // Invalid.
            if (string.IsNullOrEmpty(linkName))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            var getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);
            var getDocumetSet = SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, linkName, folderName, false, true);
            var getDocumentSetItems = SPListItem.Plans.ReadCommands.GetListItemsForDocumentSet(ClientExecutionPlanContext, true);
            var getDocuments = SPDocument.Plans.ReadCommands.GetDocumentsCommand(ClientExecutionPlanContext, true);

            executionPlan.Commands.Add(getListCommand);
            executionPlan.Commands.Add(getDocumetSet);
            executionPlan.Commands.Add(getDocumentSetItems);
            executionPlan.Commands.Add(getDocuments);

            return executionPlan;
        }

        /// <summary>
        /// Same four-step chain as the name-based documents plan, but the set is found by the
        /// numeric Id input within the Folder input.
        /// </summary>
        public IExecutionPlan GetDocumentSetDocumentsByIdExecutionPlan()
        {
            var planData = ClientExecutionPlanContext.PlanData;

            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var id = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            var folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            Guid listId = planData.ListId;
            planData.IsDocumentSetCommand = false;
            planData.FileSystemObjectType = FileSystemObjectType.Invalid;

            // Id must parse as an int. For example "12" passes, while "12.0", an empty value or a
            // number outside the int range throws ArgumentException.
            if (!int.TryParse(id, out int intId))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidIdFormat, PropertyDefinitions.Id.DisplayName));
            }

            var getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);
            var getDocumetSet = SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, intId, folderName, false, true);
            var getDocumentSetItems = SPListItem.Plans.ReadCommands.GetListItemsForDocumentSet(ClientExecutionPlanContext, true);
            var getDocuments = SPDocument.Plans.ReadCommands.GetDocumentsCommand(ClientExecutionPlanContext, true);

            executionPlan.Commands.Add(getListCommand);
            executionPlan.Commands.Add(getDocumetSet);
            executionPlan.Commands.Add(getDocumentSetItems);
            executionPlan.Commands.Add(getDocuments);

            return executionPlan;
        }

        /// <summary>
        /// Two-command plan for one document set by numeric Id. The Id is validated before plan
        /// data is touched, and the item lookup gets an empty folder instead of the Folder input.
        /// </summary>
        public IExecutionPlan GetDocumentSetExecutionByIdPlan()
        {
            var planData = ClientExecutionPlanContext.PlanData;

            var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            var id = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            Guid listId = planData.ListId;
            if (!int.TryParse(id, out var intId))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidIdFormat, PropertyDefinitions.Id.DisplayName));
            }
            planData.FileSystemObjectType = FileSystemObjectType.Invalid;

            var getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);
            var getDocumetSet = SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, intId, string.Empty, false, true);

            executionPlan.Commands.Add(getListCommand);
            executionPlan.Commands.Add(getDocumetSet);

            return executionPlan;
        }
    }
}
