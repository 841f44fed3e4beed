/*
 * Checks three data rules of the service object model. The first is how connection settings are
 * found by name. The second is how typed collections and structures convert to and from
 * DataTables. The third is how parameter structure definitions become DataTable columns. Each test
 * builds its own objects and uses no server, database or shared state.
 */
using System;
using System.Data;
using SourceCode.ServiceObjectModel.Core.Runtime;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using Xunit;

namespace SourceCode.ServiceObjectModel.Tests
{
    public class DataStorageRulesTests
    {
        [Fact]
        public void DestinationSettingsAreFoundByTrimmedNameIgnoringCase()
        {
            ProxyParameterList settings = new ProxyParameterList();
            settings.Add(new DestinationProxyparam(" ConnectionString ", "string", "first"));
            settings.Add(new DestinationProxyparam("CONNECTIONSTRING", "string", "second"));

            // Both entries match after trimming and ignoring case, and the first one added wins.
            Assert.Equal("first", settings["connectionstring"].Value);
            // A name that is not present gives null rather than an exception.
            Assert.Null(settings["DESTINATIONNAME"]);

            BackendConnectionInformation connection = new BackendConnectionInformation();
            RemotingConnection remote = new RemotingConnection();
            remote.RemoteHost = "127.0.0.1";
            connection.SetRemotingConnection(settings, remote, null, "Orders");
            // With no destination name in the settings, the name falls back to <unknown> and the
            // login ticket to an empty string.
            Assert.Equal("<unknown>", connection.GetDestinationName());
            Assert.Equal("", connection.GetLoginticket());
            // The remote host is taken from the remoting connection.
            Assert.Equal("127.0.0.1", connection.RemoteHost);
        }

        [Fact]
        public void StructuresAndCollectionsRoundTripThroughDataTables()
        {
            collectionFunc functions = new collectionFunc();
            functions.Add(new Function { name = "BAPI_A", description = "A" });
            functions.Add(new Function { name = "BAPI_B" });

            DataTable table = functions.GetDataTable();
            Assert.Equal(2, table.Rows.Count);
            // A DBNull in a text cell must come back as a null property.
            table.Rows[1]["description"] = DBNull.Value;

            collectionFunc copy = new collectionFunc();
            copy.Add(new Function { name = "stale" });
            // SetDataTable replaces what was there: the stale entry is gone and the count equals
            // the row count.
            copy.SetDataTable(table);
            Assert.Equal(2, copy.Count);
            Assert.Equal("BAPI_B", copy[1].name);
            Assert.Null(copy[1].description);

            // A structure takes the values of the last row.
            Function single = new Function();
            single.SetDataTable(table);
            Assert.Equal("BAPI_B", single.name);
        }

        [Fact]
        public void ParameterTablesLimitOnlyTextColumnsWithALength()
        {
            ParamStructure table = new ParamStructure { Name = "ITEMS", Definition = new ParamStructureCollection() };
            table.Definition.Add(new ParamStructure { Name = "MATNR", Datatype = Converter.ToServiceObjectModelType("C", 18, 0) });
            table.Definition.Add(new ParamStructure { Name = "TEXT", Datatype = Converter.ToServiceObjectModelType("C", 0, 0) });
            table.Definition.Add(new ParamStructure { Name = "DATE", Datatype = Converter.ToServiceObjectModelType("D", 8, 0) });

            DataTable rows = table.Datatable;

            // The column lookup ignores case, and a character type of length 18 becomes a
            // MaxLength of 18.
            Assert.Equal(18, rows.Columns["matnr"].MaxLength);
            // A length of zero leaves the column at the DataColumn default of -1, meaning no
            // limit.
            Assert.Equal(-1, rows.Columns["TEXT"].MaxLength);
            Assert.Equal(typeof(DateTime), rows.Columns["DATE"].DataType);
            // A date type becomes DateTime with no length limit, even though its length is 8.
            Assert.Equal(-1, rows.Columns["DATE"].MaxLength);

            table.Value = "x";
            // Clone(0) leaves the value unset, while Clone(1) shares the same Definition instance
            // rather than copying it.
            Assert.Null(table.Clone(0).Value);
            Assert.Same(table.Definition, table.Clone(1).Definition);
        }
    }
}
