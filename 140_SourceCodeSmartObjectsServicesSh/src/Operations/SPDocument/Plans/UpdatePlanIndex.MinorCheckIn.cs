/*
 * Builds SharePoint client execution plans that check in a document as a minor version, or
 * overwrite the current minor version. One method finds the list item by numeric id and the other
 * by file name. Both read optional flags from the input properties and write them, with the
 * check-in type and comment, into the shared dynamic plan data from ClientExecutionPlanContext.
 * They then queue four commands: load the list, load the item, read its document and check it in.
 * The plan data must already hold a ListId Guid before either method runs.
 */
using ISPClientCommand = SourceCode.SharePoint15.Client.ISPClientCommand;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Extensions;
using SourceCode.SharePoint15.Client.Extensions.System;
using SourceCode.SharePoint15.Client.ObjectModel;
using SourceCode.SharePoint15.Client.ObjectModel.Read.Models;
using SourceCode.SharePoint15.Client.ObjectModel.Update.Models;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
  public partial class UpdatePlanIndex : SPListItemPlanBase
  {
    public IExecutionPlan CheckInMinorVersionByIdExecutionPlan()
    {
      var rawData = ClientExecutionPlanContext.PlanData;
      var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
      var fieldValue1 = InputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
      // A missing flag defaults to false, and a present value is converted with CastToBool. The
      // same pattern gives UseCheckedInVersion and RetainCheckout.
      var minorOverwrite = (InputProperties.GetPropertyStringValue(PropertyDefinitions.OverwriteMinorVersion.Name) != null) ? InputProperties.GetPropertyStringValue(PropertyDefinitions.OverwriteMinorVersion.Name).CastToBool() : false;
      var useCheckedInVersion = (InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name) != null) ? InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name).CastToBool() : false;
      var retainCheckout = (InputProperties.GetPropertyStringValue(PropertyDefinitions.RetainCheckout.Name) != null) ? InputProperties.GetPropertyStringValue(PropertyDefinitions.RetainCheckout.Name).CastToBool() : false;
      // The unboxing cast needs ListId to be a Guid in the plan data, so any other value fails
      // here at runtime.
      var listId = ((Guid)((dynamic)rawData).ListId);
      ((dynamic)rawData).RetainCheckOut = retainCheckout;
      ((dynamic)rawData).UseCheckedInVersion = useCheckedInVersion;
      ((dynamic)rawData).OverWriteCurrentMinorVersion = minorOverwrite;
      ((dynamic)rawData).CheckInType = CheckinType.MinorCheckIn;
      ((dynamic)rawData).CheckInComment = string.Empty;

      // This replaces the MinorCheckIn written just above. For example, OverwriteMinorVersion
      // "true" gives OverwriteCheckIn, while an absent flag leaves MinorCheckIn.
      var checkInType = minorOverwrite ? CheckinType.OverwriteCheckIn : CheckinType.MinorCheckIn;

      ((dynamic)rawData).CheckInType = checkInType;

      int itemId;
      // Id must parse as an int: "12" gives 12, while null, empty, "abc" or values beyond the int
      // range throw. By then the plan data has already been changed.
      if (!int.TryParse(fieldValue1, out itemId))
      {
        throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
      }

      var getList = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
      // The list item is looked up by the parsed id and an empty string.
      var getItem = SPListItem.Plans.ReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, itemId, string.Empty, false, true);
      var readFile = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
      var checkInFile = UpdateCommands.CheckInDocumentCommand(ClientExecutionPlanContext, true);

      // Commands are queued as list, item, document, check-in. The item, document and check-in
      // commands take no list or item argument, so they depend on what earlier steps leave in the
      // plan context.
      executionPlan.Commands.Add(getList);
      executionPlan.Commands.Add(getItem);
      executionPlan.Commands.Add(readFile);
      executionPlan.Commands.Add(checkInFile);

      return executionPlan;
    }

    public IExecutionPlan CheckInMinorVersionExecutionPlan()
    {
      var rawData = ClientExecutionPlanContext.PlanData;
      var executionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
      // The file name comes from the LinkFilename input property rather than from a property
      // definition.
      var fileName = InputProperties.GetPropertyStringValue("LinkFilename");
      var minorOverwrite = (InputProperties.GetPropertyStringValue(PropertyDefinitions.OverwriteMinorVersion.Name) != null) ? InputProperties.GetPropertyStringValue(PropertyDefinitions.OverwriteMinorVersion.Name).CastToBool() : false;
      var useCheckedInVersion = (InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name) != null) ? InputProperties.GetPropertyStringValue(PropertyDefinitions.UseCheckedInVersion.Name).CastToBool() : false;
      var retainCheckout = (InputProperties.GetPropertyStringValue(PropertyDefinitions.RetainCheckout.Name) != null) ? InputProperties.GetPropertyStringValue(PropertyDefinitions.RetainCheckout.Name).CastToBool() : false;

      // Unlike the by-id plan, which always stores an empty comment, this passes the caller's
      // comment through even when it is null.
      var checkInComment = InputProperties.GetPropertyStringValue("_CheckinComment");
      var listId = ((Guid)((dynamic)rawData).ListId);
      ((dynamic)rawData).RetainCheckOut = retainCheckout;
      ((dynamic)rawData).UseCheckedInVersion = useCheckedInVersion;
      ((dynamic)rawData).OverWriteCurrentMinorVersion = minorOverwrite;
      ((dynamic)rawData).CheckInType = CheckinType.MinorCheckIn;

      ((dynamic)rawData).CheckInComment = checkInComment;
      // The same rule as the by-id plan picks OverwriteCheckIn only when the overwrite flag is
      // true.
      var checkInType = minorOverwrite ? CheckinType.OverwriteCheckIn : CheckinType.MinorCheckIn;

      ((dynamic)rawData).CheckInType = checkInType;
      // Only null or empty names are rejected, so a name made only of whitespace passes to the
      // lookup.
      if (string.IsNullOrEmpty(fileName))
      {
        throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));
      }

      var getList = SPList.Plans.ReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
      // The item is found by file name instead of id. The remaining commands are built exactly as
      // in the by-id plan.
      var getItem = SPListItem.Plans.ReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, fileName, string.Empty, false, true);
      var readFile = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
      var checkInFile = UpdateCommands.CheckInDocumentCommand(ClientExecutionPlanContext, true);

      executionPlan.Commands.Add(getList);
      executionPlan.Commands.Add(getItem);
      executionPlan.Commands.Add(readFile);
      executionPlan.Commands.Add(checkInFile);

      return executionPlan;
    }
  }
}
