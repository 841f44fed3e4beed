/*
 * Tests that the service object model server routes calls by the attributes on a service class.
 * RecordingServer overrides the two backend entry points, GetQueryResultset for QUERY classes and
 * ProceedRequest for RFC classes, and keeps what reaches them. Each routing test therefore calls
 * ServiceObjectModelInvoke on a fixture class and then reads those kept fields. The nested fixture
 * classes supply the communication mode and the method attributes that steer each call.
 */
using System;
using System.Data;
using System.Reflection;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Selections.Query;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using Xunit;

namespace SourceCode.ServiceObjectModel.Tests
{
    public class SelectionRulesTests
    {
        [Fact]
        public void SelectionFieldsTakeTheirTypeFromTheBackendTypeKey()
        {
            SelectionOptionsCollection fields = new SelectionOptionsCollection();
            // The third argument is the backend type key: the test expects 130 to give string and
            // 133 to give DateTime, whatever the other arguments hold.
            fields.Add(new SelectionOptions("Material", "MATNR", 130, 18, 0, "MAT", "Material", SelectionTypes.HelpValue, ""));
            fields.Add(new SelectionOptions("Created", "ERSDA", 133, 8, 0, "", "Created on", SelectionTypes.HelpValue, ""));

            Assert.Equal(typeof(string), fields["Material"].Datatype);
            Assert.Equal(typeof(DateTime), fields["Created"].Datatype);
            // Lookup by field name is case-sensitive, and an unknown name gives null rather than
            // throwing.
            Assert.Null(fields["MATERIAL"]);

            // Between(1, 9) is expected to include the range, with 9 as the high value; Single
            // gives an Equal option.
            SelectionOption between = SelectionOption.Between(1, 9);
            Assert.Equal(SelectionSigns.Include, between.Sign);
            Assert.Equal(SelectionOperations.Between, between.Operation);
            Assert.Equal(9, between.HighValue);
            Assert.Equal(SelectionOperations.Equal, SelectionOption.Single("A").Operation);
        }

        [Fact]
        public void QueryCallsAreRoutedByMethodNameWithTheirVariantAndLineLimit()
        {
            RecordingServer server = new RecordingServer();
            OrdersQuery query = new OrdersQuery();

            // Arguments arrive as strings. "25" reaches MaxLines as the integer 25, the variant
            // lands on the QueryInformation passed to the backend, and the query's own
            // SelectionFields instance is passed on, as Assert.Same shows.
            server.ServiceObjectModelInvoke(query, "GetResultSet", new BackendConnectionInformation(), new object[] { "V1", "25" });
            Assert.Equal("V1", server.Query.Variant);
            Assert.Equal(25, server.MaxLines);
            Assert.Same(query.SelectionFields, server.Selections);

            // A line limit that is not a number becomes 0 rather than failing the call.
            server.ServiceObjectModelInvoke(query, "GetResultSet", new BackendConnectionInformation(), new object[] { "V2", "many" });
            Assert.Equal("V2", server.Query.Variant);
            Assert.Equal(0, server.MaxLines);

            // GetQueryInformation answers with the class's QueryInformation field as the first
            // result, even with no connection information.
            object[] result = server.ServiceObjectModelInvoke(query, "GetQueryInformation", null, new object[0]);
            Assert.Same(query.QueryInformation, result[0]);
        }

        [Fact]
        public void RfcCallsGoToTheBackendByTheirAttributeName()
        {
            RecordingServer server = new RecordingServer();
            object[] parameters = { "0000100" };

            // The call is named by its C# method, but the backend sees the name from its
            // ServiceObjectModelMethod attribute, with the method's one parameter.
            server.ServiceObjectModelInvoke(new OrdersRfc(), "GetDetail", new BackendConnectionInformation(), parameters);

            Assert.Equal("BAPI_SALESORDER_GETDETAIL", server.CalledMethod);
            Assert.Equal("SalesDocument", Assert.Single(server.CalledParameters).Name);
        }

        [Fact]
        public void RfcCallsLeaveOutTheParametersTheServiceItemExcludes()
        {
            RecordingServer server = new RecordingServer();
            OrdersItem item = new OrdersItem();
            // Excluding "Language" keeps that parameter from ProceedRequest, so only SalesDocument
            // arrives.
            item.SetExcludedParams(new[] { "Language" });

            server.ServiceObjectModelInvoke(item, "GetDetail", new BackendConnectionInformation(), new object[] { "0000100", "EN" });

            Assert.Equal("SalesDocument", Assert.Single(server.CalledParameters).Name);
        }

        /// <summary>
        /// The communication mode picks the path: QUERY calls go to GetQueryResultset, RFC calls to
        /// ProceedRequest.
        /// </summary>
        [ServiceObjectModelCommunicationMode("QUERY")]
        public class OrdersQuery
        {
            /// <summary>
            /// The routing reads these public fields by name; the test later checks that they are
            /// passed on as the same instances.
            /// </summary>
            public QueryInformation QueryInformation = new QueryInformation("ORDERS", "Orders", "SD", "", "", "");
            public SelectionOptionsCollection SelectionFields = new SelectionOptionsCollection();

            [ServiceObjectModelMethod("GetResultSet")]
            public DataTable GetResultSet(string Variant, int MaxLines) { return null; }

            [ServiceObjectModelMethod("GetQueryInformation")]
            public QueryInformation GetQueryInformation() { return null; }
        }

        [ServiceObjectModelCommunicationMode("RFC")]
        public class OrdersRfc
        {
            [ServiceObjectModelMethod("BAPI_SALESORDER_GETDETAIL")]
            public void GetDetail([ServiceObjectModelMethodParameter("SALESDOCUMENT", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string SalesDocument) { }
        }

        [ServiceObjectModelCommunicationMode("RFC")]
        public class OrdersItem : ServiceItem
        {
            [ServiceObjectModelMethod("BAPI_SALESORDER_GETDETAIL")]
            public void GetDetail(
                [ServiceObjectModelMethodParameter("SALESDOCUMENT", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string SalesDocument,
                [ServiceObjectModelMethodParameter("LANGUAGE", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string Language) { }
        }

        public class RecordingServer : ServiceObjectModelServer
        {
            public QueryInformation Query;
            public SelectionOptionsCollection Selections;
            /// <summary>
            /// Starts at -1 so the tests can tell a limit of 0 from no query call at all.
            /// </summary>
            public int MaxLines = -1;
            public string CalledMethod;
            public ParameterInfo[] CalledParameters;

            public override DataTable GetQueryResultset(BackendConnectionInformation _connectionInformation, QueryInformation Query, SelectionOptionsCollection SelectionOptions, int MaxLines)
            {
                this.Query = Query;
                Selections = SelectionOptions;
                this.MaxLines = MaxLines;
                return new DataTable();
            }

            /// <summary>
            /// Keeps the backend name and parameter list, and hands the parameters back unchanged
            /// as the result.
            /// </summary>
            public override object[] ProceedRequest(BackendConnectionInformation _connectionInformation, string MethodName, ParameterInfo[] ParameterInfo, ref object[] Parameters)
            {
                CalledMethod = MethodName;
                CalledParameters = ParameterInfo;
                return Parameters;
            }
        }
    }
}
