/*
 * Adds one Swagger document per discovered API version, keyed by the version's group name, which
 * is the name SwaggerConfig's UI endpoints point at.
 */
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace SourceCode.JsServiceProvider.Host.Config.Swagger;

internal class ConfigureSwaggerOptions(IApiVersionDescriptionProvider provider) : IConfigureNamedOptions<SwaggerGenOptions>
{
    public void Configure(SwaggerGenOptions options)
    {
        foreach (var description in provider.ApiVersionDescriptions)
        {
            options.SwaggerDoc(description.GroupName, new OpenApiInfo
            {
                Title = "JavaScript Service Provider API",
                Version = description.GroupName,
                Description = "JavaScript Service Provider API"
            });
        }
    }

    /// <summary>
    /// The options name is ignored, so every named SwaggerGenOptions instance receives the same
    /// documents.
    /// </summary>
    public void Configure(string? name, SwaggerGenOptions options) => Configure(options);
}
