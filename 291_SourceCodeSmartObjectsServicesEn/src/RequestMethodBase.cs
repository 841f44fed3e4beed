/*
 * Wraps a RestSharp client so that service-specific request classes can build requests, send them
 * and interpret the responses through shared helpers. Callers configure the client with
 * SetHttpRequestHeaders, SetupAuthenticator, SetupServerCertificateValidation and
 * SetupCertificateForRequest. They then fill a request with AddHeaders, AddParameter and AddBody,
 * send it through ExecuteWithRedirects, and pass the reply to ProcessResponse. ProcessResponse
 * matches the status code against the responses registered with AddServiceResponse, keeps the
 * result in HttpResponse, and either accepts it, throws AlternateResponseException or falls back
 * to ValidateDefault. The header dictionary must be set before any request is built or sent,
 * because several methods read it without a null check.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Microsoft.CSharp;
using RestSharp;
using RestSharp.Authenticators;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    /// <summary>
    /// A class that proxies the API service and abstracts HTTP specifics. Most methods in this class are generic and
    /// can be re-used by service-specific wrappers.
    /// </summary>
    public class RequestMethodBase : RestClient, IRequestMethods
    {
        /// <summary>
        /// Header set configured by SetHttpRequestHeaders. AddHeaders and ExecuteWithRedirects read
        /// it directly, so it must be assigned before either of them runs.
        /// </summary>
        private Dictionary<string, string> _httpHeaders;
        /// <summary>
        /// Assembly whose defined types IsExpectedResponseType searches to find the namespace of a
        /// response entity type name.
        /// </summary>
        private readonly Assembly _assembly;
        /// <summary>
        /// Result of the most recent ProcessResponse call. It stays null until one has run, so
        /// HttpResponse and GetHttpResponseHeaders depend on that call having happened.
        /// </summary>
        private HttpResponseFacade _httpResponse;
        /// <summary>
        /// Factory kept by SetupAuthenticator. It is invoked only when a 401 response carries a
        /// Basic challenge.
        /// </summary>
        private Func<HttpBasicAuthenticator> _getHttpBasicAuthenticator;
        /// <summary>
        /// Shared by every instance and thread. It maps a friendly name, including its trailing
        /// '?', to the type that runtime compilation resolved, so each name is compiled at most
        /// once after it succeeds.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> _nullableTypeCache = new ConcurrentDictionary<string, Type>();

        /// <summary>
        /// Configure certificate validation behavior for this client instance.
        /// </summary>
        public void SetupServerCertificateValidation(bool bypassSsl)
        {
            // True installs ValidateAllCertificates as the callback for this client, and it
            // returns true for every certificate. False clears the callback instead of setting a
            // validating one.
            RemoteCertificateValidationCallback = bypassSsl
                ? ValidateAllCertificates
                : null;
        }

        /// <summary>
        /// Reads the ignoreSslWarnings definition property at 4.7+ runtime. Null/missing/unparseable -> false (validate).
        /// </summary>
        public static bool ReadBypassSslSetting(object value)
        {
            // Tracing some inputs: "TRUE " becomes "true" and returns true, "1" returns true, null
            // becomes "false", and "yes" makes XmlConvert throw FormatException, which the catch
            // turns into false.
            try
            {
                var text = value?.ToString() ?? "false";
                // Trimming and lowercasing first lets values such as " True" pass, because
                // XmlConvert.ToBoolean accepts only the lowercase literals and 1/0.
                return XmlConvert.ToBoolean(text.Trim().ToLowerInvariant());
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// JSON serializer used for request bodies
        /// </summary>
        private readonly RestBrokerJsonSerialization _serializationHandler = new RestBrokerJsonSerialization();

        /// <summary>
        /// Dictionary that contains a list of response codes and descriptions as well as the Entity Class they should derive into.
        /// Used at runtime for filter trimming and mapping. This references an initial dictionary that is created at starup that copies
        /// content from the original response description information from the swagger document. Entities are added to it with calls to 
        /// the AddServiceResponse method.
        /// </summary>
        protected readonly IDictionary<int, HttpResponseFacade> _serviceResponses = new Dictionary<int, HttpResponseFacade>();

        /// <summary>
        /// List of http headers that should not be copied from the original call.
        /// </summary>
        private readonly IList<string> _protectedHeaders = new List<string>
                                               {
                                                   "Transfer-Encoding",
                                                   "Proxy-Connection",
                                                   "Expect",
                                                   "Connection"
                                               };

        /// <summary>
        /// Name of the method that sets the headers (used by the code generator)
        /// </summary>
        public const string SetHeadersMethodName = "SetHttpRequestHeaders";

        /// <summary>
        /// Constructor that specifies the base (root) URL for all request methods. This should be the root of API without
        /// version information (e.g. http://api.twilio.com not http://api.twilio.com/v2010-04-01)
        /// </summary>
        /// <param name="baseUri">URL to base of API</param>
        /// <param name="assembly">The assembly that is current</param>
        public RequestMethodBase(string baseUri, Assembly assembly)
            : base(baseUri)
        {
            // The assembly is required because response type matching in IsExpectedResponseType
            // enumerates its types.
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            _assembly = assembly;
        }

        /// <summary>
        /// Represents the http response
        /// </summary>
        public HttpResponseFacade HttpResponse => _httpResponse;

        /// <summary>
        /// Stores the credentials and a callback that is used to generate a BasicAuthenticator for basic authentication
        /// </summary>
        /// <param name="credentials">Windows credentials (for Ntlm)</param>
        /// <param name="getBasicAuthenticator">Function that return a BasicAuthenticator (for Basic authentication)</param>
        public void SetupAuthenticator(ICredentials credentials, Func<HttpBasicAuthenticator> getBasicAuthenticator)
        {
            // NTLM is installed right away. The Basic factory is only stored, so a Basic
            // authenticator replaces NTLM only after a 401 response with a Basic challenge.
            _getHttpBasicAuthenticator = getBasicAuthenticator;
            Authenticator = new NtlmAuthenticator(credentials);
        }

        /// <summary>
        /// Identifies the certificate to use for a request that requires one
        /// </summary>
        /// <param name="certificate">The Certificate for use with RequestProtocol.SSL_Certificate</param>
        public void SetupCertificateForRequest(X509Certificate certificate)
        {
            // Replaces any earlier client certificates, leaving exactly this one on the client.
            ClientCertificates = new X509CertificateCollection { certificate };
        }

        /// <summary>
        /// Executes a request but also handles redirects *and* unauthorized redirects with alternate authorization headers
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected IRestResponse ExecuteWithRedirects(IRestRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The client's redirect setting is saved so the finally block can restore it after a
            // non-GET call has turned it off.
            var originalRedirectSetting = FollowRedirects;
            if (request.Method != Method.GET)
            {
                // For non-GET methods RestSharp's automatic redirect is turned off, so the 3xx
                // cases below handle the redirect and can keep the method and parameters.
                FollowRedirects = false;
            }

            // The client's timeout is copied onto the request, so every hop of a redirect chain
            // uses the same limit.
            request.Timeout = Timeout;
            // When a Content-Type header is configured, each body parameter is renamed to it, and
            // RestSharp sends that name as the body's content type.
            if (_httpHeaders.TryGetValue("Content-Type", out string contentTypeHeader))
            {
                SetRequestBodyName(request, contentTypeHeader);
            }

            try
            {
                var response = Execute(request);
                // Only redirect and 401 codes get special handling. Every other status returns
                // unchanged and clears the loop counter.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.MultipleChoices:
                    case HttpStatusCode.MovedPermanently:
                    case HttpStatusCode.Found:
                    case HttpStatusCode.SeeOther:
                    case HttpStatusCode.UseProxy:
                    case HttpStatusCode.TemporaryRedirect:                 
                        // The thread's counter is shared by nested calls. The check passes while
                        // its value before the increment is at most 5, so the first six redirects
                        // in a chain are followed and the seventh throws.
                        SafetyNet.AssertNoMoreThan(5, new RestServiceException(Resources.Error_ProblemCallingRestService));
                        var redirectRequest = RePostRequestToNewLocation(request, response);
                        // The call is recursive, so a redirected request is itself checked for
                        // further redirects or a 401.
                        return ExecuteWithRedirects(redirectRequest);
               
                    case HttpStatusCode.Unauthorized:
                        // Here we are going to make sure we don't recurse too much if the service
                        // requires an authentication scheme we don't have.
                        SafetyNet.AssertNoMoreThan(5, new RestServiceException(Resources.Exception_CannotAuthenticateToService));
                        // Header names are compared case-insensitively. Without a WWW-Authenticate
                        // challenge the 401 is returned to the caller as it is.
                        var wwwAuthenticateHeader = response.Headers.FirstOrDefault(h => h.Name.Equals("WWW-Authenticate", StringComparison.OrdinalIgnoreCase));
                        if (wwwAuthenticateHeader == null)
                        {
                            return response;
                        }

                        // The string evaluates to "Basic ", so a value such as "Basic realm=x"
                        // triggers the retry. "Negotiate" or a null value leaves the 401 as it is.
                        if (wwwAuthenticateHeader.Value?.ToString().StartsWith($"Basic{' '}", StringComparison.OrdinalIgnoreCase) != true)
                        {
                            return response;
                        }

                        // This relies on SetupAuthenticator having supplied the factory. The new
                        // authenticator stays on the client for later calls as well.
                        var basicCredentials = _getHttpBasicAuthenticator();
                        Authenticator = basicCredentials;
                        // The retry calls Execute instead of recursing, so a second 401 after
                        // switching to Basic is returned without another attempt.
                        return Execute(request);

                    default:
                        // A non-redirect response ends the chain, so the counter starts again from
                        // zero for the next call.
                        SafetyNet.Reset();
                        return response;
                }
            }
            finally
            {
                // Runs at every level of the recursion, restoring the redirect setting and zeroing
                // the counter once each call unwinds.
                FollowRedirects = originalRedirectSetting;
                SafetyNet.Reset();
            }
        }

        /// <summary>
        /// Builds the follow-up request for a 3xx response and points the client's BaseUrl at the
        /// redirect target's host. That BaseUrl change remains in effect for later requests made by
        /// this client.
        /// </summary>
        internal IRestRequest RePostRequestToNewLocation(IRestRequest originalRequest, IRestResponse response)
        {
            // 302 Found / 307 Temporary Redirect means not to change the following request method, please notice that almost 
            // all of the user agents do the opposite.

            // 303 See Other means that the response can be found under a different URI and SHOULD be retrieved using a GET method on that resource
            // 301 Moved Permanently means that the requested source has been permanently moved to a new location
            var locationHeader = response.Headers.FirstOrDefault(h => string.Equals(h.Name, "Location", StringComparison.OrdinalIgnoreCase));
            // A redirect without a Location value cannot be followed, so it fails with
            // RestServiceException.
            if ((locationHeader?.Value == null))
            {
                throw new RestServiceException(Resources.Exception_RedirectMissingLocation);
            }
            // A relative Location is resolved against the URI that answered, or against BaseUrl
            // when that is missing. For example, "/v2/items?x=1" keeps the scheme and host of that
            // URI.
            var uri = new Uri(response.ResponseUri ?? BaseUrl, locationHeader.Value.ToString());

            // Setup new location
            var restRequest = new RestRequest(uri.PathAndQuery, response.StatusCode == HttpStatusCode.SeeOther ? Method.GET : originalRequest.Method) { RequestFormat = originalRequest.RequestFormat };

            // Every original parameter is copied, including headers and any body.
            foreach (var parameter in originalRequest.Parameters)
            {
                restRequest.AddParameter(parameter);
            }

            var locationUri = uri.GetLeftPart(UriPartial.Authority);

            BaseUrl = new Uri(locationUri);

            return restRequest;
        }

        /// <summary>
        /// Adds information to the container holding service responses
        /// </summary>
        /// <param name="code">Response Code</param>
        /// <param name="description">Response Description</param>
        protected void AddServiceResponse(int code, string description) => AddServiceResponse(code, description, string.Empty);

        /// <summary>
        /// Adds information to the container holding service responses
        /// </summary>
        /// <param name="code">Response Code</param>
        /// <param name="description">Response Description</param>
        /// <param name="entityType">Name of derived entity type - TypeName</param>
        protected void AddServiceResponse(int code, string description, string entityType)
        {
            // Dictionary.Add throws ArgumentException if a status code is registered twice. An
            // empty entity type means ProcessResponse<T> will not attempt type matching for that
            // code.
            _serviceResponses.Add(code, new HttpResponseFacade() { StatusCode = code, Message = description, EntityType = entityType });
        }

        /// <summary>
        /// Process a service response and this is how the method knows if the response code is in the response dictionary
        /// And if it is then it can look up the type name of the derived class and the resulting instance can be discovered
        /// via introspection in the IsExpectedResponseType method.
        /// </summary>
        /// <typeparam name="T">The Generic type T refers to the instance of the rest type being called.</typeparam>
        /// <param name="response">The Rest sharp response from the api service</param>
        protected void ProcessResponse<T>(IRestResponse response)
        {
            // A null response is reported as a service error rather than as an argument error.
            if (response == null)
            {
                throw new RestServiceException(Resources.Exception_ServiceReturnedNull);
            }

            // The facade is built from the response together with the registered codes. Its
            // EntityType, IsDefault and Message come from HttpResponseFacade.Create.
            _httpResponse = HttpResponseFacade.Create(response, _serviceResponses);

            // it was found that a method that can generate a response of any type will be a custom apply response with an object return type
            if (!string.IsNullOrWhiteSpace(_httpResponse.EntityType))
            {
                // When the declared entity type matches T, the response is accepted and the caller
                // goes on to deserialize it.
                if (IsExpectedResponseType<T>(_httpResponse.EntityType))
                {
                    return;
                }

                // Only a default response that already has a message keeps it. In every other case
                // the raw body becomes the message carried by the exception.
                if (!_httpResponse.IsDefault || string.IsNullOrWhiteSpace(_httpResponse.Message))
                {
                    _httpResponse.Message = response.Content;
                }

                // A response declared with a different entity type is handed to the caller as
                // AlternateResponseException rather than being deserialized as T.
                throw new AlternateResponseException(_httpResponse);
            }

            // back up to validate any error codes from the service
            response.ValidateDefault(_httpResponse);
        }

        /// <summary>
        /// Turns a declared type name into a comparison with T's full name. For example, with Pet
        /// defined in namespace Ns, "Pet" matches T "Ns.Pet". "List&lt;Pet&gt;" becomes
        /// "List`1[[Ns.Pet", which is then searched for in
        /// "System.Collections.Generic.List`1[[Ns.Pet, ...". "int?" goes through
        /// TryGetNullableType.
        /// </summary>
        private bool IsExpectedResponseType<T>(string entityType)
        {
            var types = _assembly.DefinedTypes.Where(t => !t.IsSubclassOf(typeof(IRequestMethods)));
            // The namespace comes from the first assembly type whose name appears anywhere inside
            // entityType. When there is none, "System" is assumed, so "String" compares as
            // "System.String".
            var nameSpace = types.Any(t => entityType.Contains(t.Name))
                    ? types.First(t => entityType.Contains(t.Name)).Namespace
                    : "System";

            if (entityType.Contains("<"))
            {
                // The trailing '>' is trimmed and a comma is appended, so the search only matches
                // the first generic argument exactly up to its assembly-qualified separator.
                var friendlyTypeName = entityType.Replace("<", $"`1[[{nameSpace}.").TrimEnd('>');
                return typeof(T).FullName.IndexOf(friendlyTypeName + ",", StringComparison.OrdinalIgnoreCase) >= 0;
            }
            else if (entityType.EndsWith("?"))
            {
                // The resolved Nullable type is compared by identity, so for "int?" T must be
                // exactly Nullable<int>.
                return TryGetNullableType(entityType, out Type resultType) && typeof(T) == resultType;
            }
            else
            {
                return typeof(T).FullName.Equals($"{nameSpace}.{entityType}", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Resolves a friendly name ending in '?' to a Nullable type. It tries the FriendlyTypes
        /// table, then the shared cache, and finally compiles a small class that returns
        /// typeof(friendlyName).
        /// </summary>
        private static bool TryGetNullableType(string friendlyName, out Type resultType)
        {
            resultType = null;

            // The trailing '?' is dropped for the table lookup. For example, "System.Int32?"
            // becomes "System.Int32" and then "Int32" after "System." is removed.
            var nonNullableFriendlyName = friendlyName.Substring(0, friendlyName.Length - 1);
            if (Constants.FriendlyTypes.TryGetValue(nonNullableFriendlyName.Replace("System.", ""), out resultType))
            {
                // Table hits are wrapped in Nullable<> here and are never cached, since the table
                // lookup already answers them directly.
                resultType = typeof(Nullable<>).MakeGenericType(resultType);
                return true;
            }

            // The cache key keeps the '?', matching the name the compiled snippet used.
            if (_nullableTypeCache.TryGetValue(friendlyName, out resultType))
            {
                return true;
            }

            // Every loaded module path is passed as a reference so the snippet can name types from
            // any loaded assembly. Module names containing '<' are left out.
            var domains = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetModules().Select(m => m.FullyQualifiedName).Where(n => !n.Contains("<"))).ToArray();
            var assemblyName = $"temp{Guid.NewGuid().ToString().Replace("-", "")}";
            // The characters in this class are removed from the name before it is placed inside
            // typeof(...).
            var regex = new Regex("[“)(;\r\n]");
            CompilerResults results;
            using (var codeProvider = new CSharpCodeProvider())
            {
                var parameters = new CompilerParameters(domains, $"{assemblyName}.dll", false)
                {
                    GenerateExecutable = false,
                    GenerateInMemory = true,
                    TreatWarningsAsErrors = false,
                    CompilerOptions = "/optimize",
                    IncludeDebugInformation = false
                };
                // The original name is used with its '?', so typeof(Foo?) in the snippet yields
                // Nullable<Foo> directly.
                var source = $@"using System;
                public static class TypeInfo {{
                    public static System.Type GetEmbeddedType() {{
                                return typeof({regex.Replace(friendlyName, string.Empty)});
                    }}
                }}";
                results = codeProvider.CompileAssemblyFromSource(parameters, source);
            }
            // A name that does not compile yields false without caching, so it is compiled again
            // on the next request.
            if (results.Errors.HasErrors)
            {
                return false;
            }

            // The compiled assembly is loaded into a separate domain, which is unloaded in the
            // finally block whether or not the invocation succeeds.
            var remote = AppDomain.CreateDomain(assemblyName);
            try
            {
                var assembly = remote.Load(results.CompiledAssembly.GetName());
                // The snippet defines a single class, so First() is TypeInfo, and its static
                // GetEmbeddedType returns the type.
                resultType = assembly.DefinedTypes.First().GetMethod("GetEmbeddedType").Invoke(null, BindingFlags.Static, null, null, null) as Type;
                _nullableTypeCache[friendlyName] = resultType;
                return true;
            }
            finally
            {
                AppDomain.Unload(remote);
            }
        }

        /// <summary>
        /// Process a service response and this is how the method knows if the response code is in the response dictionary
        /// and validates any error codes returned by the service.
        /// </summary>
        /// <param name="response">The Rest sharp response from the api service</param>
        protected void ProcessResponse(IRestResponse response)
        {
            if (response == null)
            {
                throw new RestServiceException(Resources.Exception_ServiceReturnedNull);
            }

            // Unlike ProcessResponse<T>, this version never checks entity types. It records the
            // facade and leaves status validation to ValidateDefault.
            _httpResponse = HttpResponseFacade.Create(response, _serviceResponses);

            response.ValidateDefault(_httpResponse);
        }

        /// <summary>
        /// Sets the serializer for this Request method. This is used because passthrough (dynamic) parameters are transformed
        /// by the Task Rest Broker into bound parameters. The parameter has the raw dynamic set, and is avalible as a copy of value, but
        /// it causes double serialization.
        /// </summary>
        /// <param name="request"></param>
        protected void SetSerializer(IRestRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Request bodies added afterwards through request.AddBody are serialized by this
            // handler instead of RestSharp's default serializer.
            request.JsonSerializer = _serializationHandler;
        }

        /// <summary>
        /// Adds custom http headers to the request.
        /// This method simply copies all custom headers to the request. If anything needs to change at a later date before
        /// the request goes through, this method is the place to do it.
        /// </summary>
        /// <param name="request">The RestRequest to add the headers to</param>
        protected void AddHeaders(IRestRequest request)
        {
            // Same as the overload below, with JSON as the Accept type.
            AddHeaders(request, "application/json");
        }

        /// <summary>
        /// Adds custom http headers to the request.
        /// This method simply copies all custom headers to the request. If anything needs to change at a later date before
        /// the request goes through, this method is the place to do it.
        /// </summary>
        /// <param name="request">The RestRequest to add the headers to</param>
        /// <param name="acceptContentType">Accept content type for the Request</param>
        protected void AddHeaders(IRestRequest request, string acceptContentType)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // We want all responses to be returned as JSON
            // This is because we control the deserialization and don't want rest sharp to determine it and get it wrong. 
            request.RequestFormat = DataFormat.Json;

            // A blank Accept value falls back to JSON.
            if (string.IsNullOrWhiteSpace(acceptContentType))
            {
                acceptContentType = "application/json";
            }

            // We set this header before the input headers so we can overwrite it if the caller wants to
            if (!_httpHeaders.ContainsKey("Accept"))
            {
                request.AddHeader("Accept", acceptContentType);
            }

            // Every configured header is copied except the connection-level ones in
            // _protectedHeaders. That list check is case-sensitive, so "connection" in lowercase
            // would still be copied.
            foreach (var header in _httpHeaders.Where(h => !_protectedHeaders.Contains(h.Key)))
            {
                request.AddHeader(header.Key, header.Value);
            }
        }

        /// <summary>
        /// Adds the body argument to the request (when the argument is not null)
        /// </summary>
        /// <typeparam name="T">Type of body argument</typeparam>
        /// <param name="request">The REST request</param>
        /// <param name="value">The argument value, request body</param>
        /// <param name="contentType">Content type of body</param>
        protected static void AddBody<T>(IRestRequest request, T value, string contentType)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A RequestFile is sent as the raw body, using its own content type and bytes, and the
            // contentType argument is ignored.
            var file = value as RequestFile;
            if (file != null)
            {
                var parameter = new Parameter(file.ContentType, file.GetData(), ParameterType.RequestBody, true);
                request.AddParameter(parameter);
                return;
            }

            // ReSharper disable HeuristicUnreachableCode
            if (string.IsNullOrWhiteSpace(contentType))
            {
                contentType = "application/json";
            }

            // Any content type containing "json" is serialized through request.AddBody. Anything
            // else, such as "text/plain", is added as a raw body parameter named after the content
            // type.
            if (contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                request.AddBody(value);
                // RestSharp parameters set the serialization method (at time of serialization)
                // so we need to override it...
                if (contentType != "application/json")
                {
                    SetRequestBodyName(request, contentType);
                }
            }
            else
            {
                // The value is placed as the body as it is, and the parameter name serves as the
                // content type.
                var parameter = new Parameter(contentType, value, ParameterType.RequestBody, true);
                request.AddParameter(parameter);
            }
            // ReSharper restore HeuristicUnreachableCode
        }

        /// <summary>
        /// Adds a path or query string argument to the request (when the argument is not null)
        /// Not CollectionFormat.multi
        /// </summary>
        /// <param name="request">The REST request</param>
        /// <param name="name">The name of URL parameter in the service method</param>
        /// <param name="values">The value of the parameter</param>
        /// <param name="parameterType">Type of the parameter to add</param>
        protected void AddParameter(IRestRequest request, ParameterType parameterType, string name, Array values)
        {
            // Defaults to not required and csv joining.
            AddParameter(request, parameterType, name, values, false, CollectionFormat.csv);
        }

        /// <summary>
        /// Adds a path or query string argument to the request (when the argument is not null)
        /// Not CollectionFormat.multi
        /// </summary>
        /// <param name="request">The REST request</param>
        /// <param name="name">The name of URL parameter in the service method</param>
        /// <param name="values">The value of the parameter</param>
        /// <param name="parameterType">Type of the parameter to add</param>
        /// <param name="format">Format of the array (e.g. csv, ssv, multi)</param>
        protected void AddParameter(IRestRequest request, ParameterType parameterType, string name, Array values, CollectionFormat format)
        {
            AddParameter(request, parameterType, name, values, false, format);
        }

        /// <summary>
        /// Adds a path or query string argument to the request (when the argument is not null)
        /// Not CollectionFormat.multi
        /// </summary>
        /// <param name="request">The REST request</param>
        /// <param name="name">The name of URL parameter in the service method</param>
        /// <param name="values">The value of the parameter</param>
        /// <param name="parameterType">Type of the parameter to add</param>
        /// <param name="required">True if the parameter is required, false otherwise - and if a value is not set then an exception is thrown</param>
        protected void AddParameter(IRestRequest request, ParameterType parameterType, string name, Array values, bool required)
        {
            AddParameter(request, parameterType, name, values, required, CollectionFormat.csv);
        }

        /// <summary>
        /// Adds a query string argument to the request (when the argument is not null)
        /// Not CollectionFormat.multi
        /// </summary>
        /// <param name="request">The REST request</param>
        /// <param name="name">The name of the URL parameter in the service method</param>
        /// <param name="values">The value of the parameter</param>
        /// <param name="parameterType">Type of the parameter to add</param>
        /// <param name="required">True if the parameter is required, false otherwise - and if a value is not set then an exception is thrown</param>
        /// <param name="format">CollectionFormat of argument</param>
        protected static void AddParameter(IRestRequest request, ParameterType parameterType, string name, Array values, bool required, CollectionFormat format)
        {
            // A null array throws even when the parameter is optional. The optional-null skip
            // applies only to single values.
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            switch (format)
            {
                // Multi repeats the name once per element, as in ?id=1&id=2. Only query and form
                // parameters can carry repeated names, so other kinds throw.
                case CollectionFormat.multi:
                    if (parameterType != ParameterType.QueryString && parameterType != ParameterType.GetOrPost)
                    {
                        throw new RestBrokerException(Resources.Error_InvalidUseOfMultiCollectionFormat, name);
                    }

                    foreach (var item in values)
                    {
                        // Each element goes through the single-value path, so a null element is
                        // skipped or, when required, throws.
                        AddParameter(request, parameterType, name, item, required);
                    }
                    break;
                case CollectionFormat.csv:
                    // The other formats join the elements into one value with ToCsvString, using
                    // the separator given: '|' for pipes, a space for ssv and a tab for tsv.
                    AddParameter(request, parameterType, name, values.ToCsvString());
                    break;
                case CollectionFormat.pipes:
                    AddParameter(request, parameterType, name, values.ToCsvString("|"));
                    break;
                case CollectionFormat.ssv:
                    AddParameter(request, parameterType, name, values.ToCsvString(" "));
                    break;
                case CollectionFormat.tsv:
                    AddParameter(request, parameterType, name, values.ToCsvString("\t"));
                    break;
                default:
                    AddParameter(request, parameterType, name, values.ToString());
                    break;
            }
        }

        /// <summary>
        /// Adds a path or query string argument to the request (when the argument is not null)
        /// </summary>
        /// <param name="request">The REST request</param>
        /// <param name="name">The name of the URL parameter in the service method</param>
        /// <param name="value">The value of the parameter</param>
        /// <param name="parameterType">Type of the parameter to add</param>
        protected static void AddParameter(IRestRequest request, ParameterType parameterType, string name, object value)
        {
            AddParameter(request, parameterType, name, value, false);
        }

        /// <summary>
        /// Adds a path or query string argument to the request (when the argument is not null)
        /// </summary>
        /// <param name="request">The REST request</param>
        /// <param name="name">The name of URL parameter in the service method</param>
        /// <param name="value">The value of the parameter</param>
        /// <param name="parameterType">Type of the parameter to add</param>
        /// <param name="required">True if the parameter is required, false otherwise - and if a value is not set then an exception is thrown</param>
        protected static void AddParameter(IRestRequest request, ParameterType parameterType, string name, object value, bool required)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A null optional value adds nothing. A null required value throws RestBrokerException
            // naming the parameter.
            if (value == null)
            {
                if (required)
                {
                    throw new RestBrokerException(Resources.Exception_ParameterIsRequired, name);
                }
                else
                {
                    return;
                }
            }

            var f = value as RequestFile;
            if (f != null)
            {
                // A RequestFile becomes a multipart file upload under this name, whatever the
                // parameter type.
                request.AddFile(name, f.GetData(), f.FileName, f.ContentType);
            }
            else
            {
                SafeAddParameter(request, parameterType, name, value);
            }
        }

        /// <summary>
        /// Checks string values before adding them. A blank name is silently dropped, and
        /// non-string values pass through unchanged.
        /// </summary>
        private static void SafeAddParameter(IRestRequest request, ParameterType parameterType, string name, object value)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            var svalue = value as string;
            if (!string.IsNullOrEmpty(svalue))
            {
                if (parameterType == ParameterType.UrlSegment)
                {
                    // A path segment may not start with '/' or '\' or match
                    // Constants.PathTraversalCharacters, so that the value cannot change which
                    // path is requested.
                    if (svalue[0] == '/' || svalue[0] == '\\' || Constants.PathTraversalCharacters.IsMatch(svalue))
                    {
                        throw new RestBrokerException(Resources.Error_InvalidInputCharacters, name);
                    }
                }
                else if (parameterType == ParameterType.QueryStringWithoutEncode)
                {
                    // Encoding happens here because RestSharp will not encode this parameter type.
                    // For example, "a b~c" becomes "a+b%7ec" and then "a%20b~c".
                    value = HttpUtility.UrlEncode(svalue)
                        .Replace("+", "%20")
                        .Replace("%7e", "~")
                        .Replace("%27", "'");
                }
            }

            request.AddParameter(name, value, parameterType);
        }

        /// <summary>
        /// Sets the HTTP headers to use in API request (these are configured at design time)
        /// </summary>
        /// <param name="httpHeaders"></param>
        // ReSharper disable once InconsistentNaming
        public void SetHttpRequestHeaders(Dictionary<string, string> httpHeaders)
        {
            // The dictionary is stored by reference, so later changes to it affect subsequent
            // requests.
            _httpHeaders = httpHeaders;
        }

        /// <summary>
        /// Gets a list of all http response headers.
        /// </summary>
        /// <returns>A list of all Http Response headers.</returns>
        public IList<Parameter> GetHttpResponseHeaders()
        {
            // This throws NullReferenceException if no ProcessResponse call has set the facade
            // yet.
            return _httpResponse.Headers;
        }

        /// <summary>
        /// Special SSL certificate validation callback that just assumes all certificates are valid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        protected static bool ValidateAllCertificates(object sender,X509Certificate certificate,X509Chain chain,SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Called by methods to handle exceptions. Inner exceptions of AlternateResponse will propagate up.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        protected static Exception HandleException(Exception exception)
        {
            // Returns rather than throws, so callers write throw HandleException(ex). Alternate
            // responses and HttpException keep their identity, and anything else is wrapped with
            // the original as its inner exception.
            if (exception is AlternateResponseException || exception is HttpException)
            {
                return exception;
            }

            return new RestServiceException(Resources.Error_ProblemCallingRestService, exception);
        }
        
        /// <summary>
        /// Per-thread recursion counter used by ExecuteWithRedirects. It is thread-static so
        /// concurrent calls on different threads do not share a count.
        /// </summary>
        private static class SafetyNet
        {
            [ThreadStatic]
            private static int _count;

            public static bool AssertNoMoreThan(int maxCount, Exception exceptionToThrow)
            {
                // Post-increment compares the old value. With a maximum of 5, calls 1 to 6 pass
                // and call 7 throws.
                if (_count++ > maxCount)
                {
                    throw exceptionToThrow;
                }

                return true;
            }

            public static void Reset()
            {
                _count = 0;
            }
        }

        private static void SetRequestBodyName(IRestRequest request, string contentTypeHeader)
        {
            // RestSharp uses a body parameter's name as its content type, so renaming every body
            // parameter changes the Content-Type that is sent.
            foreach (var body in request.Parameters.Where(p => p.Type == ParameterType.RequestBody))
            {
                body.Name = contentTypeHeader;
            }
        }

        /// <summary>
        /// Creates a request file response.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="fallbackFileName"></param>
        /// <returns></returns>
        protected static RequestFile CreateFileResponse(IRestResponse response, string fallbackFileName)
        {
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            var bytes = response.RawBytes;
            // An empty or missing body yields null rather than an empty file.
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            // A file name from Content-Disposition takes precedence over the caller's fallback.
            var fileName = GetResponseFileName(response) ?? fallbackFileName;
            var contentType = GetResponseContentType(response);

            return RequestFile.Create(bytes, fileName, contentType);
        }

        /// <summary>
        /// Reads the file name from Content-Disposition. The encoded filename* form is preferred
        /// over plain filename, and null means the header is absent or neither form gives a
        /// non-blank name.
        /// </summary>
        private static string GetResponseFileName(IRestResponse response)
        {
            var contentDispositionHeader = response.Headers.FirstOrDefault(h => string.Equals(h.Name, "Content-Disposition", StringComparison.OrdinalIgnoreCase))?.Value?.ToString();

            if (string.IsNullOrWhiteSpace(contentDispositionHeader))
            {
                return null;
            }

            // Matches the extended form, where the value follows a charset and two single quotes.
            // For example, "filename*=UTF-8''my%20file.txt" captures "my%20file.txt".
            var starMatch = Regex.Match(contentDispositionHeader,
                "filename\\*\\s*=\\s*[^']*''(?<name>[^;]+)",
                RegexOptions.IgnoreCase);
            if (starMatch.Success)
            {
                var encoded = starMatch.Groups["name"].Value.Trim();
                // The captured text is URL-decoded, so "my%20file.txt" becomes "my file.txt".
                // UrlDecode also turns '+' into a space.
                var decoded = HttpUtility.UrlDecode(encoded.Trim('"'));
                if (!string.IsNullOrWhiteSpace(decoded))
                {
                    return decoded;
                }
            }

            // The plain form stops at a quote or ';'. For example, attachment;
            // filename="report.pdf"; size=10 yields report.pdf.
            var match = Regex.Match(contentDispositionHeader,
                "filename\\s*=\\s*\"?(?<name>[^\";]+)\"?",
                RegexOptions.IgnoreCase);
            if (match.Success)
            {
                var name = match.Groups["name"].Value.Trim().Trim('"');
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
            }

            return null;
        }

        /// <summary>
        /// Drops any parameters after ';'. For example, "text/csv; charset=utf-8" becomes
        /// "text/csv". ContentType is tried before the raw header, and null is returned when
        /// neither has a value.
        /// </summary>
        private static string GetResponseContentType(IRestResponse response)
        {
            if (!string.IsNullOrWhiteSpace(response.ContentType))
            {
                return response.ContentType.Split(';')[0].Trim();
            }

            var contentTypeHeader = response.Headers.FirstOrDefault(h => string.Equals(h.Name, "Content-Type", StringComparison.OrdinalIgnoreCase))?.Value?.ToString();
            return string.IsNullOrWhiteSpace(contentTypeHeader) ? null : contentTypeHeader.Split(';')[0].Trim();
        }
    }
}
