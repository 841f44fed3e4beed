using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;

// Stand-in (see the project file): EnableSwagger maps the route that serves the generated
// document; EnableSwaggerUi keeps the UI's settings: the UI's page and scripts, which are the
// package's embedded files, are not in the stand-in, so its route is not mapped.
namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, string routeTemplate, Action<SwaggerDocsConfig> configure)
        {
            var config = new SwaggerDocsConfig();
            configure?.Invoke(config);
            // Swashbuckle also constrains an apiVersion segment in this route; the stub maps it
            // with no constraints.
            httpConfig.Routes.MapHttpRoute("swagger_docs" + routeTemplate, routeTemplate, null, null, new SwaggerDocsHandler(httpConfig, config));
            return new SwaggerEnabledConfiguration();
        }
    }

    public class SwaggerEnabledConfiguration
    {
        public void EnableSwaggerUi(string routeTemplate, Action<SwaggerUiConfig> configure)
        {
            configure?.Invoke(new SwaggerUiConfig());
        }
    }

    public class SwaggerUiConfig
    {
        public bool ValidatorEnabled { get; private set; } = true;

        /// <summary>
        /// With no UI served here, this only sets ValidatorEnabled.
        /// </summary>
        public void DisableValidator()
        {
            ValidatorEnabled = false;
        }
    }

    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _config;

        public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig config)
        {
            _httpConfig = httpConfig;
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var document = _config.Generate(request, _httpConfig.Services.GetApiExplorer());
            var json = JsonConvert.SerializeObject(document, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = _config.Pretty ? Formatting.Indented : Formatting.None
            });
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
        }
    }
}
