/*
 * Turns one Swagger/OpenAPI operation, keyed by its HTTP verb, into a MethodFacade that holds the
 * method's name, content types, response types, SmartObject method type, parameters and the
 * SmartObject it attaches to. CreateMethodFacade drives the work in a fixed order: response types
 * first, then method type, then parameters, then the SmartObject lookup, because each later step
 * reads values the earlier ones set. Both operation shapes are handled: SwaggerOperationV3, whose
 * responses and request body carry media-type content, and the base operation, whose responses and
 * body parameter carry a single schema. The name map of known schemas to generated type names
 * serves to resolve types and as the list of candidate entity names. Two boolean settings, read
 * lazily from the optional service configuration, change query-string encoding and whether binary
 * payloads become RequestFile values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using RestSharp;
using Method = RestSharp.Method;
using RestSharp.Extensions;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    ///     Utility class to merge a Swagger method description with its
    ///     actual Name.
    ///     It's behavior depends on what version of Swagger is used.
    /// </summary>
    public class SwaggerMethodBuilder
    {
        /// <summary>
        /// Null when the single-argument constructor is used; both configuration-backed flags then
        /// read as false.
        /// </summary>
        private readonly SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceConfiguration _serviceConfig;
        /// <summary>
        /// Cached value behind UseQueryStringParameterWithoutEncode; null means the configuration
        /// has not been read yet.
        /// </summary>
        private bool? _useQueryStringParameterWithoutEncode;
        /// <summary>
        /// Cached value behind TreatBinaryAsFile; null means the configuration has not been read
        /// yet.
        /// </summary>
        private bool? _treatBinaryAsFile;

        /// <summary>
        /// Decides whether query parameters get ParameterType.QueryStringWithoutEncode instead of
        /// QueryString.
        /// </summary>
        private bool UseQueryStringParameterWithoutEncode
        {
            get
            {
                // The configuration is read only once, so later changes to the configuration
                // object have no effect on this instance.
                if (!_useQueryStringParameterWithoutEncode.HasValue)
                {
                    if (_serviceConfig == null)
                    {
                        _useQueryStringParameterWithoutEncode = false;
                    }
                    else
                    {
                        // A missing entry, a null value or text that bool.TryParse rejects (for
                        // example "yes") leaves the out variable false, so the setting is off
                        // unless the value parses as true.
                        bool.TryParse(_serviceConfig[Resources.QueryStringParameterWithoutEncode]?.ToString(), out var useQueryStringParameterWithoutEncode);
                        _useQueryStringParameterWithoutEncode = useQueryStringParameterWithoutEncode;
                    }
                }

                return _useQueryStringParameterWithoutEncode.Value;
            }
        }

        /// <summary>
        /// Turns on RequestFile mapping for binary request bodies and binary success responses;
        /// parsed and cached the same way as the query-string setting.
        /// </summary>
        internal bool TreatBinaryAsFile
        {
            get
            {
                if (!_treatBinaryAsFile.HasValue)
                {
                    // Set to false before parsing so a null configuration still leaves a cached
                    // value.
                    _treatBinaryAsFile = false;
                    if (_serviceConfig != null)
                    {
                        bool.TryParse(_serviceConfig[Resources.Config_TreatBinaryAsFile]?.ToString(), out var treatBinaryAsFile);
                        _treatBinaryAsFile = treatBinaryAsFile;
                    }
                }

                return _treatBinaryAsFile.Value;
            }
        }

        /// <summary>
        /// True only when the setting is on and the schema is either type "string" with format
        /// "binary" or type "file", all compared case-insensitively; with the setting off, every
        /// schema is handled as a normal typed value.
        /// </summary>
        private bool IsBinaryFileSchema(SwaggerSchemaBase schema)
        {
            return TreatBinaryAsFile
                && schema != null
                && (("string".Equals(schema.Type, StringComparison.OrdinalIgnoreCase)
                        && "binary".Equals(schema.Format, StringComparison.OrdinalIgnoreCase))
                    || "file".Equals(schema.Type, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Maps each known schema to its generated type name; the values double as the entity names
        /// used for type resolution and SmartObject matching.
        /// </summary>
        private readonly IReadOnlyDictionary<SwaggerSchema, string> _nameMap;

        /// <summary>
        /// With this constructor no configuration is stored, so both lazily read flags resolve to
        /// false.
        /// </summary>
        public SwaggerMethodBuilder(IReadOnlyDictionary<SwaggerSchema, string> nameMap)
        {
            _nameMap = nameMap;
        }

        public SwaggerMethodBuilder(IReadOnlyDictionary<SwaggerSchema, string> nameMap, ServiceConfiguration serviceConfig) : this(nameMap)
        {
            _serviceConfig = serviceConfig;
        }

        /// <summary>
        ///     Create new MethodFacade from <paramref name="action" /> and <paramref name="endpointPath" />
        /// </summary>
        /// <param name="action">Swagger operation.</param>
        /// <param name="endpointPath">The Path of the endpoint retrieved from the swagger spec.</param>
        /// <returns>
        ///     <see cref="MethodFacade" /> merged from <paramref name="action" /> and
        ///     <paramref name="endpointPath" />
        /// </returns>
        public MethodFacade CreateMethodFacade(KeyValuePair<Method, SwaggerBaseOperation> action, string endpointPath)
        {
            // The part of the pair after the verb is the operation description; the verb itself is
            // the key.
            var operation = action.Value;
            // With no Produces list, or an empty one, JSON is assumed.
            var producesTypes = "application/json";
            if ((operation.Produces != null) && (0 < operation.Produces.Count))
            {
                producesTypes = "";
                foreach (var type in operation.Produces)
                {
                    // Joins the entries with commas and then drops the trailing comma, so
                    // ["application/json", "text/plain"] becomes "application/json,text/plain".
                    producesTypes += type + ",";
                }

                producesTypes = producesTypes.Substring(0, producesTypes.Length - 1);

                // Only the first media type is checked: ["application/xml", "application/json"]
                // throws, while ["application/json", "application/xml"] is accepted.
                var list = producesTypes.Split(',');
                if ((0 < list.Length) && (list[0].Trim() == "application/xml"))
                {
                    throw new RestBrokerException(Resources.Error_UnsupportedServiceResponse);
                }
            }

            // IsKnownEntityType is handed to the facade as a delegate, so the facade can test type
            // names against this builder's name map.
            var methodInfo = new MethodFacade(IsKnownEntityType)
            {
                // original method info
                HttpVerb = action.Key.ToString(),
                ContentType = operation.Consumes != null ? operation.Consumes.DefaultIfEmpty("application/json").FirstOrDefault() : "application/json",
                Produces = producesTypes,
            };

            // An explicit method name from the operation wins; otherwise the name is built from
            // the lower-cased verb passed through Capitalize, an underscore, and the URL-decoded
            // endpoint path passed through ToSafeName.
            methodInfo.Name = !string.IsNullOrWhiteSpace(operation.MethodName)
                ? operation.MethodName
                : methodInfo.HttpVerb.ToLower().Capitalize() + '_' + endpointPath.UrlDecode().ToSafeName();

            // Must run before GetSmoMethodType, which reads the ReturnType that this call sets.
            SetTypesFromResponses(operation, methodInfo);

            methodInfo.MethodType = GetSmoMethodType(methodInfo, action);
            // GetParameterInfo also sets BodyParameter on the facade, which
            // GetSmartObjectToAttachTo reads next.
            methodInfo.SetParameters(GetParameterInfo(methodInfo, operation));

            //attempt to get smart object to attach to
            methodInfo.SmartObject = GetSmartObjectToAttachTo(methodInfo, endpointPath, operation.Extensions);

            return methodInfo;
        }

        /// <summary>
        /// A null, empty or whitespace name counts as known. Otherwise the name is passed through
        /// TypeNameGenerator.TrimArrayBrackets and the result must be one of the name map's values.
        /// </summary>
        public bool IsKnownEntityType(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName))
            {
                return true;
            }

            // NOTE: The runtime code added the rule to remove the brackets in case of arrays
            // then remaining must exists.
            // The meta data loader must have the same behavior in order to
            // only create services where all require SmartObjects will be able to be created.
            return _nameMap.Values.Contains(TypeNameGenerator.TrimArrayBrackets(typeName));
        }

        /// <summary>
        ///     Helper method to set the original and execute types.
        /// </summary>
        /// <param name="operation">Swagger method.</param>
        /// <param name="method">Method info to set types</param>
        private  void SetTypesFromResponses(SwaggerBaseOperation operation, MethodFacade method)
        {
            // fill all possible responses
            var operationV3 = operation as SwaggerOperationV3;
            // The V3 type is tested first so its content-based responses are read; any other
            // non-null operation takes the schema-based branch, and null throws.
            if (operationV3 != null)
            {
                // use schema from success response
                var successResponse = operationV3.GetSuccessResponse();
                // Each response gets a ResponseFacade. Only the response whose schema is the same
                // object as the success response's JSON schema sets ExecuteType and ReturnType.
                foreach (var kvp in operationV3.Responses)
                {
                    var responseInfo = kvp.Value;
                    var responseFacade = new ResponseFacade();
                    responseFacade.Description = responseInfo.Description;
                    if (responseInfo.Content != null)
                    {
                        // only one can be specified
                        var schema = responseInfo.Content.JsonSchema ?? responseInfo.Content.XmlSchema;
                        if (schema != null)
                        {
                            if (schema.Properties != null)
                            {
                                // Looks for the first property that is an array of referenced
                                // items. The schema is given that property's Items and Type, in
                                // place, and so is the success response's JSON schema, so a
                                // wrapper object holding a list is treated as that list.
                                foreach (var prop in schema.Properties)
                                {
                                    if (prop.Value.Items != null && prop.Value.Items.Ref != null)
                                    {
                                        schema.Items = prop.Value.Items;
                                        schema.Type = prop.Value.Type;
                                        if (successResponse?.Content?.JsonSchema != null)
                                        {
                                            successResponse.Content.JsonSchema.Items = prop.Value.Items;
                                            successResponse.Content.JsonSchema.Type = prop.Value.Type;
                                        }
                                        // Marks the method's original type as a plain object,
                                        // because the response was a wrapper around the list.
                                        method.OriginalType = "Object";
                                        break;
                                    }
                                }
                            }

                            // A bare reference such as "#/components/schemas/petList" is resolved
                            // through its last segment passed through Capitalize, compared
                            // ordinally against the generated names.
                            if (schema.Type == null && !string.IsNullOrEmpty(schema.Ref))
                            {
                                // FirstOrDefault on key/value pairs yields a default pair with a
                                // null Key when nothing matches, which the next check guards
                                // against.
                                var entity = _nameMap.Where(t => t.Value.Equals(schema.Ref.Split('/').LastOrDefault().Capitalize(), StringComparison.Ordinal)).FirstOrDefault();
                                if (entity.Key != null)
                                {
                                    // Only a referenced schema that is itself an array with items
                                    // changes anything; its Type and Items are copied onto the
                                    // response schema, which is modified in place.
                                    if (entity.Key.Type != null && entity.Key.Items != null && entity.Key.Type.Equals("array", StringComparison.OrdinalIgnoreCase))
                                    {
                                        schema.Items = entity.Key.Items;
                                        schema.Type = entity.Key.Type;
                                    }
                                }
                            }

                            // Counts as an array only when the type is "array" and Items is set;
                            // an array without Items is mapped as a single referenced type.
                            var isArray = "array".Equals(schema.Type, StringComparison.OrdinalIgnoreCase) && schema.Items != null;
                            responseFacade.DataType = isArray ? schema.AsList(s => _nameMap.GetReferencedTypeName(s)) : _nameMap.GetReferencedTypeName(schema);

                            // only the json success response is taken to a method execute type
                            if (successResponse != null && successResponse.Content != null && object.ReferenceEquals(schema, successResponse.Content.JsonSchema))
                            {
                                method.ExecuteType = responseFacade.DataType;
                                // For arrays the execute type uses the list form (AsList) and the
                                // return type uses the array form (AsArray); GetSmoMethodType
                                // later looks for a trailing "[]" in ReturnType.
                                method.ReturnType = isArray ? schema.AsArray(s => _nameMap.GetReferencedTypeName(s)) : responseFacade.DataType;
                            }
                        }
                    }

                    // Numeric status keys such as "200" are stored under their number, "default"
                    // is stored under 0, and any other key is ignored, though its facade was
                    // built.
                    if (int.TryParse(kvp.Key, out var success))
                    {
                        // add the response.
                        method.Responses.Add(success, responseFacade);
                    }
                    else if (kvp.Key.Equals("default", StringComparison.OrdinalIgnoreCase))
                    {
                        method.Responses.Add(0, responseFacade);
                    }
                }
            }
            else if (operation != null)
            {
                // Base-shape branch: each response carries a single Schema, and the success
                // response is matched by reference against it.
                var successResponse = operation.GetSuccessResponse();
                foreach (var kvp in operation.Responses)
                {
                    var responseInfo = kvp.Value;
                    var responseFacade = new ResponseFacade();
                    responseFacade.Description = responseInfo.Description;
                    if (responseInfo.Schema != null)
                    {
                        // Same reference resolution as in the V3 branch, applied in place to this
                        // response's schema before its array and binary checks.
                        if (responseInfo.Schema.Type == null && !string.IsNullOrEmpty(responseInfo.Schema.Ref))
                        {
                            var entity = _nameMap.Where(t => t.Value.Equals(responseInfo.Schema.Ref.Split('/').LastOrDefault().Capitalize(), StringComparison.Ordinal)).FirstOrDefault();
                            if (entity.Key != null)
                            {
                                if (entity.Key.Type != null && entity.Key.Items != null && entity.Key.Type.Equals("array", StringComparison.OrdinalIgnoreCase))
                                {
                                    responseInfo.Schema.Items = entity.Key.Items;
                                    responseInfo.Schema.Type = entity.Key.Type;
                                }
                            }
                        }

                        var isArray = responseInfo.Schema.IsArray();

                        // Unlike the V3 branch, a binary response schema maps to RequestFile when
                        // TreatBinaryAsFile is on.
                        if (IsBinaryFileSchema(responseInfo.Schema))
                        {
                            responseFacade.DataType = nameof(RequestFile);
                            if (successResponse != null && object.ReferenceEquals(responseInfo.Schema, successResponse.Schema))
                            {
                                // A binary success response leaves the execute type empty, returns
                                // RequestFile and flags the method, so the body is handled as a
                                // file rather than a serialized type.
                                method.ExecuteType = string.Empty;
                                method.ReturnType = nameof(RequestFile);
                                method.TreatBinaryAsFile = true;
                            }
                        }
                        else
                        {
                            responseFacade.DataType = isArray
                                ? responseInfo.Schema.AsList(s => _nameMap.GetReferencedTypeName(s))
                                : _nameMap.GetReferencedTypeName(responseInfo.Schema);

                            if (successResponse != null && object.ReferenceEquals(responseInfo.Schema, successResponse.Schema))
                            {
                                method.ExecuteType = responseFacade.DataType;
                                method.ReturnType = isArray
                                    ? responseInfo.Schema.AsArray(s => _nameMap.GetReferencedTypeName(s))
                                    : responseFacade.DataType;
                            }
                        }
                    }

                    if (int.TryParse(kvp.Key, out var success))
                    {
                        // add the response.
                        method.Responses.Add(success, responseFacade);
                    }
                    else if (kvp.Key.Equals("default", StringComparison.OrdinalIgnoreCase))
                    {
                        method.Responses.Add(0, responseFacade);
                    }
                }
            }
            else
            {
                // Reached only when operation is null.
                throw new InvalidOperationException("Unknown Swagger operations type.");
            }
        }

        /// <summary>
        /// Resolution order: an explicit "x-k2-entityName" extension wins. Otherwise
        /// Broker.threadKeyForceEquals chooses between exact-name matching and prefix matching for
        /// the remaining checks.
        /// </summary>
        private string GetSmartObjectToAttachTo(MethodFacade method, string endpointPath, IReadOnlyDictionary<string, string> extensions)
        {
            // Check if endpoint defines an entity
            if (extensions != null && extensions.TryGetValue("x-k2-entityName", out string entityName))
            {
                return entityName;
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
        /// Tries, in order: a path segment that starts with an entity name, the return type, the
        /// body parameter's type, any parameter's type, and finally the method name. Each step
        /// returns on its first hit, so the enumeration order of the map's values decides between
        /// several candidates.
        /// </summary>
        private string StartsWithComparison(MethodFacade method, string endpointPath)
        {
            // try to match with SmartObject name, exit loop after found match
            var methodTokens = endpointPath.UrlDecode().Split('/');
            foreach (var entity in _nameMap.Values)
            {
                // Case-insensitive prefix match, so entity "Pet" matches segment "pets" in
                // "/pets/{id}".
                if (methodTokens.LastOrDefault(e => e.StartsWith(entity, StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    return entity;
                }
            }

            if (_nameMap.Values.Any(e => method.ReturnType.StartsWith(e)))
            {
                return _nameMap.Values.First(e => method.ReturnType.StartsWith(e, StringComparison.InvariantCultureIgnoreCase));
            }

            if ((method.BodyParameter != null) && _nameMap.Values.Any(e => method.BodyParameter.VariableType.StartsWith(e, StringComparison.InvariantCultureIgnoreCase)))
            {
                return _nameMap.Values.First(e => method.BodyParameter.VariableType.StartsWith(e, StringComparison.InvariantCultureIgnoreCase));
            }

            // When a parameter's type matches, the parameter's own VariableType string is returned
            // instead of the entity name it matched.
            var param = method.Parameters.FirstOrDefault(p => p.VariableType != null && _nameMap.Values.Any(e => p.VariableType.StartsWith(e, StringComparison.InvariantCultureIgnoreCase)));
            if (param != null)
            {
                return param.VariableType;
            }

            foreach (var entity in _nameMap.Values)
            {
                // Any case-insensitive occurrence of the entity name in the method name counts,
                // for example "Pet" inside "Get_pets".
                if (method.Name.LastIndexOf(entity, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return entity;
                }
            }

            // Null leaves the method without a SmartObject.
            return null;
        }

        /// <summary>
        /// Same check order as StartsWithComparison, but each test needs the whole value to equal
        /// an entity name, ignoring case.
        /// </summary>
        private string EqualsComparison(MethodFacade method, string endpointPath)
        {
            // try to match with SmartObject name, exit loop after found match
            var methodTokens = endpointPath.UrlDecode().Split('/');
            foreach (var entity in _nameMap.Values)
            {
                // With this mode, entity "Pet" does not match segment "pets"; the segment must be
                // "Pet" or "pet".
                if (methodTokens.LastOrDefault(e => e.Equals(entity, StringComparison.InvariantCultureIgnoreCase)) != null)
                {
                    return entity;
                }
            }

            if (_nameMap.Values.Any(e => method.ReturnType.Equals(e)))
            {
                return _nameMap.Values.First(e => method.ReturnType.Equals(e, StringComparison.InvariantCultureIgnoreCase));
            }

            if ((method.BodyParameter != null) && _nameMap.Values.Any(e => method.BodyParameter.VariableType.Equals(e, StringComparison.InvariantCultureIgnoreCase)))
            {
                return _nameMap.Values.First(e => method.BodyParameter.VariableType.Equals(e, StringComparison.InvariantCultureIgnoreCase));
            }

            var param = method.Parameters.FirstOrDefault(p => p.VariableType != null && _nameMap.Values.Any(e => p.VariableType.Equals(e, StringComparison.InvariantCultureIgnoreCase)));
            if (param != null)
            {
                // As in prefix mode, the parameter's own VariableType string is returned.
                return param.VariableType;
            }

            foreach (var entity in _nameMap.Values)
            {
                // LastIndexOf returning 0 means the last case-insensitive occurrence of the entity
                // name sits at the start of the method name. "Pet_get" matches "Pet", while
                // "Pet_getPet" does not, because its last occurrence is later.
                if (method.Name.LastIndexOf(entity, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        ///     Infer method type based on information available.
        /// </summary>
        /// <param name="methodInfo">Method Info</param>
        /// <param name="action">Swagger method definition</param>
        /// <returns>SmartObject <see cref="MethodType" /></returns>
        private static MethodType GetSmoMethodType(MethodFacade methodInfo, KeyValuePair<Method, SwaggerBaseOperation> action)
        {
            // Maps the HTTP verb to a SmartObject method type. GET and POST depend on the return
            // type: a trailing "[]" (as set for array responses) gives List, so a GET returning
            // "Pet[]" is a List and one returning "Pet" is a Read.
            switch (action.Key)
            {
                case Method.GET:
                    return methodInfo.ReturnType.EndsWith("[]") ? MethodType.List : MethodType.Read;
                case Method.DELETE:
                    return MethodType.Delete;
                case Method.PUT:
                case Method.PATCH:
                    return MethodType.Update;
                case Method.POST:
                    return methodInfo.ReturnType.EndsWith("[]") ? MethodType.List : MethodType.Create;
                default:
                    // Verbs without their own case, such as HEAD or OPTIONS, become Execute
                    // methods.
                    return MethodType.Execute;
            }
        }

        /// <summary>
        ///     Merge the <paramref name="operation" /> and the <paramref name="method" /> to create
        ///     <see cref="ParameterFacade" /> for the method.
        /// </summary>
        /// <param name="method">Method information holder.</param>
        /// <param name="operation">Swagger operation.</param>
        /// <returns>
        ///     <see cref="ParameterFacade" /> for the method.
        /// </returns>
        private IList<ParameterFacade> GetParameterInfo(MethodFacade method, SwaggerBaseOperation operation)
        {
            // Collects path, query and form parameters in that group order, whatever their order
            // in the spec. The body parameter is not part of this list; it is stored on
            // method.BodyParameter.
            var parameterInfos = new List<ParameterFacade>();
            var operationV3 = operation as SwaggerOperationV3;
            if (operationV3 != null)
            {
                // Swagger V3 groups request payloads by media type in the common RequestBody object;
                // the JSON schema is used as the only 'body' parameter.
                var body = operationV3.RequestBody;
                if (body != null)
                {
                    // Only the JSON schema of the request body is used; it becomes one required
                    // parameter named "body".
                    var type = _nameMap.GetReferencedTypeName(body.Content.JsonSchema);
                    if (IsBinaryFileSchema(body.Content.JsonSchema))
                    {
                        type = nameof(RequestFile);
                    }

                    method.BodyParameter = new ParameterFacade
                    {
                        IsRequired = true,
                        Name = "body",
                        ParameterType = ParameterType.RequestBody,
                        VariableType = type
                    };
                }

                if (operationV3.Parameters != null)
                {
                    // Path parameter.
                    if (operationV3.Parameters.Any(p => "path".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
                    {
                        parameterInfos.AddRange(operationV3.Parameters
                            .Where(p => "path".Equals(p.In, StringComparison.OrdinalIgnoreCase))
                            .Select(p => new ParameterFacade
                            {
                                Name = p.Name,
                                IsRequired = p.Required,
                                VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                                ParameterType = ParameterType.UrlSegment
                            }));
                    }

                    // Query parameter.
                    if (operationV3.Parameters.Any(p => "query".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Chosen once per operation, so every query parameter of the method gets
                        // the same encoding mode.
                        var parameterType = ParameterType.QueryString;
                        if (UseQueryStringParameterWithoutEncode)
                            parameterType = ParameterType.QueryStringWithoutEncode;

                        parameterInfos.AddRange(operationV3.Parameters
                            .Where(p => "query".Equals(p.In, StringComparison.OrdinalIgnoreCase))
                            .Select(p => new ParameterFacade
                            {
                                Name = p.Name,
                                IsRequired = p.Required,
                                VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                                ParameterType = parameterType,
                                IsArray = p.Schema != null && p.Schema.Type.Equals("array", StringComparison.OrdinalIgnoreCase),
                                ArrayFormat = p.CollectionFormat
                            }));
                    }

                    // Form data parameter.
                    if (operationV3.Parameters.Any(p => "formData".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
                    {
                        parameterInfos.AddRange(operationV3.Parameters
                            .Where(p => "formData".Equals(p.In, StringComparison.OrdinalIgnoreCase))
                            .Select(p => new ParameterFacade
                            {
                                Name = p.Name,
                                IsRequired = p.Required,
                                VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                                ParameterType = ParameterType.GetOrPost,
                                IsArray = p.Type.Equals("array", StringComparison.OrdinalIgnoreCase),
                                ArrayFormat = p.CollectionFormat
                            }));
                    }
                }
            }
            else if (operation != null)
            {
                if (operation.Parameters != null)
                {
                    // Only the first parameter located in "body" is used; it must carry a schema,
                    // otherwise a ServiceDescriptorException is thrown.
                    var body = operation.Parameters.FirstOrDefault(p => "body".Equals(p.In, StringComparison.OrdinalIgnoreCase));
                    if (body is not null)
                    {
                        if (body.Schema is null)
                        {
                            throw new ServiceDescriptorException(Resources.Error_NoSchemaForBodyParameter);
                        }

                        string type = _nameMap.GetReferencedTypeName(body.Schema);
                        if (IsBinaryFileSchema(body.Schema))
                        {
                            type = nameof(RequestFile);
                        }

                        // The body parameter keeps its declared name and is always marked
                        // required, whatever the spec says.
                        method.BodyParameter = new ParameterFacade
                        {
                            IsRequired = true,
                            Name = body.Name,
                            ParameterType = ParameterType.RequestBody,
                            VariableType = type
                        };
                    }
                }

                if (operation.Parameters != null)
                {
                    // Path parameter.
                    if (operation.Parameters.Any(p => "path".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
                    {
                        parameterInfos.AddRange(operation.Parameters
                            .Where(p => "path".Equals(p.In, StringComparison.OrdinalIgnoreCase))
                            .Select(p => new ParameterFacade
                            {
                                Name = p.Name,
                                IsRequired = p.Required,
                                VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                                ParameterType = ParameterType.UrlSegment
                            }));
                    }

                    // Query parameter.
                    if (operation.Parameters.Any(p => "query".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
                    {
                        var parameterType = ParameterType.QueryString;
                        if (UseQueryStringParameterWithoutEncode)
                            parameterType = ParameterType.QueryStringWithoutEncode;

                        parameterInfos.AddRange(operation.Parameters
                            .Where(p => "query".Equals(p.In, StringComparison.OrdinalIgnoreCase))
                            .Select(p => new ParameterFacade
                            {
                                Name = p.Name,
                                IsRequired = p.Required,
                                VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                                ParameterType = parameterType,
                                IsArray = p.Type.Equals("array", StringComparison.OrdinalIgnoreCase),
                                ArrayFormat = p.CollectionFormat
                            }));
                    }

                    // Form data parameter.
                    if (operation.Parameters.Any(p => "formData".Equals(p.In, StringComparison.OrdinalIgnoreCase)))
                    {
                        parameterInfos.AddRange(operation.Parameters
                            .Where(p => "formData".Equals(p.In, StringComparison.OrdinalIgnoreCase))
                            .Select(p => new ParameterFacade
                            {
                                Name = p.Name,
                                IsRequired = p.Required,
                                VariableType = _nameMap.GetReferencedTypeName(p, p.Required),
                                ParameterType = ParameterType.GetOrPost,
                                IsArray = p.Type.Equals("array", StringComparison.OrdinalIgnoreCase),
                                ArrayFormat = p.CollectionFormat
                            }));
                    }
                }
            }
            else
            {
                // Reached only when operation is null.
                throw new InvalidOperationException("Unknown Swagger operations type.");
            }

            // Returns an empty list when the operation declares no path, query or form parameters.
            return parameterInfos;
        }
    }
}
