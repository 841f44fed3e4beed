/*
 * Builds SharePoint execution plans that check in a document, located either by its numeric list
 * item id or by its file name within an optional folder. Each method reads the check-in options
 * from the input properties and stores them, along with a derived check-in type, on the shared
 * plan data. It then validates the item key and queues four commands in a fixed order: get the
 * list, get the item, get its document, check it in. The list id is taken from the plan data, so
 * it must be set there before either method runs.
 */
using System;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SharePoint15.Client.Extensions.System;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;

// Ignore Spelling: id

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    public partial class UpdatePlanIndex : SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.SPListItemPlanBase
    {
        /// <summary>
        /// Builds the check-in plan for a document addressed by its list item id, which must parse
        /// as an integer.
        /// </summary>
        public IExecutionPlan CheckInDocumentByIdExcecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            SPExecutionPlan plan = new SPExecutionPlan(ClientExecutionPlanContext);

            string id = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            string comment = InputProperties.GetPropertyStringValue("_CheckinComment");
            // An absent property yields false; a present one is converted with CastToBool. The
            // same pattern sets the next three flags.
            bool retainCheckout = InputProperties.GetPropertyStringValue(PropertyDefinitions.RetainCheckout.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.RetainCheckout.Name).CastToBool() : false;
            bool useCheckedInVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name).CastToBool() : false;
            bool overwriteMinorVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.OverwriteMinorVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.OverwriteMinorVersion.Name).CastToBool() : false;
            bool checkInMinorVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.CheckInMinorVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.CheckInMinorVersion.Name).CastToBool() : false;

            // The list id is read from, not written to, the plan data, so a caller must have
            // supplied it already.
            Guid listId = planData.ListId;

            // These values go onto the shared plan data rather than into command arguments, so the
            // commands built from the same context can read them.
            planData.RetainCheckOut = retainCheckout;
            planData.UseCheckedInVersion = useCheckedInVersion;
            planData.CheckInComment = comment;

            CheckinType checkInType;
            // Overwriting a minor version takes precedence over every other flag. For example,
            // overwrite true gives OverwriteCheckIn; only checkInMinor true gives MinorCheckIn;
            // neither set with retainCheckout true gives OverwriteCheckIn; all false gives
            // MajorCheckIn.
            if (checkInMinorVersion | overwriteMinorVersion)
            {
                checkInType = overwriteMinorVersion ? CheckinType.OverwriteCheckIn : CheckinType.MinorCheckIn;
            }
            else
            {
                checkInType = retainCheckout ? CheckinType.OverwriteCheckIn : CheckinType.MajorCheckIn;
            }
            planData.CheckInType = checkInType;

            int listItemId;

            // A null, empty or non-numeric id such as "12a" throws here, after the plan data has
            // already been written but before any command is created.
            if (!int.TryParse(id, out listItemId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
            }

            SPClientCommand getlistCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            // The parsed integer id locates the item inside the list fetched by the previous
            // command.
            SPClientCommand getListItemCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, listItemId, string.Empty, false, true);
            SPClientCommand getDocumentCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans.ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            SPClientCommand checkInCommand = UpdateCommands.CheckInDocumentCommand(ClientExecutionPlanContext, true);

            // The commands are added in lookup order: list, item, document, then the check-in
            // itself.
            plan.Commands.Add(getlistCommand);
            plan.Commands.Add(getListItemCommand);
            plan.Commands.Add(getDocumentCommand);
            plan.Commands.Add(checkInCommand);

            return plan;
        }

        /// <summary>
        /// Builds the same four-step check-in plan, but finds the item by its LinkFilename value
        /// and folder instead of by id.
        /// </summary>
        public IExecutionPlan CheckInDocumentExcecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            SPExecutionPlan plan = new SPExecutionPlan(ClientExecutionPlanContext);

            string fileName = InputProperties.GetPropertyStringValue("LinkFilename");
            string comment = InputProperties.GetPropertyStringValue("_CheckinComment");
            bool retainCheckout = InputProperties.GetPropertyStringValue(PropertyDefinitions.RetainCheckout.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.RetainCheckout.Name).CastToBool() : false;
            bool useCheckedInVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name).CastToBool() : false;
            bool overwriteMinorVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.OverwriteMinorVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.OverwriteMinorVersion.Name).CastToBool() : false;
            bool checkInMinorVersion = InputProperties.GetPropertyStringValue(PropertyDefinitions.CheckInMinorVersion.Name) != null ? InputProperties.GetPropertyStringValue(PropertyDefinitions.CheckInMinorVersion.Name).CastToBool() : false;
            // The folder is not validated and is passed as-is to the name lookup, so it may be
            // null.
            string folder = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            planData.RetainCheckOut = retainCheckout;
            planData.UseCheckedInVersion = useCheckedInVersion;
            planData.CheckInComment = comment;
            Guid listId = planData.ListId;

            CheckinType checkInType;
            // The check-in type is chosen exactly as in the id-based plan, so the two methods must
            // be kept in step.
            if (checkInMinorVersion | overwriteMinorVersion)
            {
                checkInType = overwriteMinorVersion ? CheckinType.OverwriteCheckIn : CheckinType.MinorCheckIn;
            }
            else
            {
                checkInType = retainCheckout ? CheckinType.OverwriteCheckIn : CheckinType.MajorCheckIn;
            }
            planData.CheckInType = checkInType;

            // Only a null or empty file name is rejected; the plan data has already been updated
            // by this point.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            SPClientCommand getlistCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            // The item is looked up by file name within the given folder, replacing the id lookup
            // used by the other plan.
            SPClientCommand getListItemCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, fileName, folder, false, true);
            SPClientCommand getDocumentCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans.ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            SPClientCommand checkInCommand = UpdateCommands.CheckInDocumentCommand(ClientExecutionPlanContext, true);

            plan.Commands.Add(getlistCommand);
            plan.Commands.Add(getListItemCommand);
            plan.Commands.Add(getDocumentCommand);
            plan.Commands.Add(checkInCommand);

            return plan;
        }
    }
}
