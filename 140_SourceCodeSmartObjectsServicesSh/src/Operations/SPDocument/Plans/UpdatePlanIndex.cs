/*
 * Builds SharePoint client execution plans for two document operations: sending a document to the
 * recycle bin by its item Id, and updating a document's metadata after finding it by file name.
 * Each method reads the input properties and writes settings into the dynamic PlanData of the
 * shared context. It then appends commands to a new SPExecutionPlan in a fixed order: read the
 * list by the ListId already in PlanData, read the item, optionally resolve a content type, and
 * finally recycle or update. Every command is built from the same context whose PlanData these
 * methods fill.
 */
#region Using Directives

using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public partial class UpdatePlanIndex : SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.SPListItemPlanBase
    {
        #region Constructor

        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters) : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters) { }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the recycle plan as three commands: list read, item read by the numeric Id input,
        /// then recycle. Both K2_Int flags are read with false as the fallback value.
        /// </summary>
        public IExecutionPlan RecycleDocumentByIdExecutionPlan()
        {
            dynamic planData = base.ClientExecutionPlanContext.PlanData;
            SPExecutionPlan ep = new SPExecutionPlan(base.ClientExecutionPlanContext);
            var id = base.InputProperties.GetPropertyStringValue(Common.Constants.SharePointField.Id);
            var ignoreMissing = Common.ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreMissingDocument", base.InputProperties, false);
            var deleteCheckedOut = Common.ServiceObjectHelper.GetPropertyValue("K2_Int_DeleteCheckedOutDocument", base.InputProperties, false);
            // First get the list by Id
            Guid listId = planData.ListId;
            if (!base.ClientExecutionPlanContext.PropertyExistsInPlanData("ListRetrivals"))
            {
                // Only Id and Title are requested for the list, and they are written only when the
                // context reports no such entry in PlanData.
                planData.ListRetrievals = new Expression<Func<Microsoft.SharePoint.Client.List, object>>[] { l => l.Id, l => l.Title };
            }
            // The list must exist, whereas a missing item can be ignored through the ignoreMissing
            // flag.
            planData.IgnoreMissingList = false;
            SPClientCommand readListCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(base.ClientExecutionPlanContext, listId, false, false);
            ep.Commands.Add(readListCommand);

            // If the List has retrieved successfully then we have everything we need to get the item
            // Get the item by Id
            planData.ListItemRetrievals = new Expression<Func<Microsoft.SharePoint.Client.ListItem, object>>[] { item => item.Id, item => item.File, item => item.File.CheckOutType, item => item.ParentList.BaseType, item => item.ParentList.RootFolder.Name };
            // int.Parse throws FormatException for a non-numeric Id and ArgumentNullException for
            // null, so the plan is never returned in those cases. The retrievals above load the
            // file, its checkout type, the list base type and the root folder name together with
            // the item.
            SPClientCommand readItemCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(base.ClientExecutionPlanContext, int.Parse(id), null, ignoreMissingItem: ignoreMissing, isTerminal: true);
            ep.Commands.Add(readItemCommand);

            // Gets both flags and true. It is added after the item read, so it comes after that
            // read in the plan.
            SPClientCommand recycleCommand = UpdateCommands.RecycleDocumentCommand(base.ClientExecutionPlanContext, ignoreMissing, deleteCheckedOut, true);
            ep.Commands.Add(recycleCommand);

            return ep;
        }

        /// <summary>
        /// Builds the update plan: list read, item lookup by file name inside the folder input, an
        /// optional content type lookup, then the field update.
        /// </summary>
        public IExecutionPlan UpdateDocumentMetadataExecutionPlan()
        {
            dynamic planData = base.ClientExecutionPlanContext.PlanData;
            SPExecutionPlan ep = new SPExecutionPlan(base.ClientExecutionPlanContext);
            var newTitle = base.InputProperties.GetPropertyStringValue(Common.Constants.SharePointField.LinkFilename);
            var newName = base.InputProperties.GetPropertyStringValue(Common.Models.Definitions.Properties.PropertyDefinitions.NewName.Name);
            var title = base.InputProperties.GetPropertyStringValue(Common.Constants.SharePointField.Title);
            var folderPath = base.InputProperties.GetFolderValue();
            var continueCheckedOut = Common.ServiceObjectHelper.GetPropertyValue("K2_Int_ContinueIfCheckedOut", base.InputProperties, false);

            // First get the list by Id
            Guid listId = planData.ListId;
            // Fields is reset to the QueryFields value already held in PlanData.
            planData.Fields = planData.QueryFields;
            planData.ContinueIfCheckedOut = continueCheckedOut;
            
            // NewName falls back to the current file name. For example, LinkFilename "a.docx" with
            // no NewName gives NewName "a.docx".
            if (string.IsNullOrEmpty(newName))
            {
                planData.NewName = newTitle;
            }
            else {
                planData.NewName = newName;
            }
            
            // The item is looked up by this name, so an empty value stops planning. PlanData has
            // already been changed by the time this check runs.
            if (string.IsNullOrEmpty(newTitle)) {
                throw new ArgumentException(Common.Models.Definitions.Properties.PropertyDefinitions.Title.Name);
            }
            planData.IgnoreMissingList = false;
            SPClientCommand readListCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(base.ClientExecutionPlanContext, listId, false, false);
            ep.Commands.Add(readListCommand);
            // If the List has retrieved successfully then we have everything we need to get the item
            // Get the item by name
            SPClientCommand readItemCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(base.ClientExecutionPlanContext, newTitle, folderPath, false, true);
            ep.Commands.Add(readItemCommand);
            // Only populated input properties become runtime fields.
            IList<RuntimeField> runtimeFields = RuntimeHelper.GetPopulatedInputPropertiesAsRumtimeFields(base.ClientExecutionPlanContext.Context, base.InputProperties);
            for(int i = 0; i < runtimeFields.Count; i++)
            {
                RuntimeField field = runtimeFields[i];
                // The internal name is matched case-insensitively, so "ContentType" matches. A
                // field with a null value is skipped.
                if (field.InternalName.ToLower().Equals("contenttype") && field.Value != null)
                {
                    ep.Commands.Add(Operations.SPContentTypes.Plans.ReadCommands.GetContentTypeByNameOrId(base.ClientExecutionPlanContext, field.Value.ToString(), listId, false));
                    // Removing the entry keeps the content type out of the fields passed to
                    // UpdateListItem. Breaking straight after means only the first match is
                    // handled and the shifted indexes are never read.
                    runtimeFields.RemoveAt(i);
                    break;
                }
            }

            // Added last, so it follows the content type read when one was queued.
            SPClientCommand updateCommand = Operations.SPListItem.Plans.UpdateCommands.UpdateListItem(base.ClientExecutionPlanContext, base.InputProperties, runtimeFields, isTerminal: true, folder: folderPath);
            ep.Commands.Add(updateCommand);

            return ep;
        }
        #endregion
    }
}
