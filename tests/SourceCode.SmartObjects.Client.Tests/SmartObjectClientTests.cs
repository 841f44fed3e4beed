/*
 * Tests the SmartObject client by reading an instance definition, writing it and filters back to
 * XML, and running scalar, list and SQL executions over a host connection. Every test object comes
 * from Employee, which parses EmployeeXml as assembled by the Meta and Property helpers. The
 * execution tests connect through FakeHostServer.Connect, whose handler receives each host method
 * name with its arguments and returns either null or an answer built with ArchiveX. Tests read the
 * captured request fields strictly in sequence and write answer fields in the order the client
 * reads them, so changing the field order on either side breaks these reads. Page builds the
 * compressed result pages that list and SQL answers carry.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Clients.Tests;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using Xunit;

namespace SourceCode.SmartObjects.Client.Tests
{
    public class SmartObjectClientTests
    {
        /// <summary>
        /// A fixed GUID, so the parsed, cached and sent GUIDs can all be compared to one known
        /// value.
        /// </summary>
        private static readonly Guid EmployeeGuid = new Guid("6b7f1a2e-3c4d-4e5f-8a9b-0c1d2e3f4a5b");

        /// <summary>
        /// The display block used for the object, each property and each method; name serves as
        /// both the display name and the description.
        /// </summary>
        private static string Meta(string name) =>
            "<metadata><display><displayname>" + name + "</displayname><description>" + name + "</description></display></metadata>";

        /// <summary>
        /// Writes a property element with unique set to false; inner is placed after the metadata,
        /// which is how Joined gets its defaultvalue.
        /// </summary>
        private static string Property(string name, string type, string inner = "") =>
            "<property name=\"" + name + "\" type=\"" + type + "\" unique=\"false\">" + Meta(name) + inner + "</property>";

        /// <summary>
        /// An instance definition as GetSmartObjectInstance reads it: three properties, a create
        /// method that needs Name, a read method and a list method, and the read and list defaults.
        /// </summary>
        private static readonly string EmployeeXml =
            "<smartobjectroot name=\"Employee\" guid=\"" + EmployeeGuid + "\" version=\"3\">" + Meta("Employee") +
            "<properties>" + Property("ID", "Number") + Property("Name", "Text") +
            Property("Joined", "DateTime", "<defaultvalue>2020-01-01T00:00:00</defaultvalue>") +
            "</properties><methods>" +
            "<method name=\"Create\" type=\"create\" transaction=\"false\">" + Meta("Create") +
            "<input><property name=\"Name\" /><property name=\"Joined\" /></input><requiredproperties><property name=\"Name\" /></requiredproperties>" +
            "<returnproperties><property name=\"ID\" /></returnproperties></method>" +
            "<method name=\"Load\" type=\"read\" transaction=\"false\">" + Meta("Load") +
            "<input><property name=\"ID\" /></input><returnproperties><property name=\"ID\" /><property name=\"Name\" /></returnproperties></method>" +
            "<method name=\"GetList\" type=\"list\" transaction=\"false\">" + Meta("GetList") +
            "<returnproperties><property name=\"ID\" /><property name=\"Name\" /></returnproperties></method>" +
            "</methods><defaults><methods><read name=\"Load\" /><list name=\"GetList\" /></methods></defaults></smartobjectroot>";

        /// <summary>
        /// Each call parses EmployeeXml through a new SmartObjectClientServer, so values or
        /// MethodToExecute set in one test do not carry over to another.
        /// </summary>
        private static SmartObject Employee() => new SmartObjectClientServer().GetSmartObjectInstance(EmployeeXml);

        /// <summary>
        /// Removes the xsi and xsd namespace declarations that XML serialization can add, so the
        /// filter XML can be compared as a plain string.
        /// </summary>
        private static string Compact(string xml) => xml.Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "");

        [Fact]
        public void InstanceDefinitionIsReadIntoTheSmartObject()
        {
            SmartObject so = Employee();

            Assert.Equal("Employee", so.Name);
            Assert.Equal(EmployeeGuid, so.Guid);
            // Properties keep their document order and can be indexed by position as well as by
            // name.
            Assert.Equal(new[] { "ID", "Name", "Joined" }, new[] { so.Properties[0].Name, so.Properties[1].Name, so.Properties[2].Name });
            Assert.Equal(PropertyType.DateTime, so.Properties["Joined"].Type);
            Assert.Equal(MethodType.create, so.Methods["Create"].Type);
            Assert.True(so.Methods["Create"].RequiredProperties.Contains("Name"));
            Assert.Equal(MethodType.list, so.ListMethods["GetList"].Type);
            // The read and list entries under defaults give exactly two default methods.
            Assert.Equal(2, so.Default.DefaultMethods.Count);
        }

        [Fact]
        public void DefaultMethodNamesAreWrittenToTheXml()
        {
            // The defaults are read from lowercase read and list elements but are expected back as
            // capitalized Read and List elements.
            Assert.Contains("<Read name=\"Load\" /><List name=\"GetList\" />", Employee().ToXml());
        }

        [Fact]
        public void DefaultValueWrittenToTheXmlIsReadBack()
        {
            // Round trip: the ToXml output fed back into GetSmartObjectInstance must still carry
            // Joined's default value.
            SmartObject read = new SmartObjectClientServer().GetSmartObjectInstance(Employee().ToXml());
            Assert.Contains("<defaultvalue>2020-01-01T00:00:00</defaultvalue>", read.ToXml());
        }

        [Fact]
        public void EmptyStringConvertsToTheDefaultNumber()
        {
            // An empty string with no format provider converts to default(int), which is 0, rather
            // than failing.
            Assert.Equal(0, Converter.ChangeType<int>(string.Empty, null));
        }

        [Fact]
        public void ServerInfoWithoutMethodsIsReadBackFromItsXml()
        {
            // Worked example: the version string 4.7 is read back with MinorVersion 7, and an
            // empty method list comes back with a count of 0.
            ServerInfo info = ServerInfo.Create(new ServerInfo("SmartObjects", "4.7", 1, new System.Collections.Generic.List<string>()).ToXml());
            Assert.Equal(new object[] { "SmartObjects", 7, 0 }, new object[] { info.Name, info.MinorVersion, info.Methods.Count });
        }

        [Fact]
        public void FilterIsWrittenAsXmlAndReadBack()
        {
            // The tree is And(Equals(Name, 'Ann'), Not(IsNull(ID))), which must serialize to
            // nested left and right elements.
            Filter filter = new And(
                new Equals(new PropertyExpression("Name", PropertyType.Text), new ValueExpression("Ann", PropertyType.Text)),
                new Not(new IsNull(new PropertyExpression("ID", PropertyType.Number))));

            string xml = Compact(new FilterExp(filter).GetFilterXml().OuterXml);
            Assert.Equal("<filterexp><and><left><equals><left><propertyexp name=\"Name\" sotype=\"Text\" /></left><right><valueexp sotype=\"text\">Ann</valueexp></right></equals></left>" +
                "<right><not><predicate><isnull><property><propertyexp name=\"ID\" sotype=\"Number\" /></property></isnull></predicate></not></right></and></filterexp>", xml);

            // Reading goes through the element names of the filter resources.
            FilterExp read = (FilterExp)new XmlSerializer(typeof(FilterExp)).Deserialize(new StringReader(xml));
            // The deserialized tree prints as infix text, with NOT placed before the IS NULL
            // predicate.
            Assert.Equal("Name = 'Ann' and NOT ID IS NULL", read.Filter.ToString());
        }

        [Fact]
        public void DefinitionFromTheServerIsLoaded()
        {
            // The server writes the definition with the client's own SaveInstance, in the version the client asks for.
            object[] asked = null;
            // The handler records the definition request's arguments and answers by running the
            // non-public SaveInstance on a new Employee, using the version taken from args[1] and
            // false for the boolean argument.
            SmartObjectClientServer client = FakeHostServer.Connect<SmartObjectClientServer>((method, args) =>
            {
                asked = args;
                return FakeHostServer.Answer(ax => typeof(SmartObject)
                    .GetMethod("SaveInstance", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(ArchiveX), typeof(SmartObjectVersion), typeof(bool) }, null)
                    .Invoke(Employee(), new object[] { ax, (SmartObjectVersion)args[1], false }));
            }, out FakeHostServer server);

            SmartObject so = client.GetSmartObject("Employee");

            // The client asks for the object by name, with CURRENTSMOVERSION as the version.
            Assert.Equal(new object[] { "Employee", SmartObjectClientServer.CURRENTSMOVERSION }, asked);
            Assert.Equal(EmployeeGuid, so.Guid);
            Assert.Contains("<defaultvalue>2020-01-01T00:00:00</defaultvalue>", so.ToXml());
            // The first default method resolves to Load, whose type is read.
            Assert.Equal(MethodType.read, so.Default.DefaultMethods[0].Method.Type);
            // A second request is answered from the cache, with a copy.
            Assert.Equal(EmployeeGuid, client.GetSmartObject("Employee").Guid);
            // Two GetSmartObject calls make only one host call, so the second request was not sent
            // to the host.
            Assert.Single(server.Calls);
        }

        [Fact]
        public void UnknownSmartObjectIsReportedAsNotFound()
        {
            // A handler that returns null for every call is enough for GetSmartObject to throw
            // SmartObjectNotFoundException naming the object.
            SmartObjectClientServer client = FakeHostServer.Connect<SmartObjectClientServer>((method, args) => null, out _);

            var e = Assert.Throws<SmartObjectNotFoundException>(() => client.GetSmartObject("Nobody"));
            Assert.Contains("Nobody", e.Message);
        }

        [Fact]
        public void ScalarExecutionSendsTheValuesAndReadsTheResult()
        {
            ArchiveX request = null;
            SmartObjectClientServer client = FakeHostServer.Connect<SmartObjectClientServer>((method, args) =>
            {
                // The request buffer is args[0]; it is kept so its fields can be read in order
                // after the call.
                request = new ArchiveX((byte[])args[0]);
                return FakeHostServer.Answer(ax =>
                {
                    // Answer fields are written in the order the client reads them; the final
                    // pair, ID and 42, is what ends up on the ID property.
                    ax.AddBool(true);
                    ax.AddBool(true);
                    ax.AddInt64(1);
                    ax.AddInt32(0);
                    ax.AddString("Employees");
                    ax.AddString("Create");
                    ax.AddString(null);
                    ax.AddInt64(1);
                    ax.AddString("ID");
                    ax.AddString("42");
                });
            }, out FakeHostServer server);

            SmartObject so = Employee();
            so.MethodToExecute = "Create";
            so.Properties["Name"].Value = "Ann";
            client.ExecuteScalar(so);

            // A scalar execution makes exactly one host call, ExecuteInstance.
            Assert.Equal(new[] { "ExecuteInstance" }, server.Calls.Select(c => c.Method));
            // The header is read in a fixed order: archive version 4, two integers, the object
            // name, its GUID as text, another integer and then the result name.
            Assert.Equal(4, request.Version);
            Assert.Equal(1L, request.GetInt64());
            Assert.Equal(0L, request.GetInt64());
            Assert.Equal("Employee", request.GetString());
            Assert.Equal(EmployeeGuid.ToString(), request.GetString());
            Assert.Equal(3L, request.GetInt64());
            request.GetString(); // result name
            // Only the property with a value is sent; the unset default of Joined goes along for a create.
            Assert.Equal(typeof(SmartProperty).FullName, request.GetString());
            Assert.Equal(new[] { "Name", "Text", "Ann", "none" }, new[] { request.GetString(), request.GetString(), request.GetString(), request.GetString() });
            Assert.Equal(typeof(SmartProperty).FullName, request.GetString());
            Assert.Equal(new[] { "Joined", "DateTime", "2020-01-01T00:00:00", "none" }, new[] { request.GetString(), request.GetString(), request.GetString(), request.GetString() });
            // A null string ends the property list, and the method name follows it.
            Assert.Null(request.GetString());
            Assert.Equal("Create", request.GetString());

            // ID is filled from the answer; the request never set it.
            Assert.Equal("42", so.Properties["ID"].Value);
        }

        [Fact]
        public void RequiredPropertyWithoutValueStopsTheCallBeforeTheServer()
        {
            SmartObjectClientServer client = FakeHostServer.Connect<SmartObjectClientServer>((method, args) => null, out FakeHostServer server);
            SmartObject so = Employee();
            so.MethodToExecute = "Create";

            // Name is required by Create but left unset, so ExecuteScalar throws
            // NullReferenceException, and the empty call list shows that nothing reached the host.
            Assert.Throws<NullReferenceException>(() => client.ExecuteScalar(so));
            Assert.Empty(server.Calls);
        }

        [Fact]
        public void UnsuccessfulResultBecomesSmartObjectException()
        {
            // The answer XML, under service instance HR, holds one warning message and one
            // exception that carries both a message and an inner exception message.
            const string result = "<brokerpackage><result successful=\"false\"><serviceinstances><serviceinstance name=\"HR\" guid=\"1\"><messages>" +
                "<message severity=\"Warning\">Slow</message></messages><exception><messages><message>Denied</message><innerexception>No rights</innerexception></messages></exception>" +
                "</serviceinstance></serviceinstances></result></brokerpackage>";
            SmartObjectClientServer client = FakeHostServer.Connect<SmartObjectClientServer>((method, args) =>
                FakeHostServer.Answer(ax => { ax.AddBool(false); ax.AddString(result); }), out _);
            SmartObject so = Employee();
            so.MethodToExecute = "Load";

            var e = Assert.Throws<SmartObjectException>(() => client.ExecuteScalar(so));

            // Worked example: the warning becomes BrokerData[0] with severity Warning, and the
            // exception becomes BrokerData[1] with severity Error, service HR, message Denied and
            // inner message No rights.
            Assert.Equal(2, e.BrokerData.Count);
            var error = e.BrokerData[1];
            Assert.Equal(SeverityType.Warning, e.BrokerData[0].Severity);
            Assert.Equal(new[] { "HR", "Denied", "No rights" }, new[] { error.ServiceName, error.Message, error.InnerExceptionMessage });
            Assert.Equal(SeverityType.Error, error.Severity);
            Assert.Contains("Denied", e.Message);
        }

        [Fact]
        public void ExceptionThrownByTheServerReachesTheCaller()
        {
            SmartObjectClientServer client = FakeHostServer.Connect<SmartObjectClientServer>((method, args) =>
            {
                // The exception is raised inside the host call with BrokerData built by
                // GetExceptionData, and it must reach ExecuteScalar's caller with the message Gone
                // intact.
                throw new SmartObjectException(SmartObjectClientServer.GetExceptionData(
                    "<brokerpackage><result successful=\"false\"><serviceinstances><serviceinstance name=\"HR\" guid=\"1\"><messages>" +
                    "<message severity=\"Error\">Gone</message></messages></serviceinstance></serviceinstances></result></brokerpackage>"));
            }, out _);
            SmartObject so = Employee();
            so.MethodToExecute = "Load";

            var e = Assert.Throws<SmartObjectException>(() => client.ExecuteScalar(so));
            Assert.Equal("Gone", e.BrokerData[0].Message);
        }

        /// <summary>
        /// Builds a result page: one leading byte, 1 when more pages follow and 0 for the last
        /// page, then the UTF-8 XML compressed with GZip.
        /// </summary>
        private static byte[] Page(bool more, string xml)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                stream.WriteByte(more ? (byte)1 : (byte)0);
                // leaveOpen is true so the MemoryStream outlives the GZipStream; disposing the
                // GZipStream before ToArray is what flushes the compressed data into the stream.
                using (GZipStream gz = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(xml);
                    gz.Write(bytes, 0, bytes.Length);
                }
                return stream.ToArray();
            }
        }

        [Fact]
        public void ListIsSentWithItsFilterAndItsPagesAreRead()
        {
            string filter = null;
            // One handler serves both calls: ReturnResultsText gets the final page, and any other
            // call is treated as the list request, whose fields are checked before the first page
            // is returned.
            SmartObjectClientServer client = FakeHostServer.Connect<SmartObjectClientServer>((method, args) =>
            {
                if (method == "ReturnResultsText")
                    return Page(false, "<result><l><r>3</r><r>Cy</r></l></result>");
                ArchiveX request = new ArchiveX((byte[])args[0]);
                // Skips the header fields, in the same order the scalar test reads them, up to the
                // property list.
                request.GetInt64(); request.GetInt64(); request.GetString(); request.GetString(); request.GetInt64(); request.GetString();
                Assert.Null(request.GetString()); // no values are set
                Assert.Equal("GetList", request.GetString());
                // A true flag comes before the filter XML string, which is captured for the
                // assertion below.
                Assert.True(request.GetBool());
                filter = request.GetString();
                return FakeHostServer.Answer(ax =>
                {
                    ax.AddBool(true);
                    ax.AddBool(true);
                    ax.AddInt64(3);
                    ax.AddInt32(2);
                    ax.AddInt64(2);
                    ax.AddString("ID");
                    ax.AddString("Name");
                    ax.AddInt32(0);
                    // The first page holds rows 1/Ann and 2 with an empty Name cell and is flagged
                    // as having more pages, so the reader asks ReturnResultsText for row 3.
                    ax.AddByteArray(Page(true, "<result><l><r>1</r><r>Ann</r></l><l><r>2</r><r /></l></result>"));
                });
            }, out FakeHostServer server);
            SmartObject so = Employee();
            so.MethodToExecute = "GetList";
            // The StartsWith filter set on the list method is what gets sent as the filterexp
            // string.
            so.ListMethods["GetList"].Filter = new StartsWith(new PropertyExpression("Name", PropertyType.Text), new ValueExpression("A", PropertyType.Text));

            var rows = new System.Collections.Generic.List<string>();
            using (SmartObjectReader reader = client.ExecuteListReader(so))
            {
                while (reader.Read())
                    rows.Add(reader["ID"] + ":" + reader["Name"]);
            }

            Assert.StartsWith("<filterexp><startswith><left><propertyexp name=\"Name\"", filter);
            // The empty cell reads as an empty string, giving 2:, and the rows of both pages come
            // back in order.
            Assert.Equal(new[] { "1:Ann", "2:", "3:Cy" }, rows);
            // The first two host calls are the list execution, then the request for the next page.
            Assert.Equal(new[] { "ExecuteList", "ReturnResultsText" }, server.Calls.Take(2).Select(c => c.Method));
        }

        /// <summary>
        /// A list answer without a record count (-1): two pages of two rows, the second sent on request.
        /// </summary>
        private static SmartObjectClientServer PagedList(out FakeHostServer server) => FakeHostServer.Connect<SmartObjectClientServer>((method, args) =>
        {
            // The second and last page, with rows 3/Cy and 4/Di, is sent only when the reader asks
            // for more.
            if (method == "ReturnResultsText")
                return Page(false, "<result><l><r>3</r><r>Cy</r></l><l><r>4</r><r>Di</r></l></result>");
            // Any other host method gets null.
            if (method != "ExecuteList")
                return null;
            return FakeHostServer.Answer(ax =>
            {
                ax.AddBool(true);
                ax.AddBool(true);
                ax.AddInt64(-1);
                ax.AddInt32(-1);
                ax.AddInt64(2);
                ax.AddString("ID");
                ax.AddString("Name");
                ax.AddInt32(2);
                ax.AddByteArray(Page(true, "<result><l><r>1</r><r>Ann</r></l><l><r>2</r><r>Bo</r></l></result>"));
            });
        }, out server);

        [Fact]
        public void SeekWithoutARecordCountReadsTheAskedRecord()
        {
            SmartObject so = Employee();
            so.MethodToExecute = "GetList";

            using (SmartObjectReader reader = PagedList(out _).ExecuteListReader(so))
            {
                Assert.True(reader.HasRows);
                // Worked example: with no record count, Seek(2) still lands on Bo, the second row
                // of the first page.
                Assert.True(reader.Seek(2));
                Assert.Equal("Bo", reader["Name"]);
            }
        }

        [Fact]
        public void ListExecutionDataIsSentWithTheListOptions()
        {
            SmartObject so = Employee();
            so.MethodToExecute = "GetList";
            // ExecutionData from the options travels in the second argument of the ExecuteList
            // call.
            PagedList(out FakeHostServer server).ExecuteList(so, new ExecuteListOptions { ExecutionData = "hint" });

            // After two booleans are skipped, the execution data string must read hint.
            ArchiveX options = new ArchiveX((byte[])server.Calls.First(c => c.Method == "ExecuteList").Args[1]);
            options.GetBool(); options.GetBool();
            Assert.Equal("hint", options.GetString());
        }

        [Fact]
        public void ValueSetOnADeepCloneOfAListLeavesTheListAsItIs()
        {
            SmartObject so = Employee();
            so.MethodToExecute = "GetList";
            SmartObjectList list = PagedList(out _).ExecuteList(so);

            // The deep clone must not share property objects with the list, so setting Zed on the
            // copy leaves Ann on the original.
            SmartObjectList copy = (SmartObjectList)list.DeepClone();
            copy.SmartObjectsList[0].Properties["Name"].Value = "Zed";

            Assert.Equal("Zed", copy.SmartObjectsList[0].Properties["Name"].Value);
            Assert.Equal("Ann", list.SmartObjectsList[0].Properties["Name"].Value);
        }

        [Fact]
        public void SqlQueryIsRefusedWhileAListReaderIsOpen()
        {
            SmartObjectClientServer client = PagedList(out FakeHostServer server);
            SmartObject so = Employee();
            so.MethodToExecute = "GetList";

            // While a list reader on this client is open, an SQL query throws, and no
            // ExecuteSQLQuery call reaches the host.
            using (client.ExecuteListReader(so))
            {
                Assert.Throws<Exception>(() => client.ExecuteSQLQueryReader("SELECT ID FROM Employee", null, false));
            }
            Assert.DoesNotContain("ExecuteSQLQuery", server.Calls.Select(c => c.Method));
        }

        [Fact]
        public void SqlQuerySendsItsParametersAndReadsTheColumns()
        {
            object[] sent = null;
            SmartObjectClientServer client = FakeHostServer.Connect<SmartObjectClientServer>((method, args) =>
            {
                // Only ExecuteSQLQuery is answered, and its arguments are captured so the sent
                // parameters can be inspected.
                if (method != "ExecuteSQLQuery")
                    return null;
                sent = args;
                return FakeHostServer.Answer(ax =>
                {
                    // The single column, Total, is declared with the decimal type name, and its
                    // page value 12.5 is expected back as 12.5m.
                    ax.AddBool(true);
                    ax.AddInt32(1);
                    ax.AddInt32(1);
                    ax.AddInt32(1);
                    ax.AddInt32(1);
                    ax.AddString("Total");
                    ax.AddString(typeof(decimal).ToString());
                    ax.AddByteArray(Page(false, "<result><l><r>12.5</r></l></result>"));
                });
            }, out _);

            DataTable table = client.ExecuteSQLQueryDataTable("SELECT Total FROM Orders WHERE ID = @id", new[] { new SqlParameter("@id", 7) });

            // The SqlParameter is sent in args[2] as a single SmartObjectSQLParameter, carrying
            // its name, the value 7 and DbType Int32 to match the int value.
            var parameter = Assert.Single((System.Collections.Generic.List<SmartObjectSQLParameter>)sent[2]);
            Assert.Equal(new object[] { "@id", 7, DbType.Int32 }, new object[] { parameter.ParameterName, parameter.Value, parameter.DbType });
            Assert.Equal("Total", table.Columns[0].ColumnName);
            Assert.Equal(12.5m, table.Rows[0][0]);
        }
    }
}
