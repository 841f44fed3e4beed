/*
 * Builds SharePoint client execution plans for four document operations: recycling a document
 * found by file name, restoring a recycle bin item by its id, and checking out a document found by
 * list item id or by file name. Each method reads its inputs from InputProperties, puts retrieval
 * settings and flags on the shared dynamic PlanData of ClientExecutionPlanContext, and adds
 * commands to a new SPExecutionPlan in the order they must run. Where a list is read, it is added
 * before the item, and the item or recycle bin item is read before the change is applied. Each
 * method returns the plan without running it.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.ClientCommands;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Extensions.System;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    public partial class UpdatePlanIndex : SPListItemPlanBase
    {
        /// <summary>
        /// Reads the file name, the folder and the two optional K2_Int flags, which default to
        /// false when absent. It then queues a list read, an item read by name, and the recycle
        /// command. ignoreMissingDocument goes to both the item read and the recycle command.
        /// </summary>
        public IExecutionPlan RecycleDocumentExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            #region Retrieve Input

            var name = InputProperties.GetPropertyStringValue(SharePointField.LinkFilename);
            var ignoreMissingDocument = ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreMissingDocument", InputProperties, false);
            var deleteCheckedOutDocument = ServiceObjectHelper.GetPropertyValue("K2_Int_DeleteCheckedOutDocument", InputProperties, false);
            var folder = InputProperties.GetFolderValue();
            Guid siteListId = planData.ListId;

            #endregion

            #region List

            // Id and Title are set as the list retrievals only when PlanData has no ListRetrievals
            // yet, so retrievals placed there earlier are kept.
            if (!ClientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                planData.ListRetrievals = new Expression<Func<List, object>>[] {
                    l => l.Id,
                    l => l.Title
                };
            }

            // This is set unconditionally, overwriting any earlier value, so a missing list is not
            // ignored in this plan.
            planData.IgnoreMissingList = false;

            SPClientCommand listCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, siteListId);

            executionPlan.Commands.Add(listCommand);

            #endregion

            #region Item

            // Besides the item id, these load the file, its check-out type, and the parent list's
            // base type and root folder name. They are stored in PlanData for the item command to
            // use.
            var listItemRetrievals = new Expression<Func<ListItem, object>>[] {
                item => item.Id,
                item => item.File,
                item => item.File.CheckOutType,
                item => item.ParentList.BaseType,
                item => item.ParentList.RootFolder.Name
            };

            planData.ListItemRetrievals = listItemRetrievals;
            SPClientCommand listItemCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, name, folder, ignoreMissingDocument);

            executionPlan.Commands.Add(listItemCommand);

            #endregion

            SPClientCommand recycleCommand = UpdateCommands.RecycleDocumentCommand(ClientExecutionPlanContext, ignoreMissingDocument, deleteCheckedOutDocument);

            executionPlan.Commands.Add(recycleCommand);

            return executionPlan;
        }

        /// <summary>
        /// The recycle bin item id must parse as a Guid. An absent or malformed value throws
        /// ArgumentException with the document-not-found message and the property's display name.
        /// No list is read here.
        /// </summary>
        public IExecutionPlan RestoreDocumentExcecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            #region Retrieve Input

            var fileId = Guid.Empty;
            if (!Guid.TryParse(InputProperties.GetPropertyStringValue(PropertyDefinitions.RecycleBinItemId.Name),
                out fileId))
                throw new ArgumentException(
                    string.Format(Resources.error_DocumentNotFoundErrorMessage,
                        PropertyDefinitions.RecycleBinItemId.DisplayName));

            #endregion

            #region Recycle Bin Item

            var recycleBinItemRetrievals = Operations.SPRecycleBin.Plans.PropertyRetrievals.GetDefaultRecycleBinRetrievals();

            planData.RecycleBinItemRetrievals = recycleBinItemRetrievals;

            // The item is fetched by id using the default recycle bin retrievals stored in
            // PlanData just above.
            SPClientCommand recycleBinItemByIdCommand = Operations.SPRecycleBin.Plans.ReadCommands.GetRecycleBinItemByIdCommand(ClientExecutionPlanContext, fileId);

            executionPlan.Commands.Add(recycleBinItemByIdCommand);

            #endregion

            // The restore command is given only the context, not the id, so it must follow the
            // read command that loads the item.
            SPClientCommand undoDeleteCommand = Operations.SPRecycleBin.Plans.UpdateCommands.RestoreRecycleBinItemByIdCommand(ClientExecutionPlanContext);

            executionPlan.Commands.Add(undoDeleteCommand);

            return executionPlan;
        }

        /// <summary>
        /// Checks out a document found by its numeric list item id, using the list from
        /// PlanData.ListId.
        /// </summary>
        public IExecutionPlan CheckOutDocumentByIdExcecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            #region Retrieve Input

            // An absent value gives false; any other string is passed through CastToBool.
            var useCheckedOutVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedOutVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedOutVersion.Name).CastToBool() : false;
            var id = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            Guid siteListId = planData.ListId;

            // This is stored in PlanData before the id is validated, so it is already set even if
            // the method then throws.
            planData.UseCheckedOutVersion = useCheckedOutVersion;

            int itemId;
            // Any id that does not parse as an int throws, including non-numeric text such as
            // "abc". The message used is the null-or-empty field message.
            if (!int.TryParse(id, out itemId))
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));

            #endregion

            var listCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, siteListId);

            var listItemByIdCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, itemId);

            // Both commands take only the context, so they act on the item loaded by the commands
            // added before them.
            var getDocumentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext);
            var checkOutDocumentCommand = UpdateCommands.CheckOutDocumentCommand(ClientExecutionPlanContext);

            // The order of these Add calls is the run order: list, item, document, check-out.
            executionPlan.Commands.Add(listCommand);
            executionPlan.Commands.Add(listItemByIdCommand);
            executionPlan.Commands.Add(getDocumentCommand);
            executionPlan.Commands.Add(checkOutDocumentCommand);

            return executionPlan;
        }

        /// <summary>
        /// Checks out a document found by file name within the input folder, with the same
        /// four-command sequence as the by-id plan.
        /// </summary>
        public IExecutionPlan CheckOutDocumentExcecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            SPExecutionPlan executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            #region Retrieve Input

            var useCheckedOutVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedOutVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedOutVersion.Name).CastToBool() : false;
            var name = InputProperties.GetPropertyStringValue(SharePointField.LinkFilename);
            var folder = InputProperties.GetFolderValue();
            Guid siteListId = planData.ListId;

            planData.UseCheckedOutVersion = useCheckedOutVersion;

            #endregion

            var listCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, siteListId);

            // Unlike the recycle plan, this passes no ignore-missing flag and sets no
            // ListItemRetrievals in PlanData before the lookup.
            var listItemByNameCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, name, folder);
            
            var getDocumentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext);
            var checkOutDocumentCommand = UpdateCommands.CheckOutDocumentCommand(ClientExecutionPlanContext);

            executionPlan.Commands.Add(listCommand);
            executionPlan.Commands.Add(listItemByNameCommand);
            executionPlan.Commands.Add(getDocumentCommand);
            executionPlan.Commands.Add(checkOutDocumentCommand);

            return executionPlan;
        }
    }
}
