/*
 * Builds SharePoint execution plans that rename a document, discard its check-out, or restore an
 * earlier version, finding the document either by file name within a folder or by numeric item ID.
 * Each method reads and checks its inputs from InputProperties and writes the values the final
 * update command needs onto the shared PlanData object. It then queues four commands in the same
 * order: load the list by the GUID already held in PlanData, find the list item, load it as a
 * document, and run the update. The update commands are given only the context and a flag, never
 * the item, the name or the new value, so the state they act on comes through
 * ClientExecutionPlanContext and its PlanData.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Web;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    using SourceCode.SharePoint15.Client.Extensions.System;
    public partial class UpdatePlanIndex : SPListItemPlanBase
    {
        /// <summary>
        /// Renames a document found by LinkFilename in an optional folder. The folder value is
        /// passed to the lookup unchanged, even when it is null or empty.
        /// </summary>
        public IExecutionPlan RenameDocumentExcecutionPlan()
        {
            var sourceObject = ClientExecutionPlanContext.PlanData;

            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            // Both inputs are checked before any command is built, so a missing value throws an
            // ArgumentException and no plan is returned.
            var newName = InputProperties.GetPropertyStringValue("K2_Int_NewName");

            if (string.IsNullOrEmpty(newName)) throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "K2_Int_NewName"));
            // RenameDocomentCommand is given no new name, so this assignment is how the value
            // reaches it.
            sourceObject.NewFileName = newName;

            var documentName = InputProperties.GetPropertyStringValue("LinkFilename");

            if (string.IsNullOrEmpty(documentName)) throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));

            var folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            // The list id comes from PlanData rather than from the inputs, so it must already be
            // set there before this method runs.
            var listId = (Guid)sourceObject.ListId;

            var listbyId = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);

            var documentbyName = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, documentName, folder, false, true);

            var documentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);

            var renameDocumentCommand = UpdateCommands.RenameDocomentCommand(ClientExecutionPlanContext, true);

            // The list is queued first, then the item lookup, then the document load, and the
            // rename comes last.
            plan.Commands.Add(listbyId);
            plan.Commands.Add(documentbyName);
            plan.Commands.Add(documentCommand);
            plan.Commands.Add(renameDocumentCommand);
            return plan;
        }

        /// <summary>
        /// Renames a document found by its integer item ID instead of by file name and folder.
        /// </summary>
        public IExecutionPlan RenameDocumentByIdExcecutionPlan()
        {
            var sourceObject = ClientExecutionPlanContext.PlanData;

            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            var newName = InputProperties.GetPropertyStringValue("K2_Int_NewName");

            if (string.IsNullOrEmpty(newName)) throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "K2_Int_NewName"));
            sourceObject.NewFileName = newName;

            var documentIdString = InputProperties.GetPropertyStringValue("ID");
            int documentId;
            // TryParse fails on a missing, empty or non-numeric ID such as "abc", and each of
            // these throws the same null-or-empty message. An input of "12" gives documentId 12.
            if (!int.TryParse(documentIdString, out documentId)) throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));

            var listId = (Guid)sourceObject.ListId;

            var listbyId = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);

            // The lookup by ID takes no folder, so string.Empty is passed where the name-based
            // lookup takes a folder.
            var documentbyId = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, documentId, string.Empty, false, true);

            var documentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);

            var renameDocumentCommand = UpdateCommands.RenameDocomentCommand(ClientExecutionPlanContext, true);
            plan.Commands.Add(listbyId);
            plan.Commands.Add(documentbyId);
            plan.Commands.Add(documentCommand);
            plan.Commands.Add(renameDocumentCommand);

            return plan;
        }


        /// <summary>
        /// Discards the check-out of a document found by item ID and passes the UseCheckedInVersion
        /// choice on to the discard command.
        /// </summary>
        public IExecutionPlan DiscardDocumentCheckOutByIdExcecutionPlan()
        {
            var sourceObject = ClientExecutionPlanContext.PlanData;

            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            var documentIdString = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            // When the input is absent (null), the value defaults to false. Any other value,
            // including an empty string, goes through CastToBool. The property is read twice, once
            // for the null test and once for the cast.
            var useCheckedInVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name).CastToBool() : false;

            var listId = (Guid)sourceObject.ListId;
            // The discard command reads this choice from PlanData.
            sourceObject.UseCheckedInVersion = useCheckedInVersion;


            int documentId;

            // The error message here uses the property's DisplayName, while the rename-by-ID path
            // names the field with the literal "ID".
            if (!int.TryParse(documentIdString, out documentId)) throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));


            var listbyId = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);

            var documentbyId = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, documentId, string.Empty, false, true);

            var documentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);

            var discardCheckOutCommand = UpdateCommands.DiscardDocumentCheckOutCommand(ClientExecutionPlanContext, true);

            plan.Commands.Add(listbyId);
            plan.Commands.Add(documentbyId);
            plan.Commands.Add(documentCommand);
            plan.Commands.Add(discardCheckOutCommand);

            return plan;
        }


        /// <summary>
        /// Discards the check-out of a document found by LinkFilename and folder, with the same
        /// UseCheckedInVersion handling as the lookup by ID.
        /// </summary>
        public IExecutionPlan DiscardDocumentCheckOutExcecutionPlan()
        {
            var sourceObject = ClientExecutionPlanContext.PlanData;

            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            var documentName = InputProperties.GetPropertyStringValue("LinkFilename");
            var useCheckedInVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name).CastToBool() : false;
            var folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            var listId = (Guid)sourceObject.ListId;

            // This value is written before LinkFilename is checked, so a failed check still leaves
            // UseCheckedInVersion changed on PlanData.
            sourceObject.UseCheckedInVersion = useCheckedInVersion;

            if (string.IsNullOrEmpty(documentName)) throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));


            var listbyId = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);

            var documentbyName = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, documentName, folder, false, true);

            var documentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);

            var discardCheckOutCommand = UpdateCommands.DiscardDocumentCheckOutCommand(ClientExecutionPlanContext, true);
            plan.Commands.Add(listbyId);
            plan.Commands.Add(documentbyName);
            plan.Commands.Add(documentCommand);
            plan.Commands.Add(discardCheckOutCommand);

            return plan;
        }

        /// <summary>
        /// Restores a document, found by LinkFilename and folder, to the version named by
        /// _UIVersionString.
        /// </summary>
        public IExecutionPlan RestoreVersionExecutionPlan()
        {
            var sourceObject = ClientExecutionPlanContext.PlanData;

            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            var documentName = InputProperties.GetPropertyStringValue("LinkFilename");

            var folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            var version = InputProperties.GetPropertyStringValue("_UIVersionString");

            var listId = (Guid)sourceObject.ListId;


            if (string.IsNullOrEmpty(documentName)) throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
            // The file name and the version label are both required. Either one being null or
            // empty throws before PlanData is touched.
            if (string.IsNullOrEmpty(version)) throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "_UIVersionString"));

            // The label is stored as given, for example "2.0", and RestoreVersionCommand takes it
            // from PlanData.
            sourceObject.VersionLabel = version;

            var listbyId = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);


            var documentbyName = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, documentName, folder, false, true);

            var documentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);

            var restoreVersionCommand = UpdateCommands.RestoreVersionCommand(ClientExecutionPlanContext, true);

            plan.Commands.Add(listbyId);
            plan.Commands.Add(documentbyName);
            plan.Commands.Add(documentCommand);
            // The restore command is queued last, after the list, item and document loads.
            plan.Commands.Add(restoreVersionCommand);
            return plan;
        }
    }
}
