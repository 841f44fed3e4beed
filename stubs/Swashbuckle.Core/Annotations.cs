using System;
using System.Net;

// Stand-in (see the project file): an action's operation id and its documented responses.
namespace Swashbuckle.Swagger.Annotations
{
    /// <summary>
    /// Swashbuckle's attribute also has Tags and Schemes; this stub keeps only OperationId.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SwaggerOperationAttribute : Attribute
    {
        public SwaggerOperationAttribute(string operationId = null)
        {
            OperationId = operationId;
        }

        public string OperationId { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(HttpStatusCode statusCode, string description = null, Type type = null)
        {
            StatusCode = (int)statusCode;
            Description = description;
            Type = type;
        }

        public int StatusCode { get; }

        public string Description { get; }

        public Type Type { get; }
    }
}
