/*
 * Tests two Exchange brokers through BrokerHost against EwsStandIn, with the same host server
 * context setup and teardown as the Exchange broker tests. Host describes a broker with the EWS
 * URL, a version setting and autodiscovery off. The tests then check what the one SOAP request
 * carried, the ids read back, and how failures are reported. The availability test expects no
 * request to reach the listener at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Tests;
using Xunit;
using HostedBroker = SourceCode.SmartObjects.Services.Management.Tests.BrokerHost;

namespace SourceCode.SmartObjects.Services.Exchange.Tests
{
    /// <summary>
    /// The Exchange management (155) and Exchange (316) brokers: their calendar and task objects
    /// create items through the EWS SOAP client, here against EwsStandIn.
    /// </summary>
    public class ExchangeManagementBrokerTests : IDisposable
    {
        /// <summary>
        /// A composite format: {0} is the item element name, such as "CalendarItem" or "Task", and
        /// fills both the opening and the closing tag. Id and ChangeKey here are what the tests
        /// read back.
        /// </summary>
        const string Created = "<m:CreateItemResponse><m:ResponseMessages><m:CreateItemResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode>" +
            "<m:Items><t:{0}><t:ItemId Id=\"AAMkId1\" ChangeKey=\"DwAAAB\"/></t:{0}></m:Items></m:CreateItemResponseMessage></m:ResponseMessages></m:CreateItemResponse>";

        readonly EwsStandIn _ews = new EwsStandIn();

        public ExchangeManagementBrokerTests()
        {
            // The EWS helper takes the host's logger as the Logger class itself.
            var logger = new Logger("none");
            var services = Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" && typeof(Logger).Equals(args[0]) ? logger : null);
            HostServerContext.Current = Fake<IServerContext>.Create((name, args) => name == "GetService" && typeof(IServiceMarshalling).Equals(args[0]) ? services : null);
        }

        public void Dispose()
        {
            HostServerContext.Current = null;
            _ews.Dispose();
        }

        /// <summary>
        /// Auto discovery is off, so the broker is given the listener's URL directly; the version
        /// is passed as its setting text.
        /// </summary>
        HostedBroker Host(Type broker, string version)
        {
            var host = new HostedBroker(broker);
            host.Describe(new Dictionary<string, string> { ["Exchange EWS URL"] = _ews.Url, ["Exchange Version"] = version, ["Use Auto Discovery"] = "False" });
            return host;
        }

        [Fact]
        public void NewMeeting_CreatesTheMeetingInTheOrganizersCalendar_AndAServerErrorFailsTheCall()
        {
            _ews.Answer("CreateItem", string.Format(Created, "CalendarItem"));
            // The broker is configured with the SP2 value, yet the assertion below requires the
            // request's Version attribute to be exactly "Exchange2010", closing quote included.
            var host = Host(typeof(ExchangeManagementService.ManagementService), "Exchange2010_SP2");

            var inputs = new Dictionary<string, string>
            {
                ["OnBehalfOf"] = "ann@corp.test", ["RequiredAttendees"] = "bob@corp.test;eve@corp.test", ["Subject"] = "Review",
                ["StartDateTime"] = "2026-05-05 10:00:00", ["EndDateTime"] = "2026-05-05 11:00:00"
            };
            // Both Id and ChangeKey are requested as return properties.
            var rows = host.Execute("ExchangeCalendar", "NewMeeting", inputs, "Id", "ChangeKey");

            Assert.True(rows != null, host.Messages);
            Assert.Equal("AAMkId1", rows.Single()["Id"]);
            Assert.Equal("DwAAAB", rows.Single()["ChangeKey"]);
            // Single also proves that exactly one request reached the listener, so no lookup
            // precedes the create.
            string request = _ews.Requests.Single();
            Assert.Contains("Version=\"Exchange2010\"", request);
            // OnBehalfOf must appear as the mailbox address in the request.
            Assert.Contains("<PrimarySmtpAddress>ann@corp.test</PrimarySmtpAddress>", request);
            Assert.Contains("SendMeetingInvitations=\"SendToAllAndSaveCopy\"", request);
            Assert.Contains("<EmailAddress>eve@corp.test</EmailAddress>", request);

            // Replacing the answer mid-test works because Serve looks up _answers for every
            // request. This answer carries ResponseClass Error.
            _ews.Answer("CreateItem", "<m:CreateItemResponse><m:ResponseMessages><m:CreateItemResponseMessage ResponseClass=\"Error\"><m:MessageText>Mailbox store unavailable.</m:MessageText>" +
                "<m:ResponseCode>ErrorMailboxStoreUnavailable</m:ResponseCode></m:CreateItemResponseMessage></m:ResponseMessages></m:CreateItemResponse>");
            Assert.Null(host.Execute("ExchangeCalendar", "NewMeeting", inputs, "Id"));
            // The message checked mentions that autodiscover is not enabled, rather than the
            // server's own text.
            Assert.Contains("autodiscover is not enabled", host.Messages);
        }

        [Fact]
        public void NewTask_SendsThe2007RequestVersion()
        {
            _ews.Answer("CreateItem", string.Format(Created, "Task"));
            // The 2007 SP1 setting must appear unchanged as the Version attribute.
            var host = Host(typeof(ExchangeService.ExchangeService), "Exchange2007_SP1");
            // Status is given with a space; the request must carry the value without it.
            var inputs = new Dictionary<string, string> { ["To"] = "ann@corp.test", ["Subject"] = "File report", ["Status"] = "In Progress",
                ["StartDateTime"] = "2026-05-05 09:00:00", ["DueDateTime"] = "2026-05-08 17:00:00" };

            var rows = host.Execute("ExchangeTask", "NewTask", inputs, "Id");
            Assert.True(rows != null, host.Messages);
            Assert.Equal("AAMkId1", rows.Single()["Id"]);
            Assert.Contains("Version=\"Exchange2007_SP1\"", _ews.Requests.Single());
            Assert.Contains("<Status>InProgress</Status>", _ews.Requests.Single());
        }

        /// <summary>
        /// The availability check refuses an address that is not one, then reverts to the
        /// process's Windows identity before asking Exchange, which Mono cannot do.
        /// </summary>
        [Fact]
        public void GetSpecificTime_RefusesABadAddress_AndRunsUpToTheWindowsIdentityRevert()
        {
            // Any version would do, since no request is expected to be sent.
            var host = Host(typeof(ExchangeManagementService.ManagementService), "Exchange2010");
            var inputs = new Dictionary<string, string>
            {
                ["OnBehalfOf"] = "ann", ["RequiredAttendees"] = "bob@corp.test",
                ["StartDateTimeFreeBusy"] = "2026-05-05 10:00:00", ["EndDateTimeFreeBusy"] = "2026-05-05 11:00:00"
            };
            // An address with no @ is refused, and the message names the On Behalf Of input.
            Assert.Null(host.Execute("UserAvailability", "GetSpecificTime", inputs, "SuggestedTime", "ConflictedAttendees"));
            Assert.Contains("On Behalf Of", host.Messages);

            // With a valid address the call gets past the check and fails with a message naming
            // advapi32.
            inputs["OnBehalfOf"] = "ann@corp.test";
            Assert.Null(host.Execute("UserAvailability", "GetSpecificTime", inputs, "SuggestedTime", "ConflictedAttendees"));
            Assert.Contains("advapi32", host.Messages);
            // Neither attempt reached the listener.
            Assert.Empty(_ews.Requests);
        }
    }
}
