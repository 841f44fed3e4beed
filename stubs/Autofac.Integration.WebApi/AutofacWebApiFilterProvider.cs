using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

// Stand-in (see the project file): Web API's filter attributes of the action and its controller,
// with their properties injected from the container when it holds their type.
namespace Autofac.Integration.WebApi
{
    public class AutofacWebApiFilterProvider : ActionDescriptorFilterProvider, IFilterProvider
    {
        public new IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            var filters = base.GetFilters(configuration, actionDescriptor).ToList();
            if (configuration.DependencyResolver is AutofacWebApiDependencyResolver resolver)
            {
                foreach (var filter in filters)
                {
                    resolver.InjectProperties(filter.Instance);
                }
            }
            return filters;
        }
    }
}
