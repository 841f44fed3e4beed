/*
 * Turns on Swagger document generation and its browsing UI on the global Web API configuration,
 * for a single API version "v1". Register is meant to be called once at startup.
 */
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Application;

namespace SourceCode.Services.WebApi
{
    public class SwaggerConfig
    {
        public static void Register()
        {
            var thisAssembly = typeof(SwaggerConfig).Assembly;

            GlobalConfiguration.Configuration
                .EnableSwagger(c =>
                {
                    c.SingleApiVersion("v1", "K2 Api");
                })
                .EnableSwaggerUi(c => { });
        }
    }
}
