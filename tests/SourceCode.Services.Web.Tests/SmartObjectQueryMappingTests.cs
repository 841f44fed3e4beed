using System.Data.Common;
using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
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

            Assert.Equal("a_b", SmartObjectSqlQueryMapper.Create(Filter("Name eq 'a_b'"), item).DbParameters[0].Value);
            Assert.Contains(" NOT (", SmartObjectSqlQueryMapper.Create(Filter("startswith(Name,'a') ne true"), item).CommandText);
        }

        private static ODataQueryOptions Filter(string filter)
        {
            var builder = new ODataConventionModelBuilder();
            builder.EntitySet<SmartObjectFilterMappingTests.Item>("Items");
            var config = new HttpConfiguration();
            config.EnableDependencyInjection();
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/Items?$filter=" + filter);
            request.SetConfiguration(config);
            return new ODataQueryOptions(new ODataQueryContext(builder.GetEdmModel(), typeof(SmartObjectFilterMappingTests.Item), new ODataPath()), request);
        }
    }
}
