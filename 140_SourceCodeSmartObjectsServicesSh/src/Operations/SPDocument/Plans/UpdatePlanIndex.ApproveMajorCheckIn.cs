/*
 * Builds SharePoint client execution plans that either approve a document's content or check in a
 * major version of it. Each method reads and validates input properties, writes its settings into
 * the shared dynamic PlanData of ClientExecutionPlanContext, and reads the ListId already stored
 * there. It then queues four commands in a fixed order: load the list, locate the item (by file
 * name and folder, or by numeric id), get its document, and apply the approval or check-in. The
 * final command takes only the context, so the PlanData values must be set before the plan is
 * returned.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Extensions.System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Globalization;
using Resources = SourceCode.SmartObjects.Services.SharePoint.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
	public partial class UpdatePlanIndex : SPListItem.Plans.SPListItemPlanBase
	{
		public IExecutionPlan AproveContentExcecutionPlan()
		{
			dynamic planData = ClientExecutionPlanContext.PlanData;
			var plan = new SPExecutionPlan(ClientExecutionPlanContext);

			string linkName = InputProperties.GetPropertyStringValue("LinkFilename");
            string comments = InputProperties.GetPropertyStringValue("_ModerationComments");
            string content = InputProperties.GetPropertyStringValue("_ModerationStatus");
            string folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            // The parse ignores case, so "approved" matches a member; null, empty or unknown names
            // throw. A numeric string such as "5" also parses, even if no member has that value.
            if (!Enum.TryParse<ContentApprovalTypes>(content, true, out var contentStatus))
            {
                throw new Exception(string.Format(CultureInfo.InvariantCulture, Resources.error_ContentTypesApprovalTypeNotFound, content));
            }

            // PlanData is dynamic, so this conversion happens at run time; a missing or non-Guid
            // ListId fails here rather than at compile time.
            Guid listId = planData.ListId;

            // These are written before the LinkFilename check, so a failed validation still leaves
            // the approval type and comments in PlanData.
            planData.ApprovalType = contentStatus;
            planData.ApproverComments = comments;

            if (string.IsNullOrEmpty(linkName))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            // The item is looked up by file name within the given folder; the approve command gets
            // no item or list arguments of its own and works from the context.
            SPClientCommand getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            SPClientCommand getItemListCommand = SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, linkName, folder, false, true);
            SPClientCommand getDocumentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            SPClientCommand approveContentCommand = UpdateCommands.ApproveContentCommand(ClientExecutionPlanContext, true);

            plan.Commands.Add(getListCommand);
            plan.Commands.Add(getItemListCommand);
            plan.Commands.Add(getDocumentCommand);
            plan.Commands.Add(approveContentCommand);

			return plan;

		}


		public IExecutionPlan CheckInMajorVersionByIdExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            string id = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            string comments = InputProperties.GetPropertyStringValue("_CheckinComment");
            // A missing property gives false; otherwise the text is converted with CastToBool. The
            // property is read twice to test for null first.
            bool useCheckOut = InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name) != null && InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name).CastToBool();
            

            Guid listId = planData.ListId;

            // The check-in type is always MajorCheckIn and the checkout is never retained, so
            // callers cannot request a minor check-in or keep the file checked out.
            planData.RetainCheckOut = false;
            planData.UseCheckedInVersion = useCheckOut;
            planData.CheckInComment = comments;
            planData.CheckInType = CheckinType.MajorCheckIn;


            // Null, empty, non-numeric or overflowing ids such as "3000000000" all throw here,
            // each with the same "null or empty" message.
            if (!int.TryParse(id, out var itemId))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
            }

            SPClientCommand getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            // Lookup is by numeric id, so the folder argument is passed as an empty string.
            SPClientCommand getItemListCommand = SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, itemId, string.Empty, false, true);
            SPClientCommand getDocumentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            SPClientCommand checkInExcecuteQueryCommand = UpdateCommands.CheckInDocumentCommand(ClientExecutionPlanContext, true);

            plan.Commands.Add(getListCommand);
            plan.Commands.Add(getItemListCommand);
            plan.Commands.Add(getDocumentCommand);
            plan.Commands.Add(checkInExcecuteQueryCommand);
            return plan;
        }

        /// <summary>
        /// Same settings as the by-id plan, but the item is found by its file name inside the
        /// optional folder.
        /// </summary>
        public IExecutionPlan CheckInMajorVersionExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            string linkName = InputProperties.GetPropertyStringValue("LinkFilename");
            string comments = InputProperties.GetPropertyStringValue("_CheckinComment");
            bool useCheckOut = InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name) != null && InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name).CastToBool();
            string folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);

            Guid listId = planData.ListId;

            planData.RetainCheckOut = false;
            planData.UseCheckedInVersion = useCheckOut;
            planData.CheckInComment = comments;
            planData.CheckInType = CheckinType.MajorCheckIn;



            // This check runs after PlanData has already been updated with the check-in settings.
            if (string.IsNullOrEmpty(linkName))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            SPClientCommand getListCommand = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            SPClientCommand getItemListCommand = SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, linkName, folder, false, true);
            SPClientCommand getDocumentCommand = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            SPClientCommand checkInExcecuteQueryCommand = UpdateCommands.CheckInDocumentCommand(ClientExecutionPlanContext, true);

            plan.Commands.Add(getListCommand);
            plan.Commands.Add(getItemListCommand);
            plan.Commands.Add(getDocumentCommand);
            plan.Commands.Add(checkInExcecuteQueryCommand);
            return plan;
        }

    }
}
