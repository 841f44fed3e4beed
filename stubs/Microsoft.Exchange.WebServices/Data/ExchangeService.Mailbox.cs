// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The mailbox-wide requests: out-of-office settings, id conversion, user configurations, rooms and availability.</summary>
    public partial class ExchangeService
    {
        private static readonly XNamespace Types = TypesNamespace;

        public OofSettings GetUserOofSettings(string smtpAddress)
        {
            var response = Execute(writer =>
            {
                writer.WriteStartElement("GetUserOofSettingsRequest", MessagesNamespace);
                writer.WriteStartElement("Mailbox", TypesNamespace);
                writer.WriteElementString("Address", TypesNamespace, smtpAddress);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }, true);
            return OofSettings.Read(response.Descendants(Types + "OofSettings").FirstOrDefault());
        }

        public void SetUserOofSettings(string smtpAddress, OofSettings oofSettings)
        {
            if (oofSettings.State == OofState.Scheduled && oofSettings.Duration == null)
                throw new ArgumentException("Duration must be specified when State is equal to Scheduled.");
            Execute(writer =>
            {
                writer.WriteStartElement("SetUserOofSettingsRequest", MessagesNamespace);
                writer.WriteStartElement("Mailbox", TypesNamespace);
                writer.WriteElementString("Address", TypesNamespace, smtpAddress);
                writer.WriteEndElement();
                oofSettings.WriteTo(writer);
                writer.WriteEndElement();
            });
        }

        public AlternateIdBase ConvertId(AlternateIdBase id, IdFormat destinationFormat)
        {
            // The cast means this stub accepts only an AlternateId and throws InvalidCastException
            // for any other AlternateIdBase. The library also converts public folder and public
            // folder item ids.
            var source = (AlternateId)id;
            var response = Execute(writer =>
            {
                writer.WriteStartElement("ConvertId", MessagesNamespace);
                writer.WriteAttributeString("DestinationFormat", destinationFormat.ToString());
                writer.WriteStartElement("SourceIds", MessagesNamespace);
                writer.WriteStartElement("AlternateId", TypesNamespace);
                writer.WriteAttributeString("Format", source.Format.ToString());
                writer.WriteAttributeString("Id", source.UniqueId);
                writer.WriteAttributeString("Mailbox", source.Mailbox);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            var converted = response.Descendants().FirstOrDefault(e => e.Name.LocalName == "AlternateId");
            if (converted == null)
                throw new ServiceLocalException("The service returned no converted id.");
            return new AlternateId((IdFormat)Enum.Parse(typeof(IdFormat), (string)converted.Attribute("Format")), (string)converted.Attribute("Id"), (string)converted.Attribute("Mailbox"));
        }

        internal byte[] GetUserConfigurationXmlData(string name, FolderId parentFolderId, UserConfigurationProperties properties)
        {
            var response = Execute(writer =>
            {
                writer.WriteStartElement("GetUserConfiguration", MessagesNamespace);
                writer.WriteStartElement("UserConfigurationName", MessagesNamespace);
                writer.WriteAttributeString("Name", name);
                parentFolderId.WriteTo(writer);
                writer.WriteEndElement();
                writer.WriteElementString("UserConfigurationProperties", MessagesNamespace, properties.ToString());
                writer.WriteEndElement();
            });
            var data = response.Descendants(Types + "XmlData").FirstOrDefault();
            return data == null ? null : Convert.FromBase64String(data.Value);
        }

        public EmailAddressCollection GetRoomLists()
        {
            var response = Execute(writer => writer.WriteElementString("GetRoomLists", MessagesNamespace, null), true);
            var lists = new EmailAddressCollection();
            lists.AddRange(response.Descendants().Where(e => e.Name.LocalName == "RoomLists").SelectMany(e => e.Elements()).Select(EmailAddress.ReadMailbox));
            return lists;
        }

        public Collection<EmailAddress> GetRooms(EmailAddress emailAddress)
        {
            var response = Execute(writer =>
            {
                writer.WriteStartElement("GetRooms", MessagesNamespace);
                writer.WriteStartElement("RoomList", MessagesNamespace);
                writer.WriteElementString("EmailAddress", TypesNamespace, emailAddress.Address);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }, true);
            return new Collection<EmailAddress>(response.Descendants(Types + "Room").Select(r => EmailAddress.ReadMailbox(r.Element(Types + "Id") ?? r)).ToList());
        }

        public GetUserAvailabilityResults GetUserAvailability(IEnumerable<AttendeeInfo> attendees, TimeWindow timeWindow, AvailabilityData requestedData, AvailabilityOptions options)
        {
            var response = Execute(writer =>
            {
                writer.WriteStartElement("GetUserAvailabilityRequest", MessagesNamespace);
                writer.WriteStartElement("MailboxDataArray", MessagesNamespace);
                foreach (var attendee in attendees)
                {
                    writer.WriteStartElement("MailboxData", TypesNamespace);
                    writer.WriteStartElement("Email", TypesNamespace);
                    writer.WriteElementString("Address", TypesNamespace, attendee.SmtpAddress);
                    writer.WriteEndElement();
                    writer.WriteElementString("AttendeeType", TypesNamespace, attendee.AttendeeType.ToString());
                    writer.WriteElementString("ExcludeConflicts", TypesNamespace, attendee.ExcludeConflicts ? "true" : "false");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                if (requestedData != AvailabilityData.Suggestions)
                {
                    writer.WriteStartElement("FreeBusyViewOptions", TypesNamespace);
                    timeWindow.WriteTo(writer, "TimeWindow");
                    writer.WriteElementString("MergedFreeBusyIntervalInMinutes", TypesNamespace, options.MergedFreeBusyInterval.ToString());
                    // This stub always requests the Detailed free/busy view, whereas the library
                    // sends the RequestedFreeBusyView given in the options.
                    writer.WriteElementString("RequestedView", TypesNamespace, "Detailed");
                    writer.WriteEndElement();
                }
                if (requestedData != AvailabilityData.FreeBusy)
                {
                    writer.WriteStartElement("SuggestionsViewOptions", TypesNamespace);
                    writer.WriteElementString("GoodThreshold", TypesNamespace, options.GoodSuggestionThreshold.ToString());
                    writer.WriteElementString("MaximumResultsByDay", TypesNamespace, options.MaximumSuggestionsPerDay.ToString());
                    writer.WriteElementString("MaximumNonWorkHourResultsByDay", TypesNamespace, options.MaximumNonWorkHoursSuggestionsPerDay.ToString());
                    writer.WriteElementString("MeetingDurationInMinutes", TypesNamespace, options.MeetingDuration.ToString());
                    (options.DetailedSuggestionsWindow ?? timeWindow).WriteTo(writer, "DetailedSuggestionsWindow");
                    if (options.CurrentMeetingTime.HasValue)
                        writer.WriteElementString("CurrentMeetingTime", TypesNamespace, ServiceObject.ToText(options.CurrentMeetingTime.Value));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }, true);
            return GetUserAvailabilityResults.Read(response);
        }
    }
}
