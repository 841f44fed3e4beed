/*
 * Schema filter that, for types deriving directly from SchemaProvider, creates an instance and
 * sets the schema's example to whatever CreateExample returns.
 */
using System;
using Swashbuckle.Swagger;

namespace SourceCode.Web.Api.Scim.Discovery
{
    public class SchemaProviderFilter : ISchemaFilter
    {
        public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
        {
            // only apply to derived types of schema provider
            if (type?.BaseType != typeof(SchemaProvider))
            {
                return;
            }

            // Activator.CreateInstance needs a public parameterless constructor on the provider
            // type and throws without one. Indirect subclasses were already skipped above.
            var provider = (SchemaProvider)Activator.CreateInstance(type);
            var example = provider?.CreateExample();

            if (example != null)
            {
                schema.example = example;
            }
        }
    }
}
