/*
 * Runs SOCommand and SODataReader over an SOConnection whose SmartObject client server is swapped,
 * by reflection, for a FakeHostServer, so each server call lands in a handler lambda. The handlers
 * answer definition requests by writing EmployeeXml or DepartmentXml with the client's own
 * non-public SaveInstance. They answer list executions with Rows and instance executions with
 * Result. Execution reads back the request archive the client sent, so tests can check the method,
 * the filter XML and the property values. Run puts several command texts through one connection
 * with DirectExecution off and collects every Execution in arrival order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using SourceCode.Clients.Tests;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client;
using Xunit;

namespace SourceCode.Data.SmartObjectsClient.Tests
{
    /// <summary>
    /// Commands over a connection whose far end is the test's host server: it answers the
    /// SmartObject definition, and the list and scalar executions, as the SmartObject server does.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// The same name fills both the display name and the description, and the block is reused
        /// for objects, properties and methods.
        /// </summary>
        private static string Meta(string name) =>
            "<metadata><display><displayname>" + name + "</displayname><description>" + name + "</description></display></metadata>";

        /// <summary>
        /// Only a property named exactly "ID" is unique. For example, Property("DepartmentID",
        /// "Number") gets unique="false", because bool.ToString().ToLower() writes "true" or
        /// "false".
        /// </summary>
        private static string Property(string name, string type) =>
            "<property name=\"" + name + "\" type=\"" + type + "\" unique=\"" + (name == "ID").ToString().ToLower() + "\">" + Meta(name) + "</property>";

        /// <summary>
        /// The inputs, required and returns arguments are ready-made property fragments such as Id,
        /// Name or Id + Name, and an empty string leaves that element empty. The transaction
        /// attribute is always false.
        /// </summary>
        private static string Method(string name, string type, string inputs, string required, string returns) =>
            "<method name=\"" + name + "\" type=\"" + type + "\" transaction=\"false\">" + Meta(name) + "<input>" + inputs + "</input><requiredproperties>" + required +
            "</requiredproperties><returnproperties>" + returns + "</returnproperties></method>";

        /// <summary>
        /// These two property references are the building blocks of every method's input, required
        /// and return lists, and Id + Name lists both properties.
        /// </summary>
        private const string Id = "<property name=\"ID\" />", Name = "<property name=\"Name\" />";

        /// <summary>
        /// Employee: ID, Name and the department it belongs to (by its association), a create, a
        /// load, an update and a delete, and a list method. Department: ID and Name, and a list.
        /// </summary>
        private static readonly string EmployeeXml =
            "<smartobjectroot name=\"Employee\" guid=\"" + Guid.NewGuid() + "\" version=\"1\">" + Meta("Employee") +
            "<properties>" + Property("ID", "Number") + Property("Name", "Text") + Property("DepartmentID", "Number") + "</properties><methods>" +
            Method("Create", "create", Name, Name, Id) + Method("Load", "read", Id, Id, Id + Name) + Method("Save", "update", Id + Name, Id, "") +
            Method("Remove", "delete", Id, Id, "") + Method("GetList", "list", "", "", Id + Name) +
            "</methods><defaults><methods><read name=\"Load\" /><list name=\"GetList\" /></methods></defaults>" +
            "<associations><association name=\"EmployeeDepartment\" guid=\"" + Guid.NewGuid() + "\" associationtype=\"ManyToOne\" soname=\"Department\">" +
            "<properties><property name=\"ID\" mapto=\"DepartmentID\" /></properties></association></associations></smartobjectroot>";

        /// <summary>
        /// This object has only a list method, set as its default list. Definition picks it only
        /// when the requested name is exactly "Department", and any other name gets EmployeeXml.
        /// The guids are made once per test process because the fields are static.
        /// </summary>
        private static readonly string DepartmentXml =
            "<smartobjectroot name=\"Department\" guid=\"" + Guid.NewGuid() + "\" version=\"1\">" + Meta("Department") +
            "<properties>" + Property("ID", "Number") + Property("Name", "Text") + "</properties><methods>" + Method("GetList", "list", "", "", Id + Name) +
            "</methods><defaults><methods><list name=\"GetList\" /></methods></defaults></smartobjectroot>";

        /// <summary>
        /// The lookup matches these exact parameter types. If no such method exists, GetMethod
        /// returns null and every definition answer fails on Invoke.
        /// </summary>
        private static readonly MethodInfo SaveInstance = typeof(SmartObject).GetMethod("SaveInstance", BindingFlags.Instance | BindingFlags.NonPublic, null,
            new[] { typeof(ArchiveX), typeof(SmartObjectVersion), typeof(bool) }, null);

        /// <summary>
        /// The definition as the server sends it, written by the client's own SaveInstance.
        /// </summary>
        private static byte[] Definition(object[] args) =>
            FakeHostServer.Answer(ax => SaveInstance.Invoke(new SmartObjectClientServer().GetSmartObjectInstance((string)args[0] == "Department" ? DepartmentXml : EmployeeXml),
                new object[] { ax, (SmartObjectVersion)args[1], false }));

        /// <summary>
        /// A page is one uncompressed zero byte followed by the gzip-compressed UTF-8 text of the
        /// XML.
        /// </summary>
        private static byte[] Page(string xml)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                stream.WriteByte(0);
                // leaveOpen is true, so disposing the GZipStream writes the rest of the compressed
                // data without closing the MemoryStream underneath.
                using (GZipStream gz = new GZipStream(stream, CompressionMode.Compress, true))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(xml);
                    gz.Write(bytes, 0, bytes.Length);
                }
                // ToArray runs only after the inner using has ended, so the gzip data is complete
                // when it is copied.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A list answer: the rows of ID and Name, in one page.
        /// </summary>
        private static byte[] Rows(params string[] rows) => FakeHostServer.Answer(ax =>
        {
            // The fields are written in the order the client reads them. The arguments are flat ID
            // and Name pairs, so Rows("1", "Ann", "2", "Annie") describes two rows.
            ax.AddBool(true);
            ax.AddBool(true);
            // The row count is rows.Length / 2. With an odd number of arguments, rows[i + 1] in
            // the loop below goes out of range.
            ax.AddInt64(rows.Length / 2);
            ax.AddInt32(0);
            // The column count of 2 is followed by the column names, in the same order as the two
            // r elements of each row.
            ax.AddInt64(2);
            ax.AddString("ID");
            ax.AddString("Name");
            ax.AddInt32(0);
            // Each row becomes one l element with an r per column. For example, Rows("3",
            // "O'Brien") gives <result><l><r>3</r><r>O'Brien</r></l></result>.
            StringBuilder xml = new StringBuilder("<result>");
            for (int i = 0; i < rows.Length; i += 2)
                xml.Append("<l><r>" + rows[i] + "</r><r>" + rows[i + 1] + "</r></l>");
            ax.AddByteArray(Page(xml.Append("</result>").ToString()));
        });

        /// <summary>
        /// A scalar answer: the values of the returned properties.
        /// </summary>
        private static byte[] Result(params string[] values) => FakeHostServer.Answer(ax =>
        {
            // The values are flat name and value pairs. Result("ID", "7") writes a count of 1
            // followed by "ID" and "7", and the insert test reads that back as the scalar 7L.
            ax.AddBool(true);
            ax.AddBool(true);
            ax.AddInt64(1);
            ax.AddInt32(0);
            ax.AddString("Employee");
            ax.AddString("Result");
            ax.AddString(null);
            ax.AddInt64(values.Length / 2);
            foreach (string value in values)
                ax.AddString(value);
        });

        /// <summary>
        /// A SmartObject as the server's graph writes it, with the association that links it.
        /// </summary>
        private static string GraphObject(string name, string displayName, string association = null) =>
            "<smartobject><name>" + name + "</name><guid>" + Guid.Empty + "</guid><version>1</version><metadata><display><displayname>" + displayName +
            "</displayname><description /></display></metadata>" +
            (association == null ? "" : "<association><name>" + association + "</name><displayname>" + association + " link</displayname><description /><type>OneToMany</type></association>") +
            "<types /></smartobject>";

        /// <summary>
        /// The request of an execution: the method to run, the filter of a list, and the property
        /// values sent, by name.
        /// </summary>
        private sealed class Execution
        {
            public string Method, Filter;
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

            /// <summary>
            /// The fields are read in the order the client writes an execution request, so any
            /// skipped read would shift every later field.
            /// </summary>
            public Execution(byte[] data, bool list)
            {
                ArchiveX request = new ArchiveX(data);
                request.GetInt64(); request.GetInt64(); request.GetString(); request.GetString(); request.GetInt64(); request.GetString();
                // Property entries continue until a null type string. Each entry is a name, a
                // skipped string, the value and another skipped string.
                for (string type = request.GetString(); type != null; type = request.GetString())
                {
                    string name = request.GetString();
                    request.GetString();
                    // Values are keyed by property name, so a name sent twice keeps its last
                    // value.
                    Values[name] = request.GetString();
                    request.GetString();
                }
                Method = request.GetString();
                // The && short-circuits, so an instance execution never reads the flag and its
                // Filter stays null.
                if (list && request.GetBool())
                    Filter = request.GetString();
            }
        }

        /// <summary>
        /// An open connection whose SmartObject client talks to the test's host server.
        /// </summary>
        private static SOConnection Open(Func<string, object[], object> handler, out FakeHostServer server)
        {
            // The private field must be replaced before Open, so that everything the connection
            // asks the server from then on goes to the handler. If the field is renamed, GetField
            // returns null and SetValue throws.
            SOConnection connection = new SOConnection();
            typeof(SOConnection).GetField("_soClientServer", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(connection, FakeHostServer.Connect<SmartObjectClientServer>(handler, out server));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs each command, parsed here rather than by the server, over one connection and keeps
        /// what each sent to the server.
        /// </summary>
        private static List<Execution> Run(Func<SOCommand, object> execute, params string[] commands) => Run(new List<Execution>(), execute, commands);

        /// <summary>
        /// The caller passes in the list, so entries recorded before an exception stay visible
        /// after Run throws, as the refusal test needs. Apart from the list and instance
        /// executions, every other call is answered as a definition request.
        /// </summary>
        private static List<Execution> Run(List<Execution> sent, Func<SOCommand, object> execute, params string[] commands)
        {
            using (SOConnection connection = Open((method, args) =>
            {
                if (method == "ExecuteList")
                {
                    sent.Add(new Execution((byte[])args[0], true));
                    return Rows("1", "Ann", "2", "Annie");
                }
                if (method == "ExecuteInstance")
                {
                    sent.Add(new Execution((byte[])args[0], false));
                    return Result("ID", "7");
                }
                return Definition(args);
            }, out FakeHostServer server))
            {
                // Left at its default, a SELECT goes to the server as ExecuteSQLQuery, as the
                // SELECT-as-text test shows. Switched off, these commands run as ExecuteList or
                // ExecuteInstance calls instead.
                connection.DirectExecution = false;
                foreach (string text in commands)
                {
                    // Each command is disposed before the next one is made, all of them share the
                    // one connection, and the value returned by execute is discarded.
                    using (SOCommand command = new SOCommand(text, connection))
                        execute(command);
                }
            }
            // The list is returned after the connection is disposed, with entries in the order the
            // server received them.
            return sent;
        }

        [Fact]
        public void ExecRunsTheListMethodWithItsFilterAndReadsTheRows()
        {
            Execution sent = null;
            using (SOConnection connection = Open((method, args) =>
            {
                if (method != "ExecuteList")
                    return Definition(args);
                // Only the list call sets sent, so it stays null if the command never reaches
                // ExecuteList.
                sent = new Execution((byte[])args[0], true);
                return Rows("1", "Ann", "2", "Annie");
            }, out FakeHostServer server))
            using (SOCommand command = new SOCommand("EXEC Employee.GetList @Name='Ann'", connection))
            using (SODataReader reader = command.ExecuteReader())
            {
                var rows = new List<string>();
                while (reader.Read())
                    rows.Add(reader["ID"] + ":" + reader["Name"]);

                Assert.Equal(ConnectionState.Open, connection.State);
                Assert.Equal("GetList", sent.Method);
                Assert.Contains("<equals><left><propertyexp name=\"Name\"", sent.Filter);
                Assert.Equal(new[] { "1:Ann", "2:Annie" }, rows);
                // The Rows answer carries only column names, so the long type of ID comes from its
                // Number type in the definition.
                Assert.Equal(typeof(long), reader.GetFieldType(0));
            }
        }

        [Fact]
        public void ExecFiltersTheListByAValueHoldingAQuoteAsAWholeValue()
        {
            Execution sent = null;
            using (SOConnection connection = Open((method, args) =>
            {
                if (method != "ExecuteList")
                    return Definition(args);
                sent = new Execution((byte[])args[0], true);
                // In the SQL text the doubled quote in 'O''Brien' stands for one quote. The filter
                // must hold O'Brien as a single value rather than stopping at the first quote.
                return Rows("3", "O'Brien");
            }, out FakeHostServer server))
            using (SOCommand command = new SOCommand("EXEC Employee.GetList @Name='O''Brien'", connection))
            using (SODataReader reader = command.ExecuteReader())
            {
                Assert.Contains("<equals><left><propertyexp name=\"Name\"", sent.Filter);
                Assert.Contains("O'Brien", sent.Filter);
            }
        }

        [Fact]
        public void SelectGoesToTheServerAsTextAndIsReadStraightFromItsReader()
        {
            object[] sent = null;
            // This handler answers every call with the same query result. The assertions on Last
            // and on sent therefore show that the text went to ExecuteSQLQuery.
            using (SOConnection connection = Open((method, args) =>
            {
                sent = args;
                return FakeHostServer.Answer(ax =>
                {
                    ax.AddBool(true);
                    // Two columns follow, each written as its name and then its .NET type name.
                    // The reader turns System.Int64 into long values and reports the provider type
                    // as SODbType.Number.
                    ax.AddInt32(2);
                    ax.AddInt32(0);
                    ax.AddInt32(0);
                    ax.AddInt32(1);
                    ax.AddString("ID");
                    ax.AddString(typeof(long).ToString());
                    ax.AddString("Name");
                    ax.AddString(typeof(string).ToString());
                    ax.AddByteArray(Page("<result><l><r>1</r><r>Ann</r></l></result>"));
                });
            }, out FakeHostServer server))
            using (SOCommand command = new SOCommand("SELECT ID, Name FROM Employee WHERE Name = @name", connection))
            {
                command.Parameters.Add(new SOParameter { ParameterName = "@name", Value = "Ann" });
                using (SODataReader reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(new object[] { 1L, "Ann" }, new[] { reader[0], reader["Name"] });
                    Assert.Equal((int)SODbType.Number, reader.GetProviderType(0));
                }
                Assert.Equal("ExecuteSQLQuery", server.Last.Method);
                Assert.Equal(command.CommandText, sent[0]);
                // The command text arrives as the first argument and the parameter list as the
                // third.
                Assert.Equal("@name", Assert.Single((List<SmartObjectSQLParameter>)sent[2]).ParameterName);
            }
        }

        /// <summary>
        /// The handler returns ID 1 before ID 2. The expected order, Annie first, shows that ORDER
        /// BY ID DESC is applied on the client, while LIKE 'Ann%' is sent as a startswith filter.
        /// </summary>
        [Fact]
        public void SelectParsedLocallyFiltersTheListAndSortsItsRows()
        {
            var rows = new List<string>();
            var sent = Run(command =>
            {
                using (SODataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(reader.GetName(0) + "=" + reader[0] + "," + reader.GetName(1) + "=" + reader[1]);
                return null;
            }, "SELECT ID, Name FROM Employee WHERE Name LIKE 'Ann%' ORDER BY ID DESC");

            Assert.Equal("GetList", Assert.Single(sent).Method);
            Assert.Contains("<startswith><left><propertyexp name=\"Name\"", sent[0].Filter);
            Assert.Equal(new[] { "ID=2,Name=Annie", "ID=1,Name=Ann" }, rows);
        }

        [Fact]
        public void SelectWithTheValueBeforeThePropertyKeepsTheComparisonsDirection()
        {
            // The comparison 1 < ID means ID > 1. With the property moved to the left, the
            // operator must become greaterthan.
            var sent = Run(command => command.ExecuteNonQuery(), "SELECT ID, Name FROM Employee WHERE 1 < ID");

            Assert.Contains("<greaterthan><left><propertyexp name=\"ID\"", Assert.Single(sent).Filter);
        }

        [Fact]
        public void UpdateTakesAPositionalValueFromItsParameter()
        {
            var sent = Run(command =>
            {
                // The ? in the SET clause is filled from the command's parameter collection, and
                // its one parameter gives Name the value Rob.
                command.Parameters.Add(new SOParameter("@Name", "Rob"));
                return command.ExecuteNonQuery();
            }, "UPDATE Employee SET Name = ? WHERE ID = 7");

            Assert.Equal("Rob", Assert.Single(sent).Values["Name"]);
        }

        [Fact]
        public void InsertUpdateAndDeleteRunTheMethodOfTheirKindWithTheirValues()
        {
            object created = null;
            // created keeps the first non-null scalar, which comes from the Create call. Its
            // Result("ID", "7") answer reads back as 7L.
            var sent = Run(command => { object result = command.ExecuteScalar(); return created = created ?? result; },
                "INSERT INTO Employee (Name) VALUES ('Bob')",
                "UPDATE Employee SET Name = 'Rob' WHERE ID = 7",
                "DELETE FROM Employee WHERE ID = 7");

            Assert.Equal(new[] { "Create", "Save", "Remove" }, sent.Select(e => e.Method));
            Assert.Equal("Bob", sent[0].Values["Name"]);
            Assert.Equal(7L, created);
            // The WHERE ID = 7 of the update is sent as an ID value alongside the SET value.
            Assert.Equal(new[] { "7", "Rob" }, new[] { sent[1].Values["ID"], sent[1].Values["Name"] });
            Assert.Equal("7", sent[2].Values["ID"]);
        }

        [Fact]
        public void CommandsThatCannotRunAreRefusedBeforeTheServerRunsThem()
        {
            // A named method of the wrong kind, a required property without a value, and text the grammar does not cover.
            foreach (string text in new[] { "DELETE FROM Employee.Create WHERE ID = 7", "INSERT INTO Employee.Create (ID) VALUES (1)", "SELECT FROM Employee", "EXEC Employee.Missing" })
            {
                // Each text gets a new list, so a request recorded for one text cannot be blamed
                // on another. An empty list shows that nothing was executed.
                var sent = new List<Execution>();
                Assert.Throws<SODataProviderException>(() => Run(sent, command => command.ExecuteNonQuery(), text));
                Assert.Empty(sent);
            }
        }

        [Fact]
        public void MetadataProceduresReadTheServersListsAndGraph()
        {
            object[] graphArgs = null;
            DataTable objects = null, related = null;
            // GetAllObjects reads the GetSmartObjects list. GetAllRelatedObjects 'Employee' asks
            // for the design graph with the names array and -1.
            using (SOConnection connection = Open((method, args) =>
            {
                switch (method)
                {
                    case "GetSmartObjects":
                        return "<smartobjects><smartobject name=\"Employee\" guid=\"" + Guid.Empty + "\">" + Meta("Staff") +
                            "<methods><method name=\"Load\" type=\"read\" /><method name=\"GetList\" type=\"list\" /></methods></smartobject></smartobjects>";
                    case "GetDesignSmartObjectGraph":
                        graphArgs = args;
                        // As the server writes its design graph: the object, an associated one, and a
                        // second link to the object itself under the association's name.
                        return "<graph><vertices><vertex key=\"Employee\">" + GraphObject("Employee", "Staff") + "</vertex>" +
                            "<vertex key=\"Department\">" + GraphObject("Department", "Departments", "EmployeeDepartment") + "</vertex>" +
                            "<vertex key=\"Manager\">" + GraphObject("Employee", "Staff", "Manager") + "</vertex></vertices>" +
                            "<edges><edge vertex1=\"Employee\" vertex2=\"Department\" tag=\"EmployeeDepartment\" /><edge vertex1=\"Employee\" vertex2=\"Manager\" tag=\"Manager\" /></edges></graph>";
                    default:
                        return Definition(args);
                }
            }, out FakeHostServer server))
            {
                new SODataAdapter("EXEC GetAllObjects", connection).Fill(objects = new DataTable());
                new SODataAdapter("EXEC GetAllRelatedObjects 'Employee'", connection).Fill(related = new DataTable());
            }

            // Only the list methods of the compact list are objects to select from.
            Assert.Equal("Employee.GetList", Assert.Single(objects.Rows.Cast<DataRow>())["MethodName"]);
            Assert.Equal(new object[] { new[] { "Employee" }, -1 }, graphArgs);
            // The root and the Department vertex keep an empty alias, even though Department
            // carries an association. The Manager vertex, a second Employee, takes its association
            // name as alias and its "Manager link" display name.
            Assert.Equal(new[] { "Employee//Staff", "Department//Departments", "Employee/Manager/Manager link" },
                related.Rows.Cast<DataRow>().Select(r => r["ObjectName"] + "/" + r["AliasName"] + "/" + r["DisplayName"]));
        }

        [Fact]
        public void SelectOverTwoObjectsJoinsThemAlongTheServersGraph()
        {
            string request = null;
            using (SOConnection connection = Open((method, args) =>
            {
                switch (method)
                {
                    case "GetSmartObjectGraph":
                        return "<graph><vertices><vertex key=\"Department\">" + GraphObject("Department", "Departments") + "</vertex>" +
                            "<vertex key=\"Employee\">" + GraphObject("Employee", "Staff", "EmployeeDepartment") + "</vertex></vertices>" +
                            "<edges><edge vertex1=\"Employee\" vertex2=\"Department\" tag=\"EmployeeDepartment\" /></edges></graph>";
                    case "ExecuteList":
                        // The raw request bytes are decoded as UTF-8 text, so the regex can find
                        // the join XML embedded in the archive.
                        request = Encoding.UTF8.GetString((byte[])args[0]);
                        // An empty list answer is enough, because the test checks only the request
                        // that was sent.
                        return FakeHostServer.Answer(ax => { ax.AddBool(true); ax.AddBool(false); ax.AddInt64(0); ax.AddInt32(0); ax.AddInt64(0); ax.AddInt32(0); ax.AddByteArray(Page("<result />")); });
                    default:
                        return Definition(args);
                }
            }, out FakeHostServer server))
            using (SOCommand command = new SOCommand("SELECT Employee.Name, Department.Name FROM Employee, Department", connection))
            {
                // DirectExecution is set after Open and before the command runs, so the two-object
                // SELECT is executed as a list request carrying a join.
                connection.DirectExecution = false;
                command.ExecuteNonQuery();
            }

            // The association of the path found in the graph becomes the inner join's condition.
            Assert.Matches("<join type=\"inner\" scope=\"none\"[^>]*fromsmartobject=\"Employee\"><table [^>]*smartobject=\"Department\"><condition on=\"\" propertyname=\"ID\" frompropertyname=\"DepartmentID\"", request);
        }
    }
}
