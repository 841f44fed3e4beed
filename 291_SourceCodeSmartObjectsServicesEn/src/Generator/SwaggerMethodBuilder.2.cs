/*
 * Turns one Swagger operation, with its HTTP verb and endpoint path, into a MethodFacade that
 * describes a SmartObject method. CreateMethodFacade fills in the verb, media types and name, then
 * runs its steps in a fixed order. Response types are set first, then the method type, then
 * parameters (which also set BodyParameter), and last the SmartObject lookup, which reads
 * ReturnType, BodyParameter and Parameters. Every step shares the schema-to-name map, whose values
 * are the known entity names. The optional service configuration only decides how query-string
 * parameters are encoded, and that choice is read once and cached.
 */
using RestSharp;
using RestSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Constants;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    public class SwaggerMethodBuilder
    {
        /// <summary>
        /// Maps each schema to its generated type name; the Values double as the candidate entity
        /// names for type checks and SmartObject matching.
        /// </summary>
        private readonly IReadOnlyDictionary<SwaggerSchema, string> _nameMap;
        private readonly ServiceSDK.Objects.ServiceConfiguration _serviceConfig;

        /// <summary>
        /// Null means the configuration has not been read yet; after the first read it holds the
        /// cached answer.
        /// </summary>
        private bool? _useQueryStringParameterWithoutEncode;
        private bool UseQueryStringParameterWithoutEncode
        {
            get
            {
                if (!_useQueryStringParameterWithoutEncode.HasValue)
                {
                    if (_serviceConfig is null)
                    {
                        _useQueryStringParameterWithoutEncode = false;
                    }
                    else
                    {
                        // TryParse leaves false when the key is missing or its value does not
                        // parse, so only a value that parses as true turns the option on.
                        bool.TryParse((_serviceConfig[Resources.QueryStringParameterWithoutEncode])?.ToString(), out var useWoutEncoding);
                        _useQueryStringParameterWithoutEncode = useWoutEncoding;
                    }
                }
                return _useQueryStringParameterWithoutEncode.Value;
            }
        }


        /// <summary>
        /// Without a service configuration, query-string parameters keep the default encoding.
        /// </summary>
        public SwaggerMethodBuilder(IReadOnlyDictionary<SwaggerSchema, string> nameMap) => _nameMap = nameMap;

        public SwaggerMethodBuilder(IReadOnlyDictionary<SwaggerSchema, string> nameMap, ServiceSDK.Objects.ServiceConfiguration serviceConfig) : this(nameMap)
        {
            _serviceConfig = serviceConfig;
        }

        public MethodFacade CreateMethodFacade(KeyValuePair<Method, SwaggerOperation> action, string endpointPath)
        {
            SwaggerOperation a = action.Value;
            // Defaults to JSON when Produces is null or empty; otherwise the types are joined with
            // commas, e.g. ["application/json","text/xml"] builds "application/json,text/xml," and
            // the Substring drops the trailing comma.
            string producedMediaTypes = "application/json";
            if (a.Produces != null && a.Produces.Count > 0)
            {
                producedMediaTypes = string.Empty;
                foreach (string produce in a.Produces)
                    producedMediaTypes = $"{producedMediaTypes}{produce},";
                producedMediaTypes = producedMediaTypes.Substring(0, producedMediaTypes.Length - 1);
            }

            // ContentType takes the first Consumes entry, or JSON when Consumes is null or empty;
            // without a MethodName the name is the lower-cased verb passed through Capitalize, an
            // underscore, and the decoded path made safe.
            MethodFacade methodInfo = new MethodFacade(IsKnownEntityType)
            {
                HttpVerb = action.Key.ToString(),
                ContentType = (a.Consumes != null ? a.Consumes.DefaultIfEmpty("application/json").FirstOrDefault() : "application/json"),
                Produces = producedMediaTypes,
                Name =
                    !string.IsNullOrWhiteSpace(a.MethodName)
                        ? a.MethodName
                        : $"{action.Key.ToString().ToLower().Capitalize()}_{endpointPath.UrlDecode().ToSafeName()}",
            };

            // Must run before GetSmoMethodType and the SmartObject lookup, because both read the
            // ReturnType set here.
            this.SetTypesFromResponses(a, methodInfo);
            methodInfo.MethodType = GetSmoMethodType(methodInfo, action);
            methodInfo.SetParameters(this.GetParameterInfo(methodInfo, a));
            methodInfo.SmartObject = this.GetSmartObjectToAttachTo(methodInfo, endpointPath, a.Extensions);

            return methodInfo;
        }

        /// <summary>
        /// A blank name counts as known; otherwise any array brackets are trimmed and the result
        /// must be one of the generated type names.
        /// </summary>
        public bool IsKnownEntityType(string typeName) => string.IsNullOrWhiteSpace(typeName) || _nameMap.Values.Contains(TypeNameGenerator.TrimArrayBrackets(typeName));

        /// <summary>
        /// Records each response under its numeric status code, with "default" stored under 0; only
        /// the schema of the success response sets ExecuteType and ReturnType.
        /// </summary>
        private void SetTypesFromResponses(SwaggerOperation operation, MethodFacade method)
        {
            SwaggerResponse a = operation.GetSuccessResponse();
            foreach (KeyValuePair<string, SwaggerResponse> response in operation.Responses)
            {
                SwaggerResponse responseInfo = response.Value;
                ResponseFacade responseModel = new ResponseFacade {Description = responseInfo.Description};

                if (responseInfo.Schema != null)
                {
                    // A schema that is only a $ref is looked up by the last segment of the ref
                    // after Capitalize, e.g. "#/definitions/pet" compares "pet" through Capitalize
                    // against the map names, case-sensitively.
                    if (responseInfo.Schema.Type == null && !string.IsNullOrEmpty(responseInfo.Schema.Ref))
                    {
                        KeyValuePair<SwaggerSchema, string> schemaItem = _nameMap.Where(t => t.Value.Equals(responseInfo.Schema.Ref.Split('/').LastOrDefault().Capitalize(), StringComparison.Ordinal)).FirstOrDefault();
                        // FirstOrDefault on the pairs gives a default pair with a null Key when no
                        // name matches, so this skips unmatched refs.
                        if (schemaItem.Key != null)
                        {

                            if (schemaItem.Key.Type != null && schemaItem.Key.Items != null && schemaItem.Key.Type.Equals("array", StringComparison.OrdinalIgnoreCase))
                            {
                                // Copying Type and Items onto the response schema lets IsArray
                                // below treat a ref to an array definition as an array; this
                                // changes the operation's own schema object.
                                responseInfo.Schema.Items = schemaItem.Key.Items;
                                responseInfo.Schema.Type = schemaItem.Key.Type;
                            }
                        }
                    }

                    bool arrayType = responseInfo.Schema.IsArray();
                    responseModel.DataType = arrayType ? responseInfo.Schema.AsList(s => _nameMap.GetReferencedTypeName(s)) : _nameMap.GetReferencedTypeName(responseInfo.Schema);
                    // ReferenceEquals matches only the very schema object of the success response;
                    // ReturnType takes the AsArray form for arrays, while ExecuteType keeps the
                    // AsList form.
                    if (a != null && ReferenceEquals(responseInfo.Schema, a.Schema))
                    {
                        method.ExecuteType = responseModel.DataType;
                        method.ReturnType = arrayType ? responseInfo.Schema.AsArray(s => _nameMap.GetReferencedTypeName(s)) : responseModel.DataType;
                    }
                }

                // Keys that are neither numbers nor "default", such as "2XX", are not recorded.
                if (int.TryParse(response.Key, out int httpCode))
                    method.Responses.Add(httpCode, responseModel);
                else if (response.Key.Equals("default", StringComparison.OrdinalIgnoreCase))
                    method.Responses.Add(0, responseModel);
            }
        }

        private string GetSmartObjectToAttachTo(MethodFacade method, string endpointPath, IReadOnlyDictionary<string, string> extensions)
        {
            // An explicit x-k2-entityName extension wins over every other rule; otherwise a flag
            // on Broker chooses between exact and prefix matching.
            if (extensions != null && extensions.TryGetValue("x-k2-entityName", out string soName))
            {
                return soName;
            }

            if (Broker.threadKeyForceEquals)
            {
                return EqualsComparison(method, endpointPath);
            }
            else
            {
                return StartsWithComparison(method, endpointPath);
            }
        }

        /// <summary>
        /// Tries, in order, path segments, return type, body parameter type, other parameter types
        /// and finally the method name; the first hit wins and null means no match. Entities are
        /// tried in map order, so with "Pet" and "PetOwner", whichever comes first and prefixes a
        /// segment is chosen.
        /// </summary>
        private string StartsWithComparison(MethodFacade method, string endpointPath)
        {
            string[] endpointParts = endpointPath.UrlDecode().Split('/');
            foreach (string entity in this._nameMap.Values)
            {
                // For "/pets/{id}", splitting gives "", "pets" and "{id}", and entity "Pet"
                // matches "pets" without regard to case.
                if (endpointParts.LastOrDefault(e => e.StartsWith(entity, StringComparison.InvariantCultureIgnoreCase)) != null)
                    return entity;
            }

            if (this._nameMap.Values.Any(e => method.ReturnType.StartsWith(e)))
                return this._nameMap.Values.First(e => method.ReturnType.StartsWith(e, StringComparison.InvariantCultureIgnoreCase));

            if (method.BodyParameter != null && this._nameMap.Values.Any(e => method.BodyParameter.VariableType.StartsWith(e, StringComparison.InvariantCultureIgnoreCase)))
                return this._nameMap.Values.First(e => method.BodyParameter.VariableType.StartsWith(e, StringComparison.InvariantCultureIgnoreCase));

            ParameterFacade parameter = method.Parameters.FirstOrDefault(p => p.VariableType != null && this._nameMap.Values.Any(e => p.VariableType.StartsWith(e, StringComparison.InvariantCultureIgnoreCase)));
            // Returns the parameter's own type, not the entity name, so type "PetStatus" matched
            // by entity "Pet" yields "PetStatus".
            if (parameter != null)
                return parameter.VariableType;

            foreach (string entity in this._nameMap.Values)
            {
                // Here the entity may occur anywhere in the method name.
                if (method.Name.LastIndexOf(entity, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    return entity;
            }

            return null;
        }

        /// <summary>
        /// Same order of checks as StartsWithComparison, but each check needs whole-string
        /// equality, ignoring case except in the Any test on the return type.
        /// </summary>
        private string EqualsComparison(MethodFacade method, string endpointPath)
        {
            string[] endpointParts = endpointPath.UrlDecode().Split('/');

            foreach (string entity in this._nameMap.Values)
            {
                if (endpointParts.LastOrDefault(e => e.Equals(entity, StringComparison.InvariantCultureIgnoreCase)) != null)
                    return entity;
            }

            if (this._nameMap.Values.Any(e => method.ReturnType.Equals(e)))
                return this._nameMap.Values.First(e => method.ReturnType.Equals(e, StringComparison.InvariantCultureIgnoreCase));

            if (method.BodyParameter != null && this._nameMap.Values.Any(e => method.BodyParameter.VariableType.Equals(e, StringComparison.InvariantCultureIgnoreCase)))
                return this._nameMap.Values.First(e => method.BodyParameter.VariableType.Equals(e, StringComparison.InvariantCultureIgnoreCase));

            ParameterFacade parameter = method.Parameters.FirstOrDefault(p => p.VariableType != null && this._nameMap.Values.Any(e => p.VariableType.Equals(e, StringComparison.InvariantCultureIgnoreCase)));
            if (parameter != null)
                return parameter.VariableType;

            foreach (string entity in this._nameMap.Values)
            {
                // LastIndexOf equal to 0 means the name starts with the entity and contains it
                // nowhere else: "PetList" matches "Pet", but for "Pet_GetPet" the last match is at
                // 7, so it does not.
                if (method.Name.LastIndexOf(entity, StringComparison.InvariantCultureIgnoreCase) == 0)
                    return entity;
            }

            return null;
        }

        /// <summary>
        /// GET and POST become List when the return type ends in "[]"; otherwise GET is Read and
        /// POST is Create. PUT and PATCH both become Update, DELETE is Delete, and any other verb
        /// is Execute.
        /// </summary>
        private static MethodType GetSmoMethodType(MethodFacade methodInfo, KeyValuePair<Method, SwaggerOperation> action)
        {
            switch (action.Key)
            {
                case Method.GET:
                    return methodInfo.ReturnType.EndsWith("[]") ? MethodType.List : MethodType.Read;
                case Method.DELETE:
                    return MethodType.Delete;
                case Method.PATCH:
                case Method.PUT:
                    return MethodType.Update;
                case Method.POST:
                    return !methodInfo.ReturnType.EndsWith("[]") ? MethodType.Create : MethodType.List;
                default:
                    return MethodType.Execute;
            }
        }

        /// <summary>
        /// Returns path, query and formData parameters, in that order; other locations are not
        /// included. The first body parameter is stored on method.BodyParameter, not in the list,
        /// and is always marked required.
        /// </summary>
        private IList<ParameterFacade> GetParameterInfo(MethodFacade method, SwaggerOperation operation)
        {
            List<ParameterFacade> parameters = new List<ParameterFacade>();
            if (operation == null || operation.Parameters == null || !operation.Parameters.Any())
                return parameters;

            // Unnamed parameters fail the whole operation before anything is built.
            if (operation.Parameters.Any(p => string.IsNullOrWhiteSpace(p.Name)))
                throw new ServiceDescriptorException(Resources.Error_ParameterMustHaveName, operation.MethodName, null);

            SwaggerParameter body = operation.Parameters.FirstOrDefault(p => "body".Equals(p.In, StringComparison.OrdinalIgnoreCase));
            if (body != null)
            {
                if (body.Schema == null)
                    throw new ServiceDescriptorException(Resources.Error_NoSchemaForBodyParameter, method.Name, null);

                string variableType = _nameMap.GetReferencedTypeName(body.Schema);

                method.BodyParameter = new ParameterFacade
                {
                    IsRequired = true,
                    Name = body.Name,
                    ParameterType = ParameterType.RequestBody,
                    VariableType = variableType
                };
            }

            if (operation.Parameters.Any(p => "path".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
                parameters.AddRange(operation.Parameters.Where(p => "path".Equals(p.In, StringComparison.OrdinalIgnoreCase)).Select(p => new ParameterFacade
                {
                    Name = p.Name,
                    IsRequired = p.Required,
                    VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                    ParameterType = ParameterType.UrlSegment
                }));

            if (operation.Parameters.Any(p => "query".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
            {
                // Depends on the cached configuration flag, which applies to every query parameter
                // of every method this builder creates.
                ParameterType queryStringParameterType = ParameterType.QueryString;
                if (UseQueryStringParameterWithoutEncode) {
                    queryStringParameterType = ParameterType.QueryStringWithoutEncode;
                }
                parameters.AddRange(operation.Parameters.Where(p => "query".Equals(p.In, StringComparison.OrdinalIgnoreCase)).Select(p => new ParameterFacade
                {
                    Name = p.Name,
                    IsRequired = p.Required,
                    VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                    ParameterType = queryStringParameterType,
                    IsArray = p.Type.Equals("array", StringComparison.OrdinalIgnoreCase),
                    ArrayFormat = p.CollectionFormat
                }));
            }

            if (operation.Parameters.Any(p => "formData".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
                parameters.AddRange(operation.Parameters.Where(p => "formData".Equals(p.In, StringComparison.OrdinalIgnoreCase)).Select(p => new ParameterFacade
                {
                    Name = p.Name,
                    IsRequired = p.Required,
                    VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                    ParameterType = ParameterType.GetOrPost,
                    IsArray = p.Type.Equals("array", StringComparison.OrdinalIgnoreCase),
                    ArrayFormat = p.CollectionFormat
                }));

            return parameters;
        }
    }
}
