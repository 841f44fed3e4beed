/*
 * Swashbuckle operation filter that replaces an operation's generated OperationId with the
 * OperationId set in a SwaggerOperation attribute on the action method. The operation is left
 * unchanged when the operation or the method info is missing, or when no OperationId is found.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Annotations;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SourceCode.JsServiceProvider.Host.Config
{
    [ExcludeFromCodeCoverage]
    internal sealed class SwaggerOperationNameFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            if (operation == null)
            {
                return;
            }
            if (context?.MethodInfo is null)
            {
                return;
            }
            IEnumerable<SwaggerOperationAttribute> swaggerAttributes = context.MethodInfo.GetCustomAttributes<SwaggerOperationAttribute>();

            // Only the first attribute's OperationId counts. If that one is null, the result is
            // null and any later attributes are ignored.
            string? swaggerOperationName = swaggerAttributes.Select(a => a.OperationId).FirstOrDefault();
            if (swaggerOperationName != null)
            {
                operation.OperationId = swaggerOperationName;
            }
        }
    }
}
