/*
 * Builds, without running it, the plan that restores one document to an earlier version. It
 * validates the numeric item id and the "_UIVersionString" input, and stores the requested label
 * on the plan data. It then queues four commands on the shared execution context: read the list,
 * read the item, read its document, and restore the version.
 */
using System;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using ReadCommands = SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans.ReadCommands;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    public partial class UpdatePlanIndex : SPListItemPlanBase
    {
        public IExecutionPlan RestoreVersionByIdExecutionPlan()
        {
            // Dynamic plan data on the context: ListId is read from it here, and VersionLabel is
            // written to it below.
            dynamic item = ClientExecutionPlanContext.PlanData;

            var plan = new SPExecutionPlan(ClientExecutionPlanContext);

            string inputId = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            var folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            string inputVersion = InputProperties.GetPropertyStringValue("_UIVersionString");

            Guid listId = item.ListId;

            // Any id that isn't an integer, such as "abc", or an empty id, throws here with the
            // "null or empty" message.
            if (!int.TryParse(inputId, out int sharePointItemId))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
            }

            if (string.IsNullOrEmpty(inputVersion))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldNullorEmpty, "_UIVersionString"));
            }

            // The label, such as "3.0", goes on the plan data and is not passed to
            // RestoreVersionCommand as an argument.
            item.VersionLabel = inputVersion;

            SPClientCommand getList = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);

            SPClientCommand getItem = Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, sharePointItemId, folder, false, true);

            SPClientCommand getDocument = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);

            SPClientCommand restoreVersion = UpdateCommands.RestoreVersionCommand(ClientExecutionPlanContext, true);

            // The restore is queued last, after the three reads.
            plan.Commands.Add(getList);
            plan.Commands.Add(getItem);
            plan.Commands.Add(getDocument);
            plan.Commands.Add(restoreVersion);

            return plan;
        }
    }
}
