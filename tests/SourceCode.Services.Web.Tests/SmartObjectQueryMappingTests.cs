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

        [Fact]
        public void AnEqualityKeepsWildcardsAndANegatedStartsWithIsNegated()
        {
            var item = new SmartObjectClientServer().GetSmartObjectInstance(
                "<smartobjectroot name=\"Item\" guid=\"6b7f1a2e-3c4d-4e5f-8a9b-0c1d2e3f4a5b\" version=\"1\"><properties><property name=\"Name\" type=\"Text\" unique=\"false\" /></properties>" +
                "<methods><method name=\"GetList\" type=\"list\" transaction=\"false\"><returnproperties><property name=\"Name\" /></returnproperties></method></methods></smartobjectroot>");

            Assert.Equal("a_b", SmartObjectSqlQueryMapper.Create(SmartObjectFilterMappingTests.Filter("Name eq 'a_b'"), item).DbParameters[0].Value);
            Assert.Contains(" NOT (", SmartObjectSqlQueryMapper.Create(SmartObjectFilterMappingTests.Filter("startswith(Name,'a') ne true"), item).CommandText);
        }
    }
}
