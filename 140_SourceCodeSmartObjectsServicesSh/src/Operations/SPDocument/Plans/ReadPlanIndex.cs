/*
 * Builds SharePoint client execution plans that read documents and their versions from a list or
 * document library. Each public method stores values in the shared dynamic
 * ClientExecutionPlanContext.PlanData, such as retrieval expressions, row limits, query fields and
 * input values, and then returns an SPExecutionPlan. Plans for single documents add a list
 * command, then a list item command, then a document command, and the version plan adds a version
 * command after these. Query-style methods delegate to the list item ReadPlanIndex and then append
 * their own commands. PlanData must already hold ListId, QueryFields and MethodFilter where a
 * method reads them, because they are read without any check.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using ReadPlanIndexUtilities = SourceCode.SmartObjects.Services.SharePoint15.Common.ServiceObjectHelper;
using ListReadCommands = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands;
using ListPropertyRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.PropertyRetrievals;
using ListItemReadCommands = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands;
using ListItemReadPlanIndex = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadPlanIndex;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    /// <summary>
    /// Plan builder for document reads, sharing its context, service properties, input properties
    /// and parameters with the list item plan builder so it can hand off whole plans to it.
    /// </summary>
    public class ReadPlanIndex : SPListItemPlanBase
    {
        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters) : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        /// <summary>
        /// Looks up the item by file name and folder when DocumentLibrary is true, or by numeric ID
        /// otherwise. It then appends document and version commands, so the plan ends with the
        /// version named by the _UIVersionString input.
        /// </summary>
        public IExecutionPlan GetVersionExecutionPlan(bool DocumentLibrary = false)
        {
            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            dynamic plandata = ClientExecutionPlanContext.PlanData;
            Guid listId = plandata.ListId;

            // Whatever this lookup returns is stored as PlanData.VersionLabel, which is where the
            // version command can find the requested label.
            var UIVersion = ReadPlanIndexUtilities.GetPropertyValue("_UIVersionString", InputProperties);

            plandata.VersionLabel = UIVersion;

            //Get the List
            SPClientCommand listCommand = ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);
            // Commands are appended in the order list, item, document, version.
            plan.Commands.Add(listCommand);

            if (DocumentLibrary)
            {
                // FileName and Folder are written to PlanData before the empty check, so PlanData
                // already holds them when the exception is thrown. Only the file name is required,
                // and an empty folder is passed through as is.
                string FileName = InputProperties.GetPropertyStringValue("LinkFilename");
                string Folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

                plandata.FileName = FileName;
                plandata.Folder = Folder;

                if (string.IsNullOrEmpty(FileName))
                {
                    throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
                }

                //Get Item By Name.
                SPClientCommand listItemCommand = ListItemReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, FileName, Folder, false, true);
                plan.Commands.Add(listItemCommand);
            }
            else
            {
                string ID = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
                string Folder = InputProperties.GetFolderValue();

                plandata.ID = ID;

                // The ID is validated in two steps: an empty ID gives the null-or-empty error, and
                // an ID that is not an integer gives the invalid-format error. For example, "12"
                // gives itemId 12, "" gives the first error and "abc" gives the second.
                if (string.IsNullOrEmpty(ID))
                {
                    throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
                }

                int itemId;
                if (!int.TryParse(ID, out itemId))
                {
                    throw new ArgumentException(string.Format(Resources.error_InvalidIdFormat, PropertyDefinitions.Id.DisplayName));
                }

                //Get Item By Id.
                SPClientCommand listItemCommand = ListItemReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, itemId, string.Empty, false, true);
                // The by-ID lookup passes an empty string for the folder argument.
                plan.Commands.Add(listItemCommand);
            }

            //Get the Document
            var getDocumentCommand = Plans.ReadCommands.GetDocumentCommand(ClientExecutionPlanContext);
            plan.Commands.Add(getDocumentCommand);

            //Get the Version
            var getVersionCommand = Plans.ReadCommands.GetVersionCommand(ClientExecutionPlanContext);
            plan.Commands.Add(getVersionCommand);

            return plan;
        }

        /// <summary>
        /// Reads one document by integer ID. The list is loaded with minimal retrievals, and the
        /// item is loaded with its content type, its file and the file's parent list details. The
        /// IgnoreMissingDocument input, false when absent, is passed to the item command.
        /// </summary>
        public IExecutionPlan GetDocumentByIdExecutionPlan()
        {
            int ID;
            // A missing ID reads as null or empty and fails TryParse, so it reports the invalid
            // required input error rather than a null-or-empty error. For example, "7" parses to
            // 7, while "7.0" throws.
            if (!int.TryParse(InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out ID))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidRequiredInputProperty, "ID"));
            }

            bool ignoreMissingDocument = ReadPlanIndexUtilities.GetPropertyValue(PropertyDefinitions.IgnoreMissingDocument.Name, InputProperties, false);

            dynamic planData = ClientExecutionPlanContext.PlanData;
            // These retrievals are placed in PlanData rather than passed as arguments, so the list
            // and item commands built below can pick them up from the shared context.
            planData.ListRetrievals = ListPropertyRetrievals.GetMinimalListRetrievals();

            Guid listId = planData.ListId;

            //Get the List
            SPClientCommand listCommand = ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);

            //Get the ListItem
            planData.ListItemRetrievals = new Expression<Func<ListItem, object>>[]
            {
                item => item.ContentType,
                item => item.File,
                item => item.File.ListItemAllFields,
                item => item.File.ListItemAllFields.ContentType.Id,
                item => item.File.ListItemAllFields.ContentType.Name,
                item => item.File.ListItemAllFields.ParentList.RootFolder.ServerRelativeUrl,
                item => item.File.ListItemAllFields.ParentList.BaseType,
                item => item.ParentList.RootFolder.Name,
                item => item.ContentType.Id,
                item => item.ParentList.Id
            };
            // The ignoreMissingDocument flag is passed through to the item command, which decides
            // how a missing item is handled.
            SPClientCommand itemCommand = ListItemReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, ID, string.Empty, ignoreMissingDocument);

            //Get the Document
            SPClientCommand documentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext);

            // The collection initializer adds the three commands in list, item, document order.
            var plan = new SPExecutionPlan(ClientExecutionPlanContext)
            {
                Commands =
                {
                    listCommand,
                    itemCommand,
                    documentCommand
                },
            };

            return plan;
        }

        /// <summary>
        /// Builds a query over the list's items and appends a command that fetches the documents.
        /// When the request targets a single ID, it narrows the query to one row searched across
        /// all folders.
        /// </summary>
        public IExecutionPlan GetDocumentsExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            IList<RuntimeField> columns = planData.QueryFields;

            // An integer FSObjType field is added to the query columns so that each returned row
            // carries its file system object type.
            var fileSystemObjectTypeField = new RuntimeField("FSObjType", 0)
            {
                TypeAsString = "Integer",
            };
            columns.Add(fileSystemObjectTypeField);

            var id = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            var filter = FilterObjects.GetLogicalFilter(planData.MethodFilter);
            List<ValueExpression> valueExprs = FilterObjects.GetValuesByPropertyName(filter, "ID");

            // A request counts as a single-item lookup when an ID input is given, or when the
            // method filter is an Equals on ID with exactly one value. For example, the filter ID
            // = 5 gives RowLimit 1, RecursiveAll true and no FSObjType column. A filter on another
            // property with no ID input keeps the column and leaves the row limit unchanged.
            if (!string.IsNullOrEmpty(id) || (filter is SourceCode.SmartObjects.Client.Filters.Equals && filter.Left.Name == "ID" && valueExprs.Count == 1))
            {
                planData.RowLimit = 1U;
                planData.RecursiveAll = true;
                columns.Remove(fileSystemObjectTypeField);
            }

            // The basic list items plan is built with false, and then the documents command is
            // appended so it comes after the item query.
            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
            var plan = p.BuildBasicGetListItemsExecutionPlan(false);
            plan.Commands.Add(ReadCommands.GetDocumentsCommand(ClientExecutionPlanContext));

            return plan;
        }

        /// <summary>
        /// This is the by-name counterpart of GetDocumentByIdExecutionPlan, with the same
        /// retrievals and command order. Here LinkFilename and Folder are passed to the item
        /// command without an empty check.
        /// </summary>
        public IExecutionPlan GetDocumentExecutionPlan()
        {
            string fileName = InputProperties.GetPropertyStringValue("LinkFilename");
            string folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            bool ignoreMissingDocument = ReadPlanIndexUtilities.GetPropertyValue(PropertyDefinitions.IgnoreMissingDocument.Name, InputProperties, false);

            dynamic planData = ClientExecutionPlanContext.PlanData;
            planData.ListRetrievals = ListPropertyRetrievals.GetMinimalListRetrievals();

            Guid listId = planData.ListId;

            //Get the List
            SPClientCommand listCommand = ListReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId);

            //Get the ListItem
            planData.ListItemRetrievals = new Expression<Func<ListItem, object>>[]
            {
                item => item.ContentType,
                item => item.File,
                item => item.File.ListItemAllFields,
                item => item.File.ListItemAllFields.ContentType.Id,
                item => item.File.ListItemAllFields.ContentType.Name,
                item => item.File.ListItemAllFields.ParentList.RootFolder.ServerRelativeUrl,
                item => item.File.ListItemAllFields.ParentList.BaseType,
                item => item.ParentList.RootFolder.Name,
                item => item.ContentType.Id,
                item => item.ParentList.Id
            };
            SPClientCommand itemCommand = ListItemReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, fileName, folder, ignoreMissingDocument);

            //Get the Document
            SPClientCommand documentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext);

            var plan = new SPExecutionPlan(ClientExecutionPlanContext)
            {
                Commands =
                {
                    listCommand,
                    itemCommand,
                    documentCommand
                },
            };

            return plan;
        }

        /// <summary>
        /// Adds the integer FSObjType column to the query fields, then returns the list item
        /// builder's basic plan built with true, without appending a document command.
        /// </summary>
        public IExecutionPlan GetDocumentsMetadataExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            IList<RuntimeField> columns = planData.QueryFields;

            columns.Add(new RuntimeField("FSObjType", 0)
            {
                TypeAsString = "Integer",
            });

            ListItemReadPlanIndex p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);

            return p.BuildBasicGetListItemsExecutionPlan(true);
        }

        /// <summary>
        /// This method and the metadata methods that follow add nothing of their own. Each builds a
        /// list item ReadPlanIndex over the same context and inputs and returns one of its plans
        /// unchanged.
        /// </summary>
        public IExecutionPlan GetDocumentsMetadataWithoutLookupValuesExecutionPlan()
        {
            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
            return p.GetListItemsWithoutLookupValuesPlan();
        }

        public IExecutionPlan GetDocumentMetadataExecutionPlan()
        {
            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
            return p.GetListItemByNamePlan();
        }

        public IExecutionPlan GetDocumentMetdataWithoutLookupValuesPlan()
        {
            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
            return p.GetListItemByNameWithoutLookupValuesPlan();
        }

        public IExecutionPlan GetDocumentMetadataByIdExecutionPlan()
        {
            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);

            return p.GetListItemByIdPlan();
        }

        public IExecutionPlan GetDocumentMetadataByIdWithoutLookupValuesExecutionPlan()
        {
            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);

            return p.GetListItemByIdWithoutLookupValuesPlan();
        }

        /// <summary>
        /// Adds the FSObjType column, as GetDocumentsMetadataExecutionPlan does, before handing off
        /// to the list item builder's method-options plan.
        /// </summary>
        public IExecutionPlan GetDocumentsMetadataWithOptionsExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            IList<RuntimeField> columns = planData.QueryFields;

            columns.Add(new RuntimeField("FSObjType", 0)
            {
                TypeAsString = "Integer",
            });

            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);

            return p.GetListItemsWithMethodOptionsExecutionPlan();
        }

        public IExecutionPlan GetDocumentsMetadataForLookupsExecutionPlan()
        {
            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);

            return p.GetListItemsForLookupPlan();
        }

        /// <summary>
        /// Lists folder items across the whole library. PlanData is set to the Folder object type,
        /// a row limit, recursive search and minimal document retrievals. The basic items plan is
        /// then built with true, and a folders command built with a null argument is appended to
        /// it.
        /// </summary>
        public IExecutionPlan GetFolderListItemsExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            // The row limit comes from the RowLimit input when present, and otherwise from the
            // configured DocumentsThrottle. The value is cast to uint because PlanData.RowLimit is
            // given a uint, matching the 1U set in GetDocumentsExecutionPlan.
            uint rowLimit = (uint)ReadPlanIndexUtilities.GetPropertyValue(PropertyDefinitions.RowLimit.Name, InputProperties, SharePointService.Configuration.DocumentsThrottle);

            planData.FileSystemObjectType = FileSystemObjectType.Folder;
            planData.RowLimit = rowLimit;
            planData.RecursiveAll = true;
            planData.ListItemRetrievals = PropertyRetrievals.GetMinimalListItemRetrievalsForDocument();

            var p = new ListItemReadPlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);

            var plan = p.BuildBasicGetListItemsExecutionPlan(true);
            var commandToGetFolders = ListItemReadCommands.GetListItemFoldersCommand(ClientExecutionPlanContext, null);
            plan.Commands.Add(commandToGetFolders);

            return plan;
        }
    }
}
