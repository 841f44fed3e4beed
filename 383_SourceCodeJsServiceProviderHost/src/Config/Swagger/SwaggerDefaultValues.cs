/*
 * Fills empty parameter descriptions in generated Swagger operations from configuration keys made
 * of "SwaggerDefaults:" followed by the parameter name.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Configuration;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace SourceCode.JsServiceProvider.Host.Config.Swagger;

/// <summary>
/// Represents the Swagger/Swashbuckle operation filter that looks up configured default values for operation parameters.
/// </summary>
[ExcludeFromCodeCoverage]
internal sealed class SwaggerDefaultValues(IConfiguration configuration) : IOperationFilter
{
    /// <summary>
    /// Caches each parameter name's configuration lookup, including misses stored as null. Each
    /// name is therefore read from configuration once per filter instance, and later configuration
    /// changes are not picked up.
    /// </summary>
    private readonly IDictionary<string, string?> _checked = new Dictionary<string, string?>();

    public IConfiguration Configuration { get; } = configuration;

    /// <summary>
    /// Applies the filter to the specified operation using the given context.
    /// </summary>
    /// <param name="operation">The operation to apply the filter to.</param>
    /// <param name="context">The current operation filter context.</param>
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
        if (operation is null)
            {
            return;
            }

        if (operation.Parameters == null)
            {
            return;
            }

        foreach (var param in operation.Parameters)
            {
            var parameter = (OpenApiParameter)param;

            if (!_checked.TryGetValue(parameter.Name, out var value))
                {
                value = Configuration["SwaggerDefaults:" + parameter.Name];
                _checked[parameter.Name] = value;
                }

            // Only fills a missing description, so existing text such as XML comments wins; for a
            // parameter named environmentId the fallback comes from SwaggerDefaults:environmentId.
            parameter.Description ??= value;
            }
        }
    }
