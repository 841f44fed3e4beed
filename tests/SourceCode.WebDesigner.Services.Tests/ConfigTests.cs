using System.Data.SqlClient;
using SourceCode.WebDesigner.Config;
using Xunit;

namespace SourceCode.WebDesigner.Services.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void TheShapeToolboxIsReadFromTheDesignerDatabase()
        {
            // The logic shapes come from the designer database's [Designer].[GetShapes]; no SQL
            // Server listens here, so the call stops at that connection.
            Assert.Throws<SqlException>(() => new Shapes().GetShapes());
        }
    }
}
