/*
 * Exposes the attendees of a calendar appointment as a SmartObject service object with Add, List
 * and Remove methods. DescribeSchema declares the properties and the inputs and returns of each
 * method, and Execute dispatches on the executing method once base.Execute has supplied the result
 * table. Each operation reads its inputs from the executing service object and goes to the
 * Microsoft Graph client or the Exchange client, depending on the IsMSGraph setting. List turns
 * each attendee into a row through Bind or BindMSGraph. Add and Remove write nothing to the table,
 * so it is returned as base.Execute produced it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.Graph;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Exchange.Client;
using SourceCode.SmartObjects.Services.Exchange.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using CommonNameOf = SourceCode.SmartObjects.Services.Exchange.Resources.CommonNameOf;
using Constants = SourceCode.SmartObjects.Services.Exchange.Constants;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    /// <summary>
    /// The AttendeeMethod type argument is the enum that ExecutingMethod is compared against in
    /// Execute.
    /// </summary>
    internal class AttendeeServiceObject : ExchangeServiceObject<AttendeeServiceObject.AttendeeMethod>
    {
        /// <summary>
        /// Each value is used twice, once in DescribeSchema to create the method and once in the
        /// Execute switch. A value with no case in the switch falls to the default branch and
        /// throws.
        /// </summary>
        internal enum AttendeeMethod
        {
            Add,
            List,
            Remove
        }

        public AttendeeServiceObject(ExchangeServiceSettings serviceSettings) : base(serviceSettings) { }

        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            var serviceObject = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectAttendee,
                CommonNameOf.ServiceObjectAttendee)
                .AddProperty(Constants.ServiceProps.PropAppointmentId, CommonNameOf.PropAppointmentId)
                .AddProperty(Constants.ServiceProps.PropEmailAddress, CommonNameOf.PropEmailAddress)
                .AddProperty(Constants.ServiceProps.PropName, CommonNameOf.PropDisplayName)
                .AddProperty(Constants.ServiceProps.PropMeetingResponseType, CommonNameOf.PropMeetingResponseType)
                .AddProperty(Constants.ServiceProps.PropMeetingResponseTypeDisplayName, CommonNameOf.PropMeetingResponseTypeDisplayName)
                .AddProperty(Constants.ServiceProps.PropAttendanceRequirement, CommonNameOf.PropAttendanceRequirement);

            serviceObject.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(AttendeeServiceObject).FullName);

            //Method: Add
            var method = SoFactory.CreateMethod(AttendeeMethod.Add, CommonNameOf.MethodAdd, MethodType.Create);
            serviceObject.Methods.Create(method);
            // The schema marks the attendance requirement as a required input. Add still treats a
            // blank value as optional.
            method.AddInput(Constants.ServiceProps.PropAppointmentId, true)
                .AddInput(Constants.ServiceProps.PropEmailAddress, true)
                .AddInput(Constants.ServiceProps.PropAttendanceRequirement, true);

            //Method: List
            method = SoFactory.CreateMethod(AttendeeMethod.List, CommonNameOf.MethodList, MethodType.Read);
            serviceObject.Methods.Create(method);
            // List takes only the appointment id as input. The id is not among its returns, so
            // rows carry attendee data only.
            method.AddInput(Constants.ServiceProps.PropAppointmentId, true)
                .AddReturn(Constants.ServiceProps.PropEmailAddress)
                .AddReturn(Constants.ServiceProps.PropName)
                .AddReturn(Constants.ServiceProps.PropAttendanceRequirement)
                .AddReturn(Constants.ServiceProps.PropMeetingResponseType)
                .AddReturn(Constants.ServiceProps.PropMeetingResponseTypeDisplayName);

            //Method: Remove
            method = SoFactory.CreateMethod(AttendeeMethod.Remove, CommonNameOf.MethodRemove, MethodType.Delete);
            serviceObject.Methods.Create(method);
            method.AddInput(Constants.ServiceProps.PropAppointmentId, true)
                .AddInput(Constants.ServiceProps.PropEmailAddress, true);

            serviceInstance.ServiceObjects.Create(serviceObject);
        }

        public override DataTable Execute(ServiceObject serviceObject)
        {
            // ExecutingMethod is read only after this call. The same table is returned whether or
            // not List adds rows to it.
            var resultTable = base.Execute(serviceObject);

            switch (this.ExecutingMethod)
            {
                case AttendeeMethod.List:
                    List(resultTable);
                    break;
                case AttendeeMethod.Add:
                    Add();
                    break;
                case AttendeeMethod.Remove:
                    Remove();
                    break;
                default:
                    // Any unrecognised method ends in a BrokerException. Its message is built from
                    // the service object's name and the name of its first method.
                    throw new BrokerException(string.Format(CultureInfo.InvariantCulture,
                        ExceptionMessage.MethodNotFoundException,
                        serviceObject.Name, serviceObject.Methods[0].Name));
            }
            return resultTable;
        }

        private void List(DataTable resultTable)
        {
            var appointmentId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropAppointmentId, true);

            if (this.ServiceSettings.IsMSGraph)
            {
                var attendees = this.MSGraphClient.GetAttendees(appointmentId);

                // A null or empty attendee collection adds no rows, so List returns an empty table
                // instead of failing.
                if (attendees != null && attendees.Any())
                {
                    foreach (var attendee in attendees)
                    {
                        BindMSGraph(resultTable, attendee);
                    }
                }
            }
            else
            {
                var attendees = this.ExchangeClient.GetAttendees(appointmentId);

                if (attendees != null && attendees.Any())
                {
                    foreach (var attendee in attendees)
                    {
                        Bind(resultTable, attendee);
                    }
                }
            }
        }
        private void Add()
        {
            var appointmentId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropAppointmentId, true);
            var emailAddress = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropEmailAddress, true);
            var requirement = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropAttendanceRequirement);
            // The match ignores case and is exact. For example, "required" gives true, while
            // "Optional", blank, null or any other text gives false.
            var isRequired = !string.IsNullOrWhiteSpace(requirement) && requirement.Equals(CommonNameOf.PhraseRequired, StringComparison.OrdinalIgnoreCase);

            if (this.ServiceSettings.IsMSGraph)
            {
                this.MSGraphClient.AddAttendee(appointmentId, emailAddress, isRequired);
            }
            else
            {
                // Only the Exchange path wraps the values in an AttendeeData. The Graph client
                // takes the email address and the flag directly.
                var attendee = new AttendeeData
                {
                    EmailAddress = emailAddress,
                    Required = isRequired
                };
                this.ExchangeClient.AddAttendee(appointmentId, attendee);
            }
        }
        private void Remove()
        {
            var appointmentId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropAppointmentId, true);
            var emailAddress = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropEmailAddress, true);

            // The attendee to remove is identified by email address alone, together with the
            // appointment id.
            if (this.ServiceSettings.IsMSGraph)
            {
                this.MSGraphClient.RemoveAttendee(appointmentId, emailAddress);
            }
            else
            {
                this.ExchangeClient.RemoveAttendee(appointmentId, emailAddress);
            }
        }

        private void Bind(DataTable resultTable, AttendeeData attendeeData)
        {
            var row = resultTable.NewRow();
            row.SetValue(Constants.ServiceProps.PropEmailAddress, attendeeData.EmailAddress);
            row.SetValue(Constants.ServiceProps.PropName, attendeeData.Name);
            // Writes the literal text Required or Optional. Add compares its input against
            // CommonNameOf.PhraseRequired, ignoring case.
            row.SetValue(Constants.ServiceProps.PropAttendanceRequirement, attendeeData.Required ? "Required" : "Optional");

            // With no response type, both response columns are left unset, so the row is still
            // added with those two values empty.
            if (attendeeData.MeetingResponseType != null)
            {
                row.SetValue(Constants.ServiceProps.PropMeetingResponseType, attendeeData.MeetingResponseType);
                row.SetValue(Constants.ServiceProps.PropMeetingResponseTypeDisplayName, this._enumDescriptionHelper.GetDescription(attendeeData.MeetingResponseType));
            }

            // The row is added only after every column has been set. NewRow alone does not put it
            // in the table.
            resultTable.Rows.Add(row);
        }
        private void BindMSGraph(DataTable resultTable, Attendee attendee)
        {
            var row = resultTable.NewRow();
            row.SetValue(Constants.ServiceProps.PropEmailAddress, attendee.EmailAddress?.Address);
            row.SetValue(Constants.ServiceProps.PropName, attendee.EmailAddress?.Name);
            // Unlike Bind, this writes the Graph attendee type value itself rather than the
            // Required or Optional text.
            row.SetValue(Constants.ServiceProps.PropAttendanceRequirement, attendee.Type.Value);
            // The null-conditional operators pass null for both response columns when Status is
            // missing. The description helper then receives null as well.
            row.SetValue(Constants.ServiceProps.PropMeetingResponseType, attendee.Status?.Response);
            row.SetValue(Constants.ServiceProps.PropMeetingResponseTypeDisplayName, this._enumDescriptionHelper.GetDescription(attendee.Status?.Response));
            resultTable.Rows.Add(row);
        }
    }
}
