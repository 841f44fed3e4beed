using System.Collections.Generic;

// Stand-in (see the project file): the parts of the Swagger 2.0 document that the filters read
// and write; the member names follow the document's own property names.
namespace Swashbuckle.Swagger
{
    public class SwaggerDocument
    {
        public IDictionary<string, SecurityScheme> securityDefinitions;

        public IList<IDictionary<string, IEnumerable<string>>> security;
    }

    public class SecurityScheme
    {
        public string type;

        public string description;
    }

    public class Operation
    {
        public string operationId;

        public IList<IDictionary<string, IEnumerable<string>>> security;
    }

    public class Schema
    {
        public object example;

        public Dictionary<string, object> vendorExtensions = new Dictionary<string, object>();
    }

    public class SchemaRegistry
    {
    }
}
