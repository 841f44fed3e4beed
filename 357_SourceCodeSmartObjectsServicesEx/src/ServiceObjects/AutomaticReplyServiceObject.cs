/*
 * Exposes a mailbox's automatic-reply (out-of-office) settings as a SmartObject with a Load and an
 * Update method, backed by either Microsoft Graph or Exchange Web Services depending on
 * ServiceSettings.IsMSGraph. DescribeSchema registers the object, its eight properties and both
 * methods. Execute starts from the table returned by the base Execute and dispatches on
 * ExecutingMethod: Load fills a single row, and Update applies only the inputs that carry a value.
 * Two helpers convert Graph's zone-tagged date-times to and from server local time.
 */
using System;
using System.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
  /// <summary>
  /// Provides all methods related to Automatic Reply.
  /// </summary>
  internal class AutomaticReplyServiceObject : ExchangeServiceObject<AutomaticReplyServiceObject.AutomaticReplyMethod>
  {
    /// <summary>
    /// Each member is both the method identifier passed to SoFactory.CreateMethod and a case in
    /// Execute's switch, so a new member needs both a schema method and a case.
    /// </summary>
    internal enum AutomaticReplyMethod
    {
      Load,
      Update
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomaticReplyServiceObject"/> class.
    /// </summary>
    /// <param name="serviceSettings">The service settings.</param>
    public AutomaticReplyServiceObject(ExchangeServiceSettings serviceSettings)
      : base(serviceSettings)
    {
    }

    /// <summary>
    /// Describes schema and adds it to service instance.
    /// </summary>
    /// <param name="serviceInstance">The service instance.</param>
    public override void DescribeSchema(ServiceInstance serviceInstance)
    {
      Requires.NotNull(serviceInstance, nameof(serviceInstance));

      // Read the nested calls inside-out: the innermost creates the service object and each outer
      // AddProperty adds one property to it. AllowExternalOutOfOffice is added first and
      // IsScheduled last.
      ServiceObject exchangeAutoReply = ServiceObjectExtensions.AddProperty(
        ServiceObjectExtensions.AddProperty(
          ServiceObjectExtensions.AddProperty(
            ServiceObjectExtensions.AddProperty(
                      ServiceObjectExtensions.AddProperty(
          ServiceObjectExtensions.AddProperty(
                          ServiceObjectExtensions.AddProperty(
                            ServiceObjectExtensions.AddProperty(SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectAutomaticReply, CommonNameOf.ServiceObjectAutomaticReply, true),
              Constants.ServiceProps.PropAllowExternalOutOfOffice, CommonNameOf.PropAllowExternalOutOfOffice, SoType.YesNo),
              Constants.ServiceProps.PropAllowContactsOnly, CommonNameOf.PropAllowContactsOnly, SoType.YesNo),
                    Constants.ServiceProps.PropStartDate, CommonNameOf.PropStartDate, SoType.DateTime),
              Constants.ServiceProps.PropEndDate, CommonNameOf.PropEndDate, SoType.DateTime),
                      Constants.ServiceProps.PropInternalReply, CommonNameOf.PropInternalReply, SoType.Memo),
              Constants.ServiceProps.PropExternalReply, CommonNameOf.PropExternalReply, SoType.Memo),
                    Constants.ServiceProps.PropIsOof, CommonNameOf.PropIsOOF, SoType.YesNo),
              Constants.ServiceProps.PropIsScheduled, CommonNameOf.PropIsScheduled, SoType.YesNo);

      exchangeAutoReply.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(AutomaticReplyServiceObject).FullName);

      // Method Load
      Method loadMethod;
      // Load is a Read method with no inputs that returns all eight properties.
      loadMethod = SoFactory.CreateMethod(AutomaticReplyMethod.Load, CommonNameOf.MethodLoad, MethodType.Read);
      exchangeAutoReply.Methods.Create(loadMethod);
      _ = loadMethod.AddReturn(Constants.ServiceProps.PropAllowExternalOutOfOffice)
          .AddReturn(Constants.ServiceProps.PropAllowContactsOnly)
          .AddReturn(Constants.ServiceProps.PropStartDate)
          .AddReturn(Constants.ServiceProps.PropEndDate)
          .AddReturn(Constants.ServiceProps.PropInternalReply)
          .AddReturn(Constants.ServiceProps.PropExternalReply)
          .AddReturn(Constants.ServiceProps.PropIsOof)
          .AddReturn(Constants.ServiceProps.PropIsScheduled);

      // Method Update
      Method updateMethod;
      // Every property is also an Update input. UpdateAutomaticReply treats each one as optional
      // and changes only what is supplied.
      updateMethod = SoFactory.CreateMethod(AutomaticReplyMethod.Update, CommonNameOf.MethodUpdate, MethodType.Update);
      exchangeAutoReply.Methods.Create(updateMethod);
      _ = updateMethod.AddInput(Constants.ServiceProps.PropAllowExternalOutOfOffice, false)
          .AddInput(Constants.ServiceProps.PropAllowContactsOnly, false)
          .AddInput(Constants.ServiceProps.PropStartDate, false)
          .AddInput(Constants.ServiceProps.PropEndDate, false)
          .AddInput(Constants.ServiceProps.PropInternalReply, false)
          .AddInput(Constants.ServiceProps.PropExternalReply, false)
          .AddInput(Constants.ServiceProps.PropIsOof, false)
          .AddInput(Constants.ServiceProps.PropIsScheduled, false);

      // The object is added to the instance only after both methods are attached to it.
      serviceInstance.ServiceObjects.Create(exchangeAutoReply);
    }

    /// <summary>
    /// Executes the provided service object.
    /// </summary>
    /// <param name="serviceObject">The service object.</param>
    /// <returns>Result data table.</returns>
    public override DataTable Execute(ServiceObject serviceObject)
    {
      DataTable resultTable = base.Execute(serviceObject);

      // There is no default case, so any other method returns the base table unchanged. Update
      // also returns that table without adding rows.
      switch (ExecutingMethod)
      {
        case AutomaticReplyMethod.Load:
          this.LoadAutomaticReply(resultTable);
          break;
        case AutomaticReplyMethod.Update:
          this.UpdateAutomaticReply();
          break;
      }

      return resultTable;
    }

    private void LoadAutomaticReply(DataTable resultTable)
    {
      Requires.NotNull(resultTable, nameof(resultTable));

      DataRow dataRow = resultTable.NewRow();

      if (ServiceSettings.IsMSGraph)
      {
        var response = MSGraphClient.GetAutomaticReply();

        // Audience maps to two flags: None gives (false, false), All gives (true, false) and
        // ContactsOnly gives (true, true).
        dataRow.SetValue(Constants.ServiceProps.PropAllowExternalOutOfOffice, response.ExternalAudience != Microsoft.Graph.ExternalAudienceScope.None);

        dataRow.SetValue(Constants.ServiceProps.PropAllowContactsOnly, response.ExternalAudience == Microsoft.Graph.ExternalAudienceScope.ContactsOnly);

        // Graph returns clock time and zone name separately, so both dates are converted to server
        // local time before they are stored and before the IsOof comparison below.
        var startdt = GetLocalDTFromDTTZ(response.ScheduledStartDateTime);
        dataRow.SetValue(Constants.ServiceProps.PropStartDate, startdt);

        var enddt = GetLocalDTFromDTTZ(response.ScheduledEndDateTime);
        dataRow.SetValue(Constants.ServiceProps.PropEndDate, enddt);

        dataRow.SetValue(Constants.ServiceProps.PropInternalReply, response.InternalReplyMessage);
        dataRow.SetValue(Constants.ServiceProps.PropExternalReply, response.ExternalReplyMessage);

        dataRow.SetValue(Constants.ServiceProps.PropIsScheduled, response.Status == Microsoft.Graph.AutomaticRepliesStatus.Scheduled);

        // IsOof is true for AlwaysEnabled. For Scheduled, it is true only while now lies strictly
        // inside the window: with start 09:00 and end 17:00, 12:00 gives true and exactly 17:00
        // gives false. Any other status gives false.
        bool isOof = response.Status == Microsoft.Graph.AutomaticRepliesStatus.AlwaysEnabled;

        if (response.Status == Microsoft.Graph.AutomaticRepliesStatus.Scheduled)
        {
          isOof = startdt < DateTime.Now && DateTime.Now < enddt;
        }

        dataRow.SetValue(Constants.ServiceProps.PropIsOof, isOof);
      }
      else
      {
        var response = ExchangeClient.GetAutomaticReply();

        dataRow.SetValue(Constants.ServiceProps.PropAllowExternalOutOfOffice, (response.ExternalAudience != Microsoft.Exchange.WebServices.Data.OofExternalAudience.None));

        // EWS expresses contacts-only as Known rather than ContactsOnly.
        dataRow.SetValue(Constants.ServiceProps.PropAllowContactsOnly, response.ExternalAudience == Microsoft.Exchange.WebServices.Data.OofExternalAudience.Known);
        // Duration may be null, in which case both dates are stored as null.
        dataRow.SetValue(Constants.ServiceProps.PropStartDate, response.Duration?.StartTime);
        dataRow.SetValue(Constants.ServiceProps.PropEndDate, response.Duration?.EndTime);

        // Missing reply messages become empty strings here, whereas the Graph branch stores the
        // message as returned.
        dataRow.SetValue(Constants.ServiceProps.PropInternalReply, response.InternalReply?.Message ?? string.Empty);
        dataRow.SetValue(Constants.ServiceProps.PropExternalReply, response.ExternalReply?.Message ?? string.Empty);

        dataRow.SetValue(Constants.ServiceProps.PropIsScheduled, response.State == Microsoft.Exchange.WebServices.Data.OofState.Scheduled);
        bool isOof = (response.State == Microsoft.Exchange.WebServices.Data.OofState.Enabled);
        // A Scheduled state with no Duration leaves isOof false, because the initial test only
        // matches Enabled.
        if (response.State == Microsoft.Exchange.WebServices.Data.OofState.Scheduled && response.Duration != null)
        {
          isOof = response.Duration.StartTime < DateTime.Now && DateTime.Now < response.Duration.EndTime;
        }

        dataRow.SetValue(Constants.ServiceProps.PropIsOof, isOof);
      }

      resultTable.Rows.Add(dataRow);
    }

    private void UpdateAutomaticReply()
    {
      // Inputs are read as nullable so that an omitted value can be told apart from false. The two
      // message inputs count as omitted when they are empty or whitespace.
      var allowOOF = ExecutingServiceObject.GetValue<bool?>(Constants.ServiceProps.PropAllowExternalOutOfOffice, false);
      var allowContactsOnly = ExecutingServiceObject.GetValue<bool?>(Constants.ServiceProps.PropAllowContactsOnly, false);

      var startDate = ExecutingServiceObject.GetValue<DateTime?>(Constants.ServiceProps.PropStartDate, false);
      var endDate = ExecutingServiceObject.GetValue<DateTime?>(Constants.ServiceProps.PropEndDate, false);

      var internalReply = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropInternalReply);
      var externalReply = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropExternalReply);

      var isoof = ExecutingServiceObject.GetValue<bool?>(Constants.ServiceProps.PropIsOof, false);
      var isScheduled = ExecutingServiceObject.GetValue<bool?>(Constants.ServiceProps.PropIsScheduled, false);

      if (ServiceSettings.IsMSGraph)
      {
        // The settings object starts empty, so only fields assigned below are populated in what is
        // sent to Graph.
        var updateData = new Microsoft.Graph.AutomaticRepliesSetting();

        // Status assignments run in order and later ones win. IsOof is overridden by IsScheduled,
        // and both are overridden by any date. For example, IsOof=false with IsScheduled=false
        // ends as AlwaysEnabled, not Disabled.
        if (isoof.HasValue)
        {
          updateData.Status = isoof.Value ? Microsoft.Graph.AutomaticRepliesStatus.AlwaysEnabled : Microsoft.Graph.AutomaticRepliesStatus.Disabled;
        }

        if (isScheduled.HasValue)
        {
          updateData.Status = isScheduled.Value ? Microsoft.Graph.AutomaticRepliesStatus.Scheduled : Microsoft.Graph.AutomaticRepliesStatus.AlwaysEnabled;
        }

        if (startDate.HasValue || endDate.HasValue)
        {
          updateData.Status = Microsoft.Graph.AutomaticRepliesStatus.Scheduled; //If they set dates, most likely they did not set enabled as well.

          if (startDate.HasValue)
          {
            // Only the supplied endpoint is set, and the other is left unassigned.
            updateData.ScheduledStartDateTime = ConvertToDateTimeTimeZone(startDate.Value);
          }
          if (endDate.HasValue)
          {
            updateData.ScheduledEndDateTime = ConvertToDateTimeTimeZone(endDate.Value);
          }
        }

        if (allowOOF.HasValue)
        {
          updateData.ExternalAudience = allowOOF.Value ? Microsoft.Graph.ExternalAudienceScope.All : Microsoft.Graph.ExternalAudienceScope.None;
        }

        // AllowContactsOnly is ignored when the audience is None. Otherwise true narrows the
        // audience to ContactsOnly and false widens it to All.
        if (allowContactsOnly.HasValue)
        {
          if (updateData.ExternalAudience != Microsoft.Graph.ExternalAudienceScope.None)
          {
            updateData.ExternalAudience = allowContactsOnly.Value ? Microsoft.Graph.ExternalAudienceScope.ContactsOnly : Microsoft.Graph.ExternalAudienceScope.All;
          }
        }

        if (!string.IsNullOrWhiteSpace(internalReply))
        {
          updateData.InternalReplyMessage = internalReply;
        }

        if (!string.IsNullOrWhiteSpace(externalReply))
        {
          updateData.ExternalReplyMessage = externalReply;
        }

        MSGraphClient.UpdateAutomaticReply(updateData);
      }
      else
      {
        // The current settings are fetched and modified in place, so anything not supplied keeps
        // its existing value.
        var oofSettings = ExchangeClient.GetAutomaticReply();

        // This captures the state before any input is applied, for the check before sending.
        var wasOofsOnAtStart = oofSettings.State == Microsoft.Exchange.WebServices.Data.OofState.Enabled;

        if (isoof.HasValue)
        {
          oofSettings.State = isoof.Value ? Microsoft.Exchange.WebServices.Data.OofState.Enabled : Microsoft.Exchange.WebServices.Data.OofState.Disabled;
        }

        if (isScheduled.HasValue)
        {
          oofSettings.State = isScheduled.Value ? Microsoft.Exchange.WebServices.Data.OofState.Scheduled : Microsoft.Exchange.WebServices.Data.OofState.Enabled;
        }

        if (startDate.HasValue || endDate.HasValue)
        {
          oofSettings.State = Microsoft.Exchange.WebServices.Data.OofState.Scheduled; //If they set dates, most likely they did not set enabled as well.
          // With no existing window, one is built from whichever date was given, used for both
          // ends if only one is present. For example, a start of 09:00 alone gives 09:00 to 09:00.
          // The next two lines then apply supplied dates and keep existing ones.
          oofSettings.Duration = oofSettings.Duration ?? new Microsoft.Exchange.WebServices.Data.TimeWindow(startDate ?? endDate.Value, endDate ?? startDate.Value);
          oofSettings.Duration.StartTime = (DateTime)(startDate ?? oofSettings.Duration.StartTime);
          oofSettings.Duration.EndTime = (DateTime)(endDate ?? oofSettings.Duration.EndTime);
        }

        if (allowOOF.HasValue)
        {
          oofSettings.ExternalAudience = allowOOF.Value ? Microsoft.Exchange.WebServices.Data.OofExternalAudience.All : Microsoft.Exchange.WebServices.Data.OofExternalAudience.None;
        }

        if (allowContactsOnly.HasValue)
        {
          // This checks the mailbox's current audience when AllowExternalOutOfOffice is absent, so
          // contacts-only has no effect on a mailbox whose audience is already None.
          if (oofSettings.ExternalAudience != Microsoft.Exchange.WebServices.Data.OofExternalAudience.None)
          {
            oofSettings.ExternalAudience = allowContactsOnly.Value ? Microsoft.Exchange.WebServices.Data.OofExternalAudience.Known : Microsoft.Exchange.WebServices.Data.OofExternalAudience.All;
          }
        }

        oofSettings.InternalReply = !string.IsNullOrWhiteSpace(internalReply) ? new Microsoft.Exchange.WebServices.Data.OofReply(internalReply) : oofSettings.InternalReply;
        oofSettings.ExternalReply = !string.IsNullOrWhiteSpace(externalReply) ? new Microsoft.Exchange.WebServices.Data.OofReply(externalReply) : oofSettings.ExternalReply;

        // This throws without sending when the state was Enabled before and is still Enabled after
        // the inputs. That happens, for example, when IsOof=true is set on an already enabled
        // mailbox, or when only messages are changed. The Graph branch has no such check.
        if (wasOofsOnAtStart && oofSettings.State == Microsoft.Exchange.WebServices.Data.OofState.Enabled)
        {
          throw new BrokerException(ExceptionMessage.AutomaticReplyUpdateException);
        }

        ExchangeClient.UpdateAutomaticReply(oofSettings);
      }
    }

    private DateTime GetLocalDTFromDTTZ(Microsoft.Graph.DateTimeTimeZone dateTZ)
    {
      // FindSystemTimeZoneById throws TimeZoneNotFoundException if Graph's zone name is not a zone
      // id known to this system.
      var timezoneInfo = System.TimeZoneInfo.FindSystemTimeZoneById(dateTZ.TimeZone);
      // Only the parsed clock time is used next, so any offset Parse attaches is discarded. That
      // time is paired with the named zone's UTC offset at that moment and then converted to
      // server local time. For example, 10:00 in a UTC+02:00 zone on a UTC+00:00 server gives
      // 08:00.
      var dtinput = DateTimeOffset.Parse(dateTZ.DateTime);
      var timezoneOffset = timezoneInfo.GetUtcOffset(dtinput.DateTime);
      var dtoffsetinput = new DateTimeOffset(dtinput.DateTime, timezoneOffset);

      return dtoffsetinput.LocalDateTime;
    }

    private Microsoft.Graph.DateTimeTimeZone ConvertToDateTimeTimeZone(DateTime dateTime)
    {
      // The value is labelled with the server's local zone id regardless of its DateTimeKind. The
      // format keeps whole seconds and drops any fraction.
      var timezone = TimeZoneInfo.Local.Id;

      return new Microsoft.Graph.DateTimeTimeZone
      {
        DateTime = dateTime.ToString("yyyy-MM-ddTHH:mm:ss"),
        TimeZone = timezone
      };
    }
  }
}
