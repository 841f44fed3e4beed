using System.Reflection;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Autofac.Builder;
using Autofac.Features.Scanning;

// Stand-in (see the project file): the controllers of the assemblies given, each resolved anew for
// its request, and the filter provider that gives filter attributes their properties from the
// request's scope.
namespace Autofac.Integration.WebApi
{
    public static class RegistrationExtensions
    {
        public static IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle> RegisterApiControllers(this ContainerBuilder builder, params Assembly[] controllerAssemblies)
        {
            return builder.RegisterAssemblyTypes(controllerAssemblies)
                .Where(t => typeof(IHttpController).IsAssignableFrom(t) && !t.IsAbstract && t.Name.EndsWith("Controller"))
                .InstancePerLifetimeScope();
        }

        public static void RegisterWebApiFilterProvider(this ContainerBuilder builder, HttpConfiguration configuration)
        {
            configuration.Services.RemoveAll(typeof(IFilterProvider), provider => provider is ActionDescriptorFilterProvider);
            configuration.Services.Add(typeof(IFilterProvider), new AutofacWebApiFilterProvider());
        }
    }
}
