using System.Net.Http;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
using SmartObjectService.Web.OData;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using Xunit;

namespace SourceCode.Services.Web.Tests
{
    public class SmartObjectFilterMappingTests
    {
        public class Item
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void AContainsFilterLooksForTheTextInTheProperty()
        {
            var options = Filter("contains(Name,'ab')");

            var filter = (Contains)((ClientServerExecutionFilter)new SmartObjectFilterMapper(options).GetFilter()).Filter;

            Assert.Equal("Name", Assert.IsType<PropertyExpression>(filter.Left).Name);
            Assert.IsType<ValueExpression>(filter.Right);
        }

        internal static ODataQueryOptions Filter(string filter)
        {
            var builder = new ODataConventionModelBuilder();
            builder.EntitySet<Item>("Items");
            var config = new HttpConfiguration();
            config.EnableDependencyInjection();
            var request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/Items?$filter=" + filter);
            request.SetConfiguration(config);
            return new ODataQueryOptions(new ODataQueryContext(builder.GetEdmModel(), typeof(Item), new ODataPath()), request);
        }
    }
}
