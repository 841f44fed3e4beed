/*
 * Swagger generation filter that copies the OperationId from a SwaggerOperation attribute on an
 * action method onto the generated OpenAPI operation. A missing operation, a missing method, or no
 * id leaves the generated id unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.Annotations;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace SourceCode.JsServiceProvider.Host.Config.Swagger;

[ExcludeFromCodeCoverage]
internal sealed class SwaggerOperationNameFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        // check for null params.
        if (operation is null)
        {
            return;
        }

        if (context?.MethodInfo is null)
        {
            return;
        }

        IEnumerable<SwaggerOperationAttribute> attributes = context.MethodInfo.GetCustomAttributes<SwaggerOperationAttribute>();

        // Only the first attribute's id is taken; if that one is null, later attributes are not
        // consulted.
        string? operationId = attributes.Select(a => a.OperationId).FirstOrDefault();

        if (operationId is not null)
        {
            operation.OperationId = operationId;
        }
    }
}
