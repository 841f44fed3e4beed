/*
 * Emits the C# source of one proxy class deriving from RequestMethodBase, built by draining the
 * factory: endpoints come one at a time, and for each endpoint with actions, methods are pulled
 * until none remain. Every method with known types becomes a public method. It builds a
 * RestRequest, adds headers, parameters, body and expected responses, executes the request and
 * reads the result, passing any exception to HandleException. A shared Read helper closes the
 * class.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using RestSharp;
    using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;

    /// <summary>
    /// Writes the C# source of the proxy class of a descriptor: a request methods client with one
    /// method per operation whose types are all generated, each sending its request through the
    /// base client and reading its response.
    /// </summary>
    public class RestProxyTemplate
    {
        readonly IEndpointsFactory _factory;
        /// <summary>
        /// The assembly name, used as the generated namespace.
        /// </summary>
        readonly string _namespace;

        public RestProxyTemplate(IEndpointsFactory factory, string assemblyName)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _namespace = assemblyName;
        }

        public string TransformText()
        {
            var className = Constants.ServiceMethodsClassName;
            var code = new StringBuilder();
            code.AppendLine("using System;");
            code.AppendLine("using System.Collections.Generic;");
            code.AppendLine("using Newtonsoft.Json;");
            code.AppendLine("using Newtonsoft.Json.Linq;");
            code.AppendLine("using RestSharp;");
            code.AppendLine("using SourceCode.SmartObjects.Services.Endpoints.Rest;");
            code.AppendLine("using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;");
            code.AppendLine("using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;");
            code.AppendLine();
            code.AppendLine("namespace " + _namespace);
            code.AppendLine("{");
            code.AppendLine("    public class " + className + " : RequestMethodBase");
            code.AppendLine("    {");
            // The generated constructor hands the base class the absolute base URI and the proxy's
            // own assembly.
            code.AppendLine("        public " + className + "() : base(" + EntityTemplate.Literal(_factory.BaseUri.AbsoluteUri) + ", typeof(" + className + ").Assembly)");
            code.AppendLine("        {");
            code.AppendLine("        }");

            // One set serves the whole class, so operations with the same name on different
            // endpoints still get distinct method names.
            var names = new HashSet<string>(StringComparer.Ordinal);
            while (_factory.TryGetNextEndpoint(out var endpoint))
            {
                if (!endpoint.HasActions)
                {
                    continue;
                }

                while (_factory.TryGetNextMethod(out var method))
                {
                    // Methods whose types are not all known are left out of the proxy entirely.
                    if (method.HasKnownTypes)
                    {
                        AppendMethod(code, endpoint.Path, method, Unique(names, method.Name.ToSafeName()));
                    }
                }
            }

            // Empty content gives default(T). A string target takes the raw text unless it starts
            // with a quote, so hello comes back as is while "hello" is JSON-decoded.
            code.AppendLine("        static T Read<T>(IRestResponse response)");
            code.AppendLine("        {");
            code.AppendLine("            if (string.IsNullOrEmpty(response.Content)) return default(T);");
            code.AppendLine("            if (typeof(T) == typeof(string) && !response.Content.TrimStart().StartsWith(\"\\\"\")) return (T)(object)response.Content;");
            code.AppendLine("            return JsonConvert.DeserializeObject<T>(response.Content);");
            code.AppendLine("        }");
            code.AppendLine("    }");
            code.AppendLine("}");
            return code.ToString();
        }

        static void AppendMethod(StringBuilder code, string path, MethodFacade method, string name)
        {
            // The body parameter, if any, goes last in the generated signature.
            var parameters = method.Parameters.Concat(method.BodyParameter == null ? Enumerable.Empty<ParameterFacade>() : new[] { method.BodyParameter }).ToList();
            // Seeding the names of the generated locals means a parameter named request becomes
            // request1 and can't clash with them.
            var variables = new HashSet<string>(StringComparer.Ordinal) { "request", "response" };
            var identifiers = parameters.ToDictionary(p => p, p => Unique(variables, TypeNameGenerator.GetSafeIdentifierName(p.Name)));

            code.AppendLine();
            code.AppendLine("        [RestMethod(Entity = " + EntityTemplate.Literal(method.SmartObject) + ", MethodName = " + EntityTemplate.Literal(method.Name) + ", MethodType = " + EntityTemplate.Literal(method.MethodType.ToString()) + ")]");
            code.AppendLine("        public " + method.ReturnType + " " + name + "(" + string.Join(", ", parameters.Select(p => p.VariableType + " " + identifiers[p])) + ")");
            code.AppendLine("        {");
            code.AppendLine("            try");
            code.AppendLine("            {");
            // The path is URL-decoded before embedding, and the verb is upper-cased to name a
            // RestSharp Method member, so post gives Method.POST.
            code.AppendLine("                var request = new RestRequest(" + EntityTemplate.Literal(System.Web.HttpUtility.UrlDecode(path)) + ", RestSharp.Method." + method.HttpVerb.ToUpperInvariant() + ");");
            code.AppendLine("                AddHeaders(request, " + EntityTemplate.Literal(method.Produces) + ");");
            code.AppendLine("                SetSerializer(request);");
            foreach (var parameter in method.Parameters)
            {
                var type = "RestSharp.ParameterType." + parameter.ParameterType;
                var required = parameter.IsRequired ? "true" : "false";
                // Array values are cast to Array and sent with the parameter's collection format.
                code.AppendLine(parameter.IsArray
                    ? "                AddParameter(request, " + type + ", " + EntityTemplate.Literal(parameter.Name) + ", (Array)" + identifiers[parameter] + ", " + required + ", CollectionFormat." + parameter.ArrayFormat + ");"
                    : "                AddParameter(request, " + type + ", " + EntityTemplate.Literal(parameter.Name) + ", " + identifiers[parameter] + ", " + required + ");");
            }
            if (method.BodyParameter != null)
            {
                code.AppendLine("                AddBody(request, " + identifiers[method.BodyParameter] + ", " + EntityTemplate.Literal(method.ContentType) + ");");
            }
            foreach (var response in method.Responses)
            {
                // The response key is written unquoted, so it must already be a valid C#
                // expression; a missing description or data type becomes an empty string.
                code.AppendLine("                AddServiceResponse(" + response.Key + ", " + EntityTemplate.Literal(response.Value.Description ?? string.Empty) + ", " + EntityTemplate.Literal(response.Value.DataType ?? string.Empty) + ");");
            }
            code.AppendLine("                var response = ExecuteWithRedirects(request);");
            var readType = string.IsNullOrEmpty(method.ExecuteType) ? null : method.ExecuteType;
            // An empty execute type selects the untyped ProcessResponse.
            code.AppendLine(readType == null ? "                ProcessResponse(response);" : "                ProcessResponse<" + readType + ">(response);");
            // File handling wins over the return type, and a void method returns nothing after
            // processing.
            if (method.TreatBinaryAsFile)
            {
                code.AppendLine("                return CreateFileResponse(response, " + EntityTemplate.Literal(name) + ");");
            }
            else if (method.ReturnType != Constants.VoidReturnType)
            {
                code.AppendLine("                return Read<" + method.ReturnType + ">(response);");
            }
            code.AppendLine("            }");
            code.AppendLine("            catch (Exception exception)");
            code.AppendLine("            {");
            // The generated method throws whatever HandleException returns for the caught
            // exception.
            code.AppendLine("                throw HandleException(exception);");
            code.AppendLine("            }");
            code.AppendLine("        }");
        }

        /// <summary>
        /// Tries the name, then name1, name2 and so on until the set accepts one, which then stays
        /// reserved; two GetItem operations yield GetItem and GetItem1.
        /// </summary>
        static string Unique(HashSet<string> names, string name)
        {
            var unique = name;
            for (int i = 1; !names.Add(unique); i++)
            {
                unique = name + i;
            }

            return unique;
        }
    }
}
