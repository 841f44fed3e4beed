/*
 * Registers Swagger generation and its browsing UI on the Web API configuration. It wires in the
 * conversion operation filter and the two document filters that cut the document down to the
 * allowed controllers and models.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Http;

using SourceCode.BeltaTia.Filters;

using Swashbuckle.Application;

namespace SourceCode.BeltaTia.Pipeline
{
    public class SwaggerConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config
                .EnableSwagger("swagger/docs/{apiVersion}", c =>
                {
                    c.SingleApiVersion("v1", "Workflow Designer API")
                        .Description("API for the Cytemex CALRELIO Automation Workflow Designer");
                    c.BasicAuth("basic")
                        .Description("Basic authentication for accessing the API.");
                    // The root URL is the request's scheme, host and port plus the virtual path
                    // root without its trailing slash, so generated links keep the application's
                    // virtual directory.
                    c.RootUrl(req => req.RequestUri.GetLeftPart(System.UriPartial.Authority) + req.GetRequestContext().VirtualPathRoot.TrimEnd('/'));
                    // When several actions share a path and method, only the first description is
                    // kept.
                    c.ResolveConflictingActions(apiDescriptions => apiDescriptions.First());
                    c.PrettyPrint();

                    // Add custom operation filter
                    c.OperationFilter<ConversionOperationsFilter>();

                    // Add the document filter to include only allowed controllers
                    c.DocumentFilter<AllowedControllersOnlyDocumentFilter>();
                    c.DocumentFilter<AllowedModelsDocumentFilter>();
                })
                .EnableSwaggerUi("sandbox/{*assetPath}", c =>
                {
                    c.DisableValidator();
                });
        }
    }
}
