using System.Data.Common;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.OData;
using SourceCode.SmartObjects.Client;
using Xunit;

namespace SourceCode.Services.Web.Tests
{
    public class SmartObjectQueryMappingTests
    {
        [Fact]
        public void ATopWithoutPagingCapsTheSqlQueryAtTheTop()
        {
            var options = new ExecuteListReaderOptions { IncludeTotalRecordCount = false, OmitRecordsAffected = true };

            var sqlOptions = options.AsSqlQueryOptions(10, new SqlFilter("SELECT [Name] FROM [Item]", new DbParameter[0]));

            Assert.Equal(10, sqlOptions.MaxRecords);
        }
    }
}
