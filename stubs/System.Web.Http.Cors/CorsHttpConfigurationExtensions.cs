using System.Web.Http.Cors;

// Stand-in (see the project file): the configuration's policy provider factory, and EnableCors,
// which puts the CORS handler first in the configuration's message handlers.
namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void SetCorsPolicyProviderFactory(this HttpConfiguration httpConfiguration, ICorsPolicyProviderFactory corsPolicyProviderFactory)
        {
            httpConfiguration.Properties[typeof(ICorsPolicyProviderFactory)] = corsPolicyProviderFactory;
        }

        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
            httpConfiguration.MessageHandlers.Insert(0, new CorsMessageHandler(httpConfiguration));
        }
    }
}
