using System.Data;
using SourceCode.SmartObjects.Services.WorkflowReporting;
using SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2;
using Xunit;

namespace SourceCode.SmartObjects.Services.Tests
{
    // The workflow reporting broker class itself is out of the build (see its project file); these
    // follow the two parts of its jobs that are in: the SmartObject filter it turns into SQL, and the
    // identities table-valued parameter its reports send to SQL Server.
    public class WorkflowReportingTests
    {
        [Fact]
        public void Filter_BecomesSqlConditionAndRecordsValue()
        {
            string xml = "<filterexp><and><left><equals><left><propertyexp name=\"Folio\" sotype=\"Text\" /></left><right><valueexp sotype=\"text\">O'Neil</valueexp></right></equals></left>" +
                "<right><startswith><left><propertyexp name=\"Originator\" sotype=\"Text\" /></left><right><valueexp sotype=\"text\">Ann</valueexp></right></startswith></right></and></filterexp>";

            WorkflowFilter filter = new WorkflowFilter(xml);

            Assert.Equal("(Folio = N'O''Neil' and Originator like N'Ann%')", filter.ToString());
            Assert.Equal("'O''Neil'", filter.Filter["Folio"]);
        }

        [Fact]
        public void Identities_ParameterHoldsUserContainersThenEveryone()
        {
            var parameter = new IdentitiesTable("K2:DOM\\ann", new[] { "K2:DOM\\Sales" }).AsParameter();

            Assert.Equal(SqlDbType.Structured, parameter.SqlDbType);
            Assert.Equal("ServerLog.IdentitiesTable", parameter.TypeName);
            DataTable table = (DataTable)parameter.Value;
            Assert.Equal(new object[] { "K2:DOM\\ann", false }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "K2:DOM\\Sales", true }, table.Rows[1].ItemArray);
            Assert.Equal(new object[] { "Everyone", true }, table.Rows[2].ItemArray);
        }
    }
}
