/*
 * Holds only part of Swashbuckle's Swagger 2.0 model. Members such as the document's tags and
 * externalDocs, and schema keywords such as required and allOf, are absent here.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// Stand-in (see the project file): the parts of the Swagger 2.0 document that the filters read
// and write; the member names follow the document's own property names.
namespace Swashbuckle.Swagger
{
    public class SwaggerDocument
    {
        public readonly string swagger = "2.0";

        public Info info;

        public string host;

        public string basePath;

        public IList<string> schemes;

        public IDictionary<string, PathItem> paths;

        public IDictionary<string, Schema> definitions;

        public IDictionary<string, SecurityScheme> securityDefinitions;

        public IList<IDictionary<string, IEnumerable<string>>> security;
    }

    public class Info
    {
        public string version;

        public string title;

        public string description;
    }

    public class SecurityScheme
    {
        public string type;

        public string description;
    }

    public class PathItem
    {
        public Operation get;

        public Operation put;

        public Operation post;

        public Operation delete;

        public Operation options;

        public Operation head;

        public Operation patch;
    }

    public class Operation
    {
        public IList<string> tags;

        public string summary;

        public string description;

        public string operationId;

        public IList<string> consumes;

        public IList<string> produces;

        public IList<Parameter> parameters;

        public IDictionary<string, Response> responses;

        public IList<IDictionary<string, IEnumerable<string>>> security;
    }

    public class Parameter
    {
        public string name;

        public string @in;

        public string description;

        public bool? required;

        public string type;

        public string format;

        public string collectionFormat;

        public IList<object> @enum;

        public Schema schema;
    }

    public class Response
    {
        public string description;

        public Schema schema;
    }

    public class Schema
    {
        [JsonProperty("$ref")]
        public string @ref;

        public string type;

        public string format;

        public Schema items;

        public IDictionary<string, Schema> properties;

        public object example;

        public Dictionary<string, object> vendorExtensions = new Dictionary<string, object>();
    }
}
