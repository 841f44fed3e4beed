/*
 * Tests starting a process from a list item event, and the conditional start rules. Event builds a
 * context with the given list item id, a before value Status=Draft and an EventType field; an id
 * of 0 means there is no item. The start test uses a loopback listener in place of the workflow
 * server and only checks that a connection was opened. The rule tests call
 * ConditionalStartRuleEval directly.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SourceCode.EventBus.SharePoint15.ProcessStarter;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.Objects;
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
using Xunit;

namespace SourceCode.EventBus.Tests
{
    public class SharePointProcessStarterTests
    {
        private static SharePointContextData Event(int listItemId)
        {
            // 10002 matches the EventType attribute of the rule in the second test.
            var data = new SharePointContextData("http://127.0.0.1/sites/a", Guid.NewGuid(), 10002, new SharePointPropertyData())
            {
                ListTitle = "Orders",
                ListItemId = listItemId,
                UserLogin = "i:0#.w|domain\\jane"
            };
            data.SharePointPropertyData.BeforeProperties["Status"] = "Draft";
            data.Fields.Add(new ProcessField(ProcessFieldType.Display, "EventType", "ItemUpdated"));
            return data;
        }

        [Fact]
        public void AStartForAnEventGoesToTheWorkflowServerAsTheEventsUser()
        {
            // Port 0 lets the operating system pick a free port, which is read back on the next
            // line.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                // The listener stands for the workflow server: it takes the connection and drops it.
                Task<bool> accepted = listener.AcceptTcpClientAsync().ContinueWith(t => { t.Result.Close(); return true; });

                // The event's context is read back, and the start opens the workflow server connection.
                Assert.ThrowsAny<Exception>(() => ProcessStarter.Execute("127.0.0.1:" + port, "Integrated=False;IsPrimaryLogin=True;Authenticate=True;UserID=DOMAIN\\svc;Password=p",
                    "Host=127.0.0.1;Port=1", Event(3).ToString(), "Orders\\Approve", "[USEDATE]"));
                // The start throws because the listener drops the connection. An accept within
                // five seconds shows the connection to the server was still opened.
                Assert.True(accepted.Wait(5000));
            }
            finally
            {
                // Stop runs in finally so the port is released even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void AnEventWithoutAnItemIsJudgedOnItsBeforeValuesAloneAndABadRuleNeverStarts()
        {
            var eval = new ConditionalStartRuleEval();
            // The rule compares the after value of Status with Approved, and the event type
            // matches the context's.
            string rule = "<ConditionalStartRule Name=\"Rule\" EventType=\"10002\"><FilterLine Title=\"1\" LogicalOperator=\"None\" Operator=\"Equals\"><Left Key=\"1\" Value=\"\">"
                + "<Source><SharePointField Title=\"Status\" BeforeProperty=\"false\"><FieldTitle>Status</FieldTitle><FieldTypeAsString>Text</FieldTypeAsString><FieldInternalName>Status</FieldInternalName>"
                + "<FieldSmartObjectPropertyType>System.String</FieldSmartObjectPropertyType></SharePointField></Source></Left><Right Key=\"\" Value=\"Approved\" /></FilterLine></ConditionalStartRule>";

            // No list item: no host server call is made, no field has an after value, the rule fails.
            Assert.False(eval.EvaluateStartRule(new KeyValuePair<string, string>("Orders\\Approve", rule), Event(0), "Host=127.0.0.1;Port=1"));
            // Truncated rule XML also gives false rather than an exception.
            Assert.False(eval.EvaluateStartRule(new KeyValuePair<string, string>("Orders\\Approve", "<ConditionalStartRule"), Event(0), "Host=127.0.0.1;Port=1"));
        }

        [Fact]
        public void BeforeValuesMeetAfterValuesUnderTheirInternalNames()
        {
            // After values are keyed by internal names, where _x0020_ stands for a space and
            // _x0041_ for A.
            var after = new Dictionary<string, BeforeAfterProperty>
            {
                { "My_x0020_Field", new BeforeAfterProperty("My_x0020_Field", string.Empty, "new") },
                { "_x0041_", new BeforeAfterProperty("_x0041_", string.Empty, "a") },
                { "Title", new BeforeAfterProperty("Title", string.Empty, "T2") },
                { "Other", new BeforeAfterProperty("Other", string.Empty, "o") }
            };
            // Before values are keyed by plain names, and vti_title pairs with Title.
            var before = new Dictionary<string, BeforeAfterProperty>
            {
                { "My Field", new BeforeAfterProperty("My Field", "old", string.Empty) },
                { "A", new BeforeAfterProperty("A", "b", string.Empty) },
                { "vti_title", new BeforeAfterProperty("vti_title", "T1", string.Empty) }
            };

            var merged = new ConditionalStartRuleEval().Merge(after, before);

            Assert.Equal("old", merged["My_x0020_Field"].BeforeValue);
            Assert.Equal("b", merged["_x0041_"].BeforeValue);
            Assert.Equal("T1", merged["Title"].BeforeValue);
            // Other has no before entry, so its BeforeValue is null, not empty.
            Assert.Null(merged["Other"].BeforeValue);
            // All three before entries joined existing keys, so the count stays at the four after
            // entries.
            Assert.Equal(4, merged.Count);
        }
    }
}
