using System;
using Swashbuckle.Swagger;

namespace SourceCode.Web.Api.Workflow.Discovery
{
    /// <summary>
    /// Implementation of <see cref="ISchemaFilter"/> to apply custom actions to the Swagger-based REST API endpoints.
    /// <seealso href="https://github.com/domaindrivendev/Swashbuckle">Swashbuckle Framework</seealso>
    /// </summary>
    public class SchemaProviderFilter : ISchemaFilter
    {
        public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
        {
            // Only direct subclasses of SchemaProvider are handled; deeper subclasses are skipped.
            if (type?.BaseType != typeof(SchemaProvider))
                return;

            // Needs a public parameterless constructor, otherwise this throws.
            var provider = (SchemaProvider) Activator.CreateInstance(type);
            var example = provider?.CreateExample();
            if (example != null)
                schema.example = example;
        }
    }
}
