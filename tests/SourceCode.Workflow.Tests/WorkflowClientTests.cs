/*
 * Tests the workflow client against LoopbackWorkflowServer, which answers each call through a
 * handler that first checks the arguments the client sent. Open registers an AuthConStr handler
 * and connects, so a test can then add handlers for the calls it makes. The answers are written
 * with ArchiveX in the order the client reads them; WriteItem and WriteProcessInstance build the
 * nested worklist item and process instance layouts. Other tests cover connection failures, server
 * error text, on-demand data fields, sharing settings, the timer, connection string parsing and
 * ArchiveX itself.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SourceCode.Workflow.Client;
using SourceCode.Workflow.Runtime;
using Xunit;

namespace SourceCode.Workflow.Tests
{
    public class WorkflowClientTests
    {
        /// <summary>
        /// The password p;w contains the separator, and the first test checks that it comes back
        /// whole after parsing.
        /// </summary>
        private const string ConStr = "Integrated=False;IsPrimaryLogin=True;Authenticate=True;UserID=DOMAIN\\jane;Password=p;w";

        /// <summary>
        /// Registers the AuthConStr answer before opening, because the client sends it during Open;
        /// handlers for later calls can be added afterwards.
        /// </summary>
        private static Connection Open(LoopbackWorkflowServer server)
        {
            server.On("AuthConStr", ar =>
            {
                var answer = LoopbackWorkflowServer.Answer();
                LoopbackWorkflowServer.WriteUser(answer, "K2:DOMAIN\\jane", "jane");
                return answer;
            });
            var connection = new Connection();
            connection.Open("127.0.0.1:" + server.Port, ConStr);
            return connection;
        }

        [Fact]
        public void Open_SendsTheConnectionStringAndReadsTheUser()
        {
            using (var server = new LoopbackWorkflowServer())
            {
                string sent = null;
                server.On("AuthConStr", ar =>
                {
                    // The connection string is the first argument of AuthConStr.
                    sent = ar.GetString();
                    var answer = LoopbackWorkflowServer.Answer();
                    LoopbackWorkflowServer.WriteUser(answer, "K2:DOMAIN\\jane", "jane");
                    return answer;
                });
                using (var connection = new Connection())
                {
                    connection.Open("127.0.0.1:" + server.Port, ConStr);

                    Assert.Equal("K2:DOMAIN\\jane", connection.User.FQN);
                    Assert.Equal("jane@example.test", connection.User.Email);
                    var setup = new ConnectionSetup();
                    // Parsing the string that was sent shows the credentials reach the server
                    // intact, including the password's semicolon.
                    setup.ParseConnectionString(sent);
                    Assert.Equal("False", setup.ConnectionParameters[ConnectionSetup.ParamKeys.Integrated]);
                    Assert.Equal("DOMAIN\\jane", setup.ConnectionParameters[ConnectionSetup.ParamKeys.UserID]);
                    Assert.Equal("p;w", setup.ConnectionParameters[ConnectionSetup.ParamKeys.Password]);
                }
            }
        }

        [Fact]
        public void OpenWorklist_SendsTheCriteriaAndReadsTheItems()
        {
            using (var server = new LoopbackWorkflowServer())
            using (var connection = Open(server))
            {
                object[] request = null;
                server.On("OpenWorklist2", ar =>
                {
                    // Reads the request field by field in the client's order. A count or type
                    // mismatch makes the handler throw, and the call then fails.
                    request = new object[] { ar.GetString(), ar.GetString(), ar.GetInt32(), ar.GetInt32(), ar.GetInt32(), ar.GetBool(),
                        ar.GetByte(), ar.GetByte(), ar.GetString(), ar.GetByte(), ar.GetObject(), ar.GetInt32(), ar.GetByte(), ar.GetString(), ar.GetByte() };
                    var answer = LoopbackWorkflowServer.Answer();
                    // One item is written, then a total count of 3, which can exceed the number of
                    // items returned.
                    answer.AddInt32(1);
                    WriteItem(answer);
                    answer.AddInt32(3);
                    return answer;
                });
                var criteria = new WorklistCriteria { Platform = "ASP", Count = 10 };
                criteria.AddFilterField(WCField.ProcessFolio, WCCompare.Like, "Order%");
                criteria.AddSortField(WCField.ProcessStartDate, WCSortOrder.Descending);

                Worklist worklist = connection.OpenWorklist(criteria);

                // AddFilterField without a logical operator is sent as WCLogical.And, and each
                // string field the test did not set goes out as an empty string.
                Assert.Equal(new object[] { "ASP", "", 0, 10, 1, false, (byte)WCLogical.And, (byte)WCField.ProcessFolio, "", (byte)WCCompare.Like, "Order%",
                    1, (byte)WCField.ProcessStartDate, "", (byte)WCSortOrder.Descending }, request);
                Assert.Equal(1, worklist.Count);
                Assert.Equal(3, worklist.TotalCount);
                WorklistItem item = worklist[0];
                Assert.Equal("41_7", item.SerialNumber);
                Assert.Equal(WorklistStatus.Open, item.Status);
                Assert.Equal("Order 1", item.ProcessInstance.Folio);
                Assert.Equal("K2:DOMAIN\\bob", item.ProcessInstance.Originator.FQN);
                // The field was written as Amount and is found as amount, so the DataFields lookup
                // ignores case.
                Assert.Equal(12.5m, item.ProcessInstance.DataFields["amount"].Value);
                Assert.Equal("Approve", item.ActivityInstanceDestination.Name);
                Assert.Equal(new[] { "Approve", "Decline" }, item.Actions.Cast<SourceCode.Workflow.Client.Action>().Select(a => a.Name));
                Assert.Equal("jane", item.AllocatedUser);
                Assert.Equal(new DateTime(2024, 5, 1), item.DueDate);
            }
        }

        [Fact]
        public void OnDemandField_IsFetchedAsBytesOnFirstRead()
        {
            using (var server = new LoopbackWorkflowServer())
            using (var connection = Open(server))
            {
                object[] request = null;
                server.On("OpenProcessInstance", ar =>
                {
                    Assert.Equal(41, ar.GetInt32());
                    var answer = LoopbackWorkflowServer.Answer();
                    WriteProcessInstance(answer, onDemandLong: true);
                    return answer;
                });
                server.On("LoadDataFieldOnDemand", ar =>
                {
                    request = new object[] { ar.GetInt32(), ar.GetInt32(), ar.GetInt32(), ar.GetInt32(), ar.GetString(), ar.GetBool() };
                    var answer = LoopbackWorkflowServer.Answer();
                    answer.AddByteArray(BitConverter.GetBytes(1234567890123L));
                    answer.AddString("meta");
                    return answer;
                });

                ProcessInstance instance = connection.OpenProcessInstance(41);
                // Opening the instance must not fetch the on-demand field yet.
                Assert.Equal(0, server.Calls.Count(c => c == "LoadDataFieldOnDemand"));
                DataField field = instance.DataFields["Amount"];

                // The first read of Value sends LoadDataFieldOnDemand, and the eight returned
                // bytes are read as the long 1234567890123.
                Assert.Equal(1234567890123L, field.Value);
                Assert.Equal("meta", field.MetaData);
                // The request carries the field id 3, the instance id 41 and the 5 written by
                // WriteProcessInstance, then 0, the field name and true.
                Assert.Equal(new object[] { 3, 41, 5, 0, "Amount", true }, request);
            }
        }

        [Fact]
        public void ServerError_IsThrownWithTheServersText()
        {
            using (var server = new LoopbackWorkflowServer())
            using (var connection = Open(server))
            {
                server.On("OpenProcessInstance", ar => throw new InvalidOperationException("Process instance 9 not found"));

                var error = Assert.Throws<ClientException>(() => connection.OpenProcessInstance(9));

                // The server's text becomes the ClientException message unchanged.
                Assert.Equal("Process instance 9 not found", error.Message);
            }
        }

        [Fact]
        public void GetComments_ReadsUntilTheAnswerEnds_AndRejectsInstanceZero()
        {
            using (var server = new LoopbackWorkflowServer())
            using (var connection = Open(server))
            {
                server.On("GetComments", ar =>
                {
                    Assert.Equal(12, ar.GetInt32());
                    Assert.Equal(0, ar.GetInt32());
                    var answer = LoopbackWorkflowServer.Answer();
                    foreach (string message in new[] { "first", "second" })
                    {
                        // Each comment begins with an int that the client reports as its Id. The
                        // message lengths 5 and 6 are used so the two Ids differ.
                        answer.AddInt32(message.Length);
                        answer.AddString("12_0");
                        answer.AddString("K2:DOMAIN\\jane");
                        answer.AddDateTime(new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc));
                        answer.AddInt32(12);
                        answer.AddInt32(0);
                        answer.AddString(message);
                    }
                    return answer;
                });

                var comments = connection.GetComments(12).ToList();

                Assert.Equal(new[] { "first", "second" }, comments.Select(c => c.Message));
                Assert.Equal(new[] { 5, 6 }, comments.Select(c => c.Id));
                // A UTC date written by the server comes back as local time.
                Assert.Equal(DateTimeKind.Local, comments[0].CreatedDate.Kind);
                var error = Assert.Throws<Exception>(() => connection.GetComments(0));
                Assert.Equal("The process instance ID 0 is not valid.", error.Message);
            }
        }

        [Fact]
        public void Open_ToAPortWithNoServer_Throws()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port was freed by stopping the listener, so nothing answers there.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var connection = new Connection())
                Assert.Throws<ClientException>(() => connection.Open("127.0.0.1:" + port, ConStr));
        }

        [Fact]
        public void Open_ToAServerOlderThanVersion26_Throws()
        {
            using (var server = new LoopbackWorkflowServer { HandshakeVersion = 20 })
            {
                // A handshake version of 20 is below what the client accepts, so Open throws with
                // an upgrade message.
                var error = Assert.Throws<ClientException>(() => Open(server).Dispose());

                Assert.Contains("Please upgrade your server software.", error.Message);
            }
        }

        [Fact]
        public void GetCurrentSharingSettings_FindsTheShareItsWorkTypeAndDestinationByName()
        {
            using (var server = new LoopbackWorkflowServer())
            using (var connection = Open(server))
            {
                server.On("GetCurrentSharingSettings", ar =>
                {
                    var answer = LoopbackWorkflowServer.Answer();
                    // A success flag, then a share count of one.
                    answer.AddBool(true);
                    answer.AddInt32(1);
                    // The share: id, user, dates, type, then one work type.
                    answer.AddInt32(5);
                    answer.AddString("DOMAIN\\bob");
                    answer.AddDateTime(new DateTime(2024, 6, 1));
                    answer.AddDateTime(new DateTime(2024, 6, 30));
                    answer.AddInt16((short)ShareType.OOF);
                    answer.AddInt32(1);
                    answer.AddInt32(3);
                    answer.AddString("Sales");
                    // Criteria with no filters or sorts.
                    answer.AddString(string.Empty);
                    answer.AddString(string.Empty);
                    answer.AddInt32(0);
                    answer.AddInt32(0);
                    answer.AddInt32(0);
                    answer.AddBool(false);
                    answer.AddInt32(0);
                    // One destination with no allowed actions, then no exceptions.
                    answer.AddInt32(1);
                    answer.AddInt32(4);
                    answer.AddString("DOMAIN\\bob");
                    answer.AddInt16((short)DestinationType.User);
                    answer.AddInt32(0);
                    answer.AddInt32(0);
                    return answer;
                });

                WorklistShares shares = connection.GetCurrentSharingSettings(ShareType.OOF);

                // Shares are keyed by their id as text, and work types and destinations by name.
                WorkType workType = shares["5"].WorkTypes["Sales"];
                Assert.Equal("DOMAIN\\bob", workType.Destinations["DOMAIN\\bob"].Name);
            }
        }

        [Fact]
        public void SyncTimer_KeepsACallbackDueInAMonthWaiting()
        {
            var timer = new SyncTimer();
            var soon = new System.Threading.ManualResetEvent(false);
            var later = new System.Threading.ManualResetEvent(false);
            timer.Add(state => later.Set(), "later", DateTime.Now.AddDays(30));
            timer.Add(state => soon.Set(), "soon", DateTime.Now.AddMilliseconds(100));

            Assert.True(soon.WaitOne(5000));
            // Waiting another half second shows the callback due in 30 days did not fire along
            // with the near one.
            Assert.False(later.WaitOne(500));
        }

        [Fact]
        public void ConnectionSetup_ParsesDelimitersPasswordsAndTheOldForm()
        {
            var setup = new ConnectionSetup();
            // A leading [|] makes the pipe the delimiter, yet the password keeps the a|b it
            // contains.
            setup.ParseConnectionString("[|]Host=srv|Port=5555|Password=a|b|UserID=u");
            Assert.Equal("srv", setup.ConnectionParameters[ConnectionSetup.ParamKeys.Host]);
            Assert.Equal("5555", setup.ConnectionParameters[ConnectionSetup.ParamKeys.Port]);
            Assert.Equal("a|b", setup.ConnectionParameters[ConnectionSetup.ParamKeys.Password]);
            Assert.Equal("u", setup.ConnectionParameters[ConnectionSetup.ParamKeys.UserID]);

            var old = new ConnectionSetup();
            // Without a delimiter prefix, the comma form is read as domain, user, then a password
            // taking the rest, here pa,ss.
            old.ParseConnectionString("DOM,user,pa,ss");
            Assert.Equal("DOM", old.ConnectionParameters[ConnectionSetup.ParamKeys.WindowsDomain]);
            Assert.Equal("user", old.ConnectionParameters[ConnectionSetup.ParamKeys.UserID]);
            Assert.Equal("pa,ss", old.ConnectionParameters[ConnectionSetup.ParamKeys.Password]);

            // The built string keeps only the listed keys, behind its delimiter.
            var built = new ConnectionSetup { ConnectionString = "UserID=u;Password=x;NetworkType=Other" };
            Assert.StartsWith("[;];", built.ConnectionString);
            // Keys in the built string are lower-case, as password=x shows.
            Assert.Contains("password=x", built.ConnectionString);
            Assert.DoesNotContain("networktype", built.ConnectionString);
        }

        [Fact]
        public void ArchiveX_ReadsFieldsBackInOrder_PatchesCounts_AndRejectsAnotherType()
        {
            var ar = new ArchiveX();
            ar.AddVersion(50);
            // The position is saved before the count is written, so SetInt32 can overwrite the
            // count once the real number is known.
            int countPos = ar.Position;
            ar.AddInt32(3);
            ar.AddString(null);
            ar.AddDecimal(-1.25m);
            ar.AddGuid(new Guid("6d0c5c2e-6f8e-4a38-9d65-0f3c3c1c9a11"));
            ar.AddByteArray(new byte[] { 1, 2, 3 });
            // The count 3 is replaced by 2 at the saved position, without moving the write
            // position.
            ar.SetInt32(countPos, 2);
            ar.Update();

            var read = new ArchiveX(ar.GetBytes());

            Assert.Equal(50, read.Version);
            // Count is 5, the int, null string, decimal, guid and byte array, so the version stamp
            // is not counted as a field.
            Assert.Equal(5, read.Count);
            Assert.Equal(2, read.GetInt32());
            Assert.Null(read.GetString());
            Assert.Equal(ArchiveXDataType.Decimal, read.NextFieldType);
            // Reading the wrong type throws without consuming the field, so GetDecimal still reads
            // it next.
            Assert.Throws<Exception>(() => read.GetDouble());
            Assert.Equal(-1.25m, read.GetDecimal());
            Assert.Equal(new Guid("6d0c5c2e-6f8e-4a38-9d65-0f3c3c1c9a11"), read.GetGuid());
            Assert.Equal(new byte[] { 1, 2, 3 }, read.GetByteArray());
            // With every field read, Position equals Size and one more read throws.
            Assert.Equal(read.Size, read.Position);
            Assert.Throws<Exception>(() => read.GetInt32());
        }

        private static void WriteItem(ArchiveX ar)
        {
            // The 7 here matches the destination written below, and with the instance id 41 it
            // forms the serial number 41_7.
            ar.AddInt32(7);
            ar.AddByte((byte)WorklistStatus.Open);
            ar.AddString(string.Empty);
            ar.AddString("41_7");
            WriteProcessInstance(ar, onDemandLong: false);
            // Activity instance destination, with no fields.
            ar.AddInt32(7);
            ar.AddInt32(2);
            ar.AddInt32(70);
            ar.AddString("Approve");
            ar.AddString(string.Empty);
            ar.AddString(string.Empty);
            ar.AddInt32(1);
            ar.AddInt32(0);
            ar.AddDateTime(new DateTime(2024, 4, 1));
            ar.AddInt32(0);
            ar.AddInt32(0);
            ar.AddString("Approve order");
            // Event instance.
            ar.AddInt32(9);
            ar.AddString("Client Event");
            ar.AddString(string.Empty);
            ar.AddString(string.Empty);
            ar.AddInt32(1);
            ar.AddInt32(0);
            ar.AddDateTime(new DateTime(2024, 4, 1));
            // Actions, then platform, allocated user, instruction and due date.
            ar.AddInt32(2);
            foreach (string action in new[] { "Approve", "Decline" })
            {
                ar.AddString(action);
                ar.AddString(string.Empty);
                ar.AddBool(true);
            }
            ar.AddString("ASP");
            ar.AddString("jane");
            ar.AddString(string.Empty);
            ar.AddBool(true);
            ar.AddDateTime(new DateTime(2024, 5, 1));
        }

        private static void WriteProcessInstance(ArchiveX ar, bool onDemandLong)
        {
            // The second int, 41, is the instance id that the tests open and that begins the
            // serial number.
            ar.AddInt32(5);
            ar.AddInt32(41);
            ar.AddString("Order");
            ar.AddString("Sales\\Order");
            ar.AddString("Sales");
            ar.AddString(string.Empty);
            ar.AddString(string.Empty);
            ar.AddInt32(1);
            ar.AddInt32(0);
            ar.AddString("Order 1");
            ar.AddDateTime(new DateTime(2024, 4, 1));
            LoopbackWorkflowServer.WriteUser(ar, "K2:DOMAIN\\bob", "bob");
            ar.AddByte((byte)ProcessInstance.Status.Active);
            ar.AddGuid(Guid.NewGuid());
            ar.AddString(string.Empty);
            // One data field, then no XML fields.
            ar.AddInt32(1);
            // The data field's id is 3; the on-demand request sends it back first.
            ar.AddInt32(3);
            ar.AddString("Amount");
            ar.AddByte((byte)(onDemandLong ? DataType.TypeLong : DataType.TypeDecimal));
            ar.AddString(string.Empty);
            ar.AddBool(false);
            ar.AddBool(onDemandLong);
            // When the field is on demand, its value and metadata are left out, so the client must
            // fetch them later; otherwise the decimal 12.5 and empty metadata follow.
            if (!onDemandLong)
            {
                ar.AddDecimal(12.5m);
                ar.AddString(string.Empty);
            }
            ar.AddInt32(0);
        }
    }
}
