/*
 * Tests the Exchange broker through the management tests' BrokerHost, against EwsStandIn. The
 * constructor sets the static HostServerContext.Current to an object whose GetService returns a
 * marshalling object, and that object returns a Logger; Dispose clears the context and closes the
 * listener. Because the context is process-wide, the assembly attribute turns off parallel runs.
 * Each test registers the mailbox lookup answers, then the answers its operation needs. It
 * describes the broker with the EWS URL, executes one method and inspects the last SOAP request
 * recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.UserRoleManager.Tests;
using Xunit;
using HostedBroker = SourceCode.SmartObjects.Services.Management.Tests.BrokerHost;

// The broker tests of this assembly each set the host server context: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.SmartObjects.Services.Exchange.Tests
{
    /// <summary>
    /// The Exchange broker (357): it describes the service objects it finds by reflection, and its
    /// task object creates a task through the EWS client, here against EwsStandIn.
    /// </summary>
    public class ExchangeBrokerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets
        /// its own listener and port.
        /// </summary>
        readonly EwsStandIn _ews = new EwsStandIn();

        public ExchangeBrokerTests()
        {
            var logger = new Logger("none");
            // Returns the logger only for GetHostedService asked with typeof(Logger); every other
            // call returns null.
            var services = Fake<IServiceMarshalling>.Create((name, args) => name == "GetHostedService" && typeof(Logger).Equals(args[0]) ? logger : null);
            // Only GetService for IServiceMarshalling yields the services object above; everything
            // else gets null.
            HostServerContext.Current = Fake<IServerContext>.Create((name, args) => name == "GetService" && typeof(IServiceMarshalling).Equals(args[0]) ? services : null);
        }

        public void Dispose()
        {
            HostServerContext.Current = null;
            _ews.Dispose();
        }

        [Fact]
        public void DescribesItsObjects_AndCreateTaskSavesTheTaskInTheMailbox()
        {
            // CreateItem's answer carries the new task's item id, which the test expects back as
            // Id.
            AnswerTheMailbox()
                .Answer("CreateItem", "<m:CreateItemResponse><m:ResponseMessages><m:CreateItemResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode>" +
                    "<m:Items><t:Task><t:ItemId Id=\"AAMkTask1\" ChangeKey=\"EQ\"/></t:Task></m:Items></m:CreateItemResponseMessage></m:ResponseMessages></m:CreateItemResponse>");
            var host = new HostedBroker(typeof(Broker));
            host.Describe(new Dictionary<string, string> { ["EwsUrl"] = _ews.Url });

            // Descendants finds the object elements at any depth of the instance schema.
            var objects = host.Instance.Descendants("object").Select(o => (string)o.Attribute("name")).ToList();
            Assert.Contains("Task", objects);
            Assert.Contains("Email", objects);
            Assert.Contains("Appointment", objects);

            // Contacts is one semicolon-separated string, and the request must carry one String
            // element per name. Id is requested as a return property.
            var rows = host.Execute("Task", "Create", new Dictionary<string, string> { ["Subject"] = "File report", ["TaskStatus"] = "InProgress", ["Contacts"] = "Bob;Eve" }, "Id");
            // Execute returns null on failure, and Messages then explains why.
            Assert.True(rows != null, host.Messages);
            Assert.Equal("AAMkTask1", rows.Single()["Id"]);
            // The create request is sent after the mailbox lookups, so it is the last one
            // recorded.
            string create = _ews.Requests.Last();
            Assert.Contains("<t:Subject>File report</t:Subject>", create);
            Assert.Contains("<t:Contacts><t:String>Bob</t:String><t:String>Eve</t:String></t:Contacts>", create);
            Assert.Contains("<t:Status>InProgress</t:Status>", create);
        }

        [Fact]
        public void AutomaticReplyUpdateWithDatesSchedulesAMailboxThatHadNoDuration()
        {
            // The current settings report Disabled with no Duration, and the update must still
            // produce a schedule.
            AnswerTheMailbox()
                .Answer("GetUserOofSettings", "<m:GetUserOofSettingsResponse><m:ResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode></m:ResponseMessage>" +
                    "<t:OofSettings><t:OofState>Disabled</t:OofState><t:ExternalAudience>None</t:ExternalAudience></t:OofSettings></m:GetUserOofSettingsResponse>")
                .Answer("SetUserOofSettings", "<m:SetUserOofSettingsResponse><m:ResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode></m:ResponseMessage></m:SetUserOofSettingsResponse>");
            var host = new HostedBroker(typeof(Broker));
            host.Describe(new Dictionary<string, string> { ["EwsUrl"] = _ews.Url });

            // Only the two dates are given. The request must set the state to Scheduled with a
            // Duration starting at StartDate.
            var rows = host.Execute("AutomaticReply", "Update", new Dictionary<string, string> { ["StartDate"] = "2030-05-01T09:00:00", ["EndDate"] = "2030-05-03T17:00:00" });
            Assert.True(rows != null, host.Messages);
            string set = _ews.Requests.Last();
            Assert.Contains("<t:OofState>Scheduled</t:OofState>", set);
            // Only the start of the start time is matched, so whatever the client appends after
            // the seconds still passes.
            Assert.Contains("<t:Duration><t:StartTime>2030-05-01T09:00:00", set);
        }

        [Fact]
        public void AppointmentCreateSkipsABlankAttendeeInTheList()
        {
            AnswerTheMailbox()
                .Answer("CreateItem", "<m:CreateItemResponse><m:ResponseMessages><m:CreateItemResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode>" +
                    "<m:Items><t:CalendarItem><t:ItemId Id=\"AAMkAppt1\" ChangeKey=\"EQ\"/></t:CalendarItem></m:Items></m:CreateItemResponseMessage></m:ResponseMessages></m:CreateItemResponse>");
            var host = new HostedBroker(typeof(Broker));
            host.Describe(new Dictionary<string, string> { ["EwsUrl"] = _ews.Url });

            // Splitting the attendee string on semicolons gives four pieces, two real addresses
            // and two blank or whitespace-only entries.
            var rows = host.Execute("Appointment", "Create", new Dictionary<string, string> { ["Subject"] = "Review", ["StartDate"] = "2030-05-01T09:00:00",
                ["EndDate"] = "2030-05-01T10:00:00", ["TimeZone"] = "UTC", ["RequiredAttendees"] = "bob@corp.test; ;eve@corp.test; " }, "Id");
            Assert.True(rows != null, host.Messages);
            string create = _ews.Requests.Last();
            // Splitting on the tag gives one more piece than there are tags, so 2 means exactly
            // the two real attendees were sent.
            Assert.Equal(2, create.Split(new[] { "<t:Attendee>" }, StringSplitOptions.None).Length - 1);
        }

        // The client first finds the mailbox's address from its inbox id.
        EwsStandIn AnswerTheMailbox()
        {
            // Returns _ews so the calling test can chain the answers its own operation needs.
            return _ews.Answer("GetFolder", "<m:GetFolderResponse><m:ResponseMessages><m:GetFolderResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode>" +
                    "<m:Folders><t:Folder><t:FolderId Id=\"AQInbox\" ChangeKey=\"AQ\"/></t:Folder></m:Folders></m:GetFolderResponseMessage></m:ResponseMessages></m:GetFolderResponse>")
                .Answer("ConvertId", "<m:ConvertIdResponse><m:ResponseMessages><m:ConvertIdResponseMessage ResponseClass=\"Success\"><m:ResponseCode>NoError</m:ResponseCode>" +
                    "<m:AlternateId Format=\"EwsId\" Id=\"AQInbox\" Mailbox=\"ann@corp.test\"/></m:ConvertIdResponseMessage></m:ResponseMessages></m:ConvertIdResponse>");
        }
    }
}
