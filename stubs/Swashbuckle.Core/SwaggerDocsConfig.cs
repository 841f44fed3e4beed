/*
 * Builds a Swagger 2.0 document from the API explorer, one operation per path and HTTP method, and
 * then runs the operation and document filters. It has far fewer settings than Swashbuckle's own
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger;
using Swashbuckle.Swagger.Annotations;

// Stand-in (see the project file): the generator's configuration, and the generator: the document
// is built from Web API's API explorer, one operation per action, then handed to the operation
// and document filters.
namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
        private readonly Info _info = new Info();
        private readonly Dictionary<string, SecurityScheme> _securitySchemes = new Dictionary<string, SecurityScheme>();
        private readonly List<IOperationFilter> _operationFilters = new List<IOperationFilter>();
        private readonly List<IDocumentFilter> _documentFilters = new List<IDocumentFilter>();
        private Func<HttpRequestMessage, string> _rootUrl = request => request.RequestUri.GetLeftPart(UriPartial.Authority);
        private Func<IEnumerable<ApiDescription>, ApiDescription> _resolveConflictingActions;

        internal bool Pretty { get; private set; }

        public InfoBuilder SingleApiVersion(string version, string title)
        {
            _info.version = version;
            _info.title = title;
            return new InfoBuilder(_info);
        }

        public BasicAuthSchemeBuilder BasicAuth(string name)
        {
            var scheme = new SecurityScheme { type = "basic" };
            _securitySchemes[name] = scheme;
            return new BasicAuthSchemeBuilder(scheme);
        }

        public void RootUrl(Func<HttpRequestMessage, string> rootUrlResolver)
        {
            _rootUrl = rootUrlResolver;
        }

        public void ResolveConflictingActions(Func<IEnumerable<ApiDescription>, ApiDescription> conflictingActionsResolver)
        {
            _resolveConflictingActions = conflictingActionsResolver;
        }

        public void PrettyPrint()
        {
            Pretty = true;
        }

        public void OperationFilter<TFilter>() where TFilter : IOperationFilter, new()
        {
            _operationFilters.Add(new TFilter());
        }

        public void DocumentFilter<TFilter>() where TFilter : IDocumentFilter, new()
        {
            _documentFilters.Add(new TFilter());
        }

        internal SwaggerDocument Generate(HttpRequestMessage request, IApiExplorer apiExplorer)
        {
            var rootUrl = new Uri(_rootUrl(request));
            var registry = new SchemaRegistry();
            var document = new SwaggerDocument
            {
                info = _info,
                host = rootUrl.Authority,
                basePath = rootUrl.AbsolutePath == "/" ? null : rootUrl.AbsolutePath,
                schemes = new List<string> { rootUrl.Scheme },
                paths = new Dictionary<string, PathItem>(),
                definitions = registry.Definitions,
                securityDefinitions = _securitySchemes.Count > 0 ? _securitySchemes : null
            };

            foreach (var path in apiExplorer.ApiDescriptions.GroupBy(d => "/" + d.RelativePath.Split('?')[0]).OrderBy(p => p.Key))
            {
                var item = new PathItem();
                foreach (var method in path.GroupBy(d => d.HttpMethod.Method.ToLowerInvariant()))
                {
                    // When two actions share a path and method and no resolver is set, this stub
                    // takes the first one; Swashbuckle instead throws NotSupportedException and
                    // points to ResolveConflictingActions.
                    var description = method.Count() > 1 && _resolveConflictingActions != null ? _resolveConflictingActions(method) : method.First();
                    var operation = CreateOperation(description, registry);
                    foreach (var filter in _operationFilters)
                        filter.Apply(operation, registry, description);
                    typeof(PathItem).GetField(method.Key)?.SetValue(item, operation);
                }
                document.paths[path.Key] = item;
            }

            foreach (var filter in _documentFilters)
                filter.Apply(document, registry, apiExplorer);
            return document;
        }

        private static Operation CreateOperation(ApiDescription description, SchemaRegistry registry)
        {
            var action = description.ActionDescriptor;
            string controller = action.ControllerDescriptor.ControllerName;
            var named = action.GetCustomAttributes<SwaggerOperationAttribute>().FirstOrDefault();
            var responseType = description.ResponseDescription.ResponseType ?? description.ResponseDescription.DeclaredType;
            // A void or missing response type still gives a 200 OK response with no schema in this
            // stub, whereas Swashbuckle writes 204 No Content.
            return new Operation
            {
                tags = new List<string> { controller },
                operationId = named?.OperationId ?? controller + "_" + action.ActionName,
                summary = description.Documentation,
                consumes = description.SupportedRequestBodyFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
                produces = description.SupportedResponseFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
                parameters = description.ParameterDescriptions.Select(p => CreateParameter(p, description, registry)).ToList(),
                responses = new Dictionary<string, Response>
                {
                    ["200"] = new Response
                    {
                        description = "OK",
                        schema = responseType == null || responseType == typeof(void) ? null : registry.GetOrRegister(responseType)
                    }
                }
            };
        }

        private static Parameter CreateParameter(ApiParameterDescription parameter, ApiDescription description, SchemaRegistry registry)
        {
            var type = parameter.ParameterDescriptor?.ParameterType ?? typeof(string);
            bool inPath = description.RelativePath.Contains("{" + parameter.Name + "}");
            if (parameter.Source == ApiParameterSource.FromBody)
                return new Parameter { name = parameter.Name, @in = "body", required = true, schema = registry.GetOrRegister(type) };
            var schema = registry.GetOrRegister(type);
            return new Parameter
            {
                name = parameter.Name,
                @in = inPath ? "path" : "query",
                description = parameter.Documentation,
                required = inPath || !(parameter.ParameterDescriptor?.IsOptional ?? true),
                type = schema.type,
                format = schema.format
            };
        }
    }
}
