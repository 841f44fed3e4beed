/*
 * Builds execution plans that publish, unpublish or approve one document in a SharePoint list,
 * finding it either by file name and folder or by numeric item ID. Each method reads its input
 * properties and stores the values the final command needs on the context's shared plan data: the
 * check-in comment, or the approval type and comments. It then checks the identifier and throws if
 * it is unusable. Finally it appends four commands in a fixed order: fetch the list by the plan
 * data's list ID, fetch the item, fetch its document, then run the publish, unpublish or approve
 * command.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    public partial class UpdatePlanIndex : SPListItemPlanBase
    {
        /// <summary>
        /// This method returns the command used to Publish an document and check-in the major version. 
        /// </summary>
        /// <returns>Returns an instance of IExecutionPlan</returns>
        public IExecutionPlan PublishDocumentExcecutionPlan()
        {
            // The update commands built below receive only the context and a flag, so values meant
            // for them travel through this shared plan data object rather than through parameters.
            var planData = ClientExecutionPlanContext.PlanData;
            var spExecutionPath = new SPExecutionPlan(ClientExecutionPlanContext);

            var linkFilename = InputProperties.GetPropertyStringValue("LinkFilename");
            var checkInComment = InputProperties.GetPropertyStringValue("_CheckinComment");
            var folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            Guid listId = planData.ListId;

            // The comment is stored before the file name is checked, so when the check throws, the
            // plan data already carries the new comment.
            planData.CheckInComment = checkInComment;

            // Only the file name is required; a null or empty folder name is passed on to the item
            // lookup unchanged.
            if (string.IsNullOrEmpty(linkFilename))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            var getListCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            // The item is found by its file name inside the given folder, which lets the same name
            // exist in different folders of the list.
            var getListItemCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, linkFilename, folderName, false, true);
            var getFileCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            var publishDocumentCommand = UpdateCommands.PublishDocumentCommand(ClientExecutionPlanContext, true);

            spExecutionPath.Commands.Add(getListCommand);
            spExecutionPath.Commands.Add(getListItemCommand);
            spExecutionPath.Commands.Add(getFileCommand);
            spExecutionPath.Commands.Add(publishDocumentCommand);

            // Returns the plan with its four commands in order, so the list, item and file lookups
            // come before the publish command.
            return spExecutionPath;
        }

        /// <summary>
        /// This method returns the command used to Publish a document and check-in the major version. 
        /// </summary>
        /// <returns>Returns an instance of IExecutionPlan</returns>
        public IExecutionPlan PublishDocumentByIdExcecutionPlan()
        {
            // Same as the name-based publish plan, but the item is found by its numeric ID, so no
            // folder is read.
            var planData = ClientExecutionPlanContext.PlanData;
            var spExecutionPath = new SPExecutionPlan(ClientExecutionPlanContext);

            var listItemIdProp = InputProperties.GetPropertyStringValue("ID");
            var checkInComment = InputProperties.GetPropertyStringValue("_CheckinComment");
            Guid listId = planData.ListId;
            planData.CheckInComment = checkInComment;

            // int.TryParse fails on null, empty, non-numeric or out-of-range text such as "abc" or
            // "2147483648", and each failure throws the same null-or-empty error. It accepts
            // surrounding spaces and a sign, so "-5" parses to -5 and gets through.
            var checkParseListItem = int.TryParse(listItemIdProp, out int listItemId);

            if (!checkParseListItem)
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "ID"));
            }

            var getListCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            // The folder is passed as an empty string because the numeric ID alone identifies the
            // item.
            var getListItemCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, listItemId, string.Empty, false, true);
            var getFileCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            var publishDocumentCommand = UpdateCommands.PublishDocumentCommand(ClientExecutionPlanContext, true);

            spExecutionPath.Commands.Add(getListCommand);
            spExecutionPath.Commands.Add(getListItemCommand);
            spExecutionPath.Commands.Add(getFileCommand);
            spExecutionPath.Commands.Add(publishDocumentCommand);

            return spExecutionPath;
        }

        /// <summary>
        /// This method returns the command used to UnPublish a document. 
        /// </summary>
        /// <returns>Returns an instance of IExecutionPlan</returns>
        public IExecutionPlan UnPublishDocumentExcecutionPlan()
        {
            var planData = ClientExecutionPlanContext.PlanData;
            var spExecutionPath = new SPExecutionPlan(ClientExecutionPlanContext);

            var linkFilename = InputProperties.GetPropertyStringValue("LinkFilename");
            // Unpublishing takes no comment from the input; the empty string overwrites any
            // comment already held on the shared plan data.
            var checkInComment = string.Empty;
            var folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            Guid listId = planData.ListId;
            planData.CheckInComment = checkInComment;

            // As with publishing, only the file name is checked; the folder is passed to the
            // lookup as given.
            if (string.IsNullOrEmpty(linkFilename))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            var getListCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            var getListItemCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, linkFilename, folderName, false, true);
            var getFileCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            // The same list, item and file lookups are used as for publishing; only the last
            // command differs.
            var unPublishDocumentCommand = UpdateCommands.UnPublishDocumentCommand(ClientExecutionPlanContext, true);

            spExecutionPath.Commands.Add(getListCommand);
            spExecutionPath.Commands.Add(getListItemCommand);
            spExecutionPath.Commands.Add(getFileCommand);
            spExecutionPath.Commands.Add(unPublishDocumentCommand);

            return spExecutionPath;
        }

        /// <summary>
        /// This method returns the command used to UnPublish a document using id. 
        /// </summary>
        /// <returns>Returns an instance of IExecutionPlan</returns>
        public IExecutionPlan UnPublishDocumentExcecutionByIdPlan()
        {
            var planData = ClientExecutionPlanContext.PlanData;
            var spExecutionPath = new SPExecutionPlan(ClientExecutionPlanContext);

            // Reads the ID through PropertyDefinitions.Id.Name, and the error below uses its
            // DisplayName, where the publish-by-ID plan uses the literal "ID" for both.
            var listItemIdProp = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            var checkInComment = string.Empty;
            Guid listId = planData.ListId;
            // Sets an empty check-in comment, as in the name-based unpublish plan.
            planData.CheckInComment = checkInComment;
            var checkParseListItem = int.TryParse(listItemIdProp, out int listItemId);

            if (!checkParseListItem)
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
            }

            var getListCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            var getListItemCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, listItemId, string.Empty, false, true);
            var getFileCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            var unPublishDocumentCommand = UpdateCommands.UnPublishDocumentCommand(ClientExecutionPlanContext, true);

            spExecutionPath.Commands.Add(getListCommand);
            spExecutionPath.Commands.Add(getListItemCommand);
            spExecutionPath.Commands.Add(getFileCommand);
            spExecutionPath.Commands.Add(unPublishDocumentCommand);

            return spExecutionPath;
        }


        /// <summary>
        /// This method returns the command used to Aprove a document using Id. 
        /// </summary>
        /// <returns>Returns an instance of IExecutionPlan</returns>
        public IExecutionPlan AproveContentByIdExcecutionPlan()
        {
            var planData = ClientExecutionPlanContext.PlanData;
            var spExecutionPath = new SPExecutionPlan(ClientExecutionPlanContext);

            var listItemIdProp = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            var approveComment = InputProperties.GetPropertyStringValue("_ModerationComments");
            var approveStatus = InputProperties.GetPropertyStringValue("_ModerationStatus");
            // Matching is case-insensitive, so "approved" and "APPROVED" give the same value.
            // Enum.TryParse also accepts a numeric string such as "99" even if no member has that
            // value. A null or empty status fails.
            var checkParseApprovalStatus = Enum.TryParse(approveStatus, true, out ContentApprovalTypes contentApprovalType);

            if (!checkParseApprovalStatus)
            {
                // A bad status throws a plain Exception formatted with the invariant culture, not
                // an ArgumentException. Because it is checked before the ID, this error wins when
                // both inputs are bad.
                throw new Exception(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.error_ContentTypesApprovalTypeNotFound, approveStatus));
            }

            Guid listId = planData.ListId;
            // The approval type and comments are stored here for the approve command, which reads
            // them from the shared plan data. They are written before the ID is checked, so they
            // stay set even if that check throws.
            planData.ApprovalType = contentApprovalType;
            planData.ApproverComments = approveComment;


            // The ID is parsed the same way as in the other by-ID plans, with the same whitespace
            // and sign rules.
            var checkParseListItem = int.TryParse(listItemIdProp, out int listItemId);

            if (!checkParseListItem)
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
            }

            var getListCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            var getListItemCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, listItemId, string.Empty, false, true);
            var getFileCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            // The approve command is the last of the four; it acts on the item and document loaded
            // by the commands added before it.
            var approveContentCommand = UpdateCommands.ApproveContentCommand(ClientExecutionPlanContext, true);

            spExecutionPath.Commands.Add(getListCommand);
            spExecutionPath.Commands.Add(getListItemCommand);
            spExecutionPath.Commands.Add(getFileCommand);
            spExecutionPath.Commands.Add(approveContentCommand);

            return spExecutionPath;
        }
    }
}
