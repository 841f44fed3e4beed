/*
 * Builds on RestSharp's RestClient to prepare requests, send them with redirect and
 * Basic-authentication retry handling, and turn responses into an HttpResponseFacade or an
 * exception. A caller first configures the client with SetHttpRequestHeaders and
 * SetupAuthenticator. Each request is then built through AddHeaders, SetSerializer, AddBody and
 * the AddParameter overloads, sent through ExecuteWithRedirects, and checked by ProcessResponse.
 * ProcessResponse compares a declared entity type name against the expected T and may compile a
 * small in-memory assembly to resolve nullable type names. Status codes registered with
 * AddServiceResponse belong to each instance, while the nullable type cache and the SafetyNet
 * counter are static and shared.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.CSharp;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
    /// <nodoc />
    public class RequestMethodBase : RestClient, IRequestMethods
    {
        /// <summary>
        /// Caller-supplied header map. It stays null until SetHttpRequestHeaders runs, and both
        /// ExecuteWithRedirects and AddHeaders read it, so that call must come first.
        /// </summary>
        private Dictionary<string, string> _httpHeaders;
        /// <summary>
        /// Header names that AddHeaders never copies from _httpHeaders. The match uses
        /// List.Contains, so it is case-sensitive and a key spelled "connection" would still be
        /// copied.
        /// </summary>
        private readonly IList<string> _protectedHeaders = new List<string> { "Transfer-Encoding", "Proxy-Connection", "Expect", "Connection" };
        /// <summary>
        /// Assembly searched by IsExpectedResponseType to find the namespace of an entity type
        /// named in a service response.
        /// </summary>
        private readonly Assembly _assembly;
        /// <summary>
        /// One serializer instance is shared by every request passed to SetSerializer on this
        /// client.
        /// </summary>
        private readonly RestBrokerJsonSerialization _serializationHandler = new RestBrokerJsonSerialization();
        /// <summary>
        /// Static, so resolved types are shared by all instances and threads. Keys are the friendly
        /// name including its trailing '?', and only successful compilations are stored.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> _nullableTypeCache = new ConcurrentDictionary<string, Type>();
        /// <summary>
        /// Replaced by each ProcessResponse call and read by HttpResponse and
        /// GetHttpResponseHeaders; it is null before the first response is processed.
        /// </summary>
        private HttpResponseFacade _httpResponse;
        /// <summary>
        /// Factory invoked only when a 401 carries a Basic challenge; it is null until
        /// SetupAuthenticator has run.
        /// </summary>
        private Func<HttpBasicAuthenticator> _getHttpBasicAuthenticator;

        /// <summary>The name of the method used to set up headers before the request.</summary>
        public const string SetHeadersMethodName = "SetHttpRequestHeaders";

        /// <summary>Holds the service responses from the SmartObjects we are calling.</summary>
        protected readonly IDictionary<int, HttpResponseFacade> _serviceResponses = new Dictionary<int, HttpResponseFacade>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestMethodBase"/> class.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="assembly">The currently executing assembly.</param>
        /// <exception cref="ArgumentNullException">Thrown when mandatory parameters are missing.</exception>
        public RequestMethodBase(string baseUri, Assembly assembly)
            : base(baseUri)
        {
            // The base constructor has already run with baseUri by the time this check throws.
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // ServicePointManager's callback is process-wide. Removing the handler before adding
            // it keeps repeated construction from chaining the same static method many times, and
            // removing a handler that was never added leaves the delegate unchanged.
            if (ServicePointManager.ServerCertificateValidationCallback != null)
            {
                ServicePointManager.ServerCertificateValidationCallback -= ValidateAllCertificates;
            }

            // The handler joins the process-wide validation callback, so it takes part in the
            // check for every HTTPS connection in the AppDomain, not only this client's.
            ServicePointManager.ServerCertificateValidationCallback += ValidateAllCertificates;
            _assembly = assembly;
        }

        /// <summary>Gets the response properties from the HTTP response.</summary>
        public HttpResponseFacade HttpResponse
        {
            get { return _httpResponse; }
        }

        /// <summary>Configures the authenticator to use for the request.</summary>
        /// <param name="credentials">The credentials to use for the authentication.</param>
        /// <param name="getBasicAuthenticator">The authenticator to use for the authentication if Basic authentication fallback is enabled.</param>
        public void SetupAuthenticator(ICredentials credentials, Func<HttpBasicAuthenticator> getBasicAuthenticator)
        {
            // Stored rather than invoked, so the Basic authenticator is built only when
            // ExecuteWithRedirects meets a Basic challenge.
            _getHttpBasicAuthenticator = getBasicAuthenticator;
            // NTLM is the first scheme tried for every request; ExecuteWithRedirects may later
            // replace it on this client with the Basic authenticator.
            Authenticator = new NtlmAuthenticator(credentials);
        }

        /// <summary>
        /// Configures a client side certificate that will be sent with each HTTP request in this session.
        /// </summary>
        /// <param name="certificate">The X.509 certificate to use for the request.</param>
        public void SetupCertificateForRequest(X509Certificate certificate)
        {
            // Replaces any earlier collection, so only the latest certificate is sent.
            ClientCertificates = new X509CertificateCollection { certificate };
        }

        /// <summary>Executes HTTP Request to azure.</summary>
        /// <param name="request">The request.</param>
        /// <returns>The response.</returns>
        protected IRestResponse ExecuteWithRedirects(IRestRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Saved so the finally block can restore it, which keeps the non-GET change below from
            // outliving this call.
            var originalFollowRedirects = FollowRedirects;

            // Empty because only want to redirect 'post' and 'get' requests see http://msdn.microsoft.com/en-us/library/system.net.httpstatuscode(v=vs.110).aspx 
            if (request.Method != Method.GET)
            {
                // With automatic following off, RestSharp returns a 3xx for POST, PUT, DELETE and
                // other methods to the switch below, which re-sends it itself; GET redirects are
                // left to RestSharp.
                FollowRedirects = false;
            }

            // Copies the client timeout onto the request, including each request rebuilt for a
            // redirect.
            request.Timeout = Timeout;

            string contentType;
            // A Content-Type in the configured headers renames every body parameter, so RestSharp
            // sends the body with that type.
            if (_httpHeaders.TryGetValue("Content-Type", out contentType))
            {
                SetRequestBodyName(request, contentType);
            }

            // Everything after this point sits inside try, so FollowRedirects and the counter are
            // restored however the call ends.
            try
            {
                // Make request using default http method
                var response = Execute(request);
                switch (response.StatusCode)
                {
                    // Temporarily Moved 302
                    case HttpStatusCode.MultipleChoices:
                    case HttpStatusCode.MovedPermanently:
                    case HttpStatusCode.Found:
                    case HttpStatusCode.SeeOther:
                    case HttpStatusCode.UseProxy:
                    case HttpStatusCode.TemporaryRedirect:
                        // The thread-static counter grows by one per redirect along the recursive
                        // chain and is reset only as the innermost call unwinds. Up to six
                        // redirects are followed, and the seventh throws.
                        SafetyNet.AssertNoMoreThan(
                            5,
                            new RestServiceException(Resources.Error_ProblemCallingRestService));
                        // Builds the follow-up request and also moves the client's BaseUrl to the
                        // redirect's host.
                        var newRequest = RePostRequestToNewLocation(request, response);
                        // Recursion ends at the first status that is not a redirect, or when
                        // SafetyNet throws.
                        return ExecuteWithRedirects(newRequest);
                    case HttpStatusCode.Unauthorized:
                        // Only allow 5 redirects and get out if we get into a state that requires awefully amount of auth challenge / response
                        SafetyNet.AssertNoMoreThan(
                            5,
                            new RestServiceException(Resources.Exception_CannotAuthenticateToService));

                        // Only the challenge header says whether Basic is offered. A 401 without
                        // one, or with another scheme, is returned to the caller unchanged.
                        var authHeader = response.Headers.FirstOrDefault(h => h.Name.Equals(
                        "WWW-Authenticate",
                        StringComparison.OrdinalIgnoreCase));

                        if (authHeader is null)
                        {
                            return response;
                        }

                        // The null-conditional makes this a bool?, and a null header value counts
                        // as not Basic. For example, "Basic realm=x" gives true and "NTLM" gives
                        // false.
                        var isBasicAuth = authHeader.Value?.ToString()
                            .StartsWith("Basic ", StringComparison.OrdinalIgnoreCase);

                        if (!isBasicAuth.HasValue || !isBasicAuth.Value)
                        {
                            return response;
                        }

                        // Requires SetupAuthenticator to have supplied the factory beforehand.
                        var basicAuthenticator = _getHttpBasicAuthenticator();
                        // The new authenticator stays on the client, so later requests through
                        // this instance also use Basic instead of NTLM.
                        Authenticator = basicAuthenticator;
                        // Retried once with Execute rather than recursively, so a second 401 goes
                        // back to the caller as is.
                        return Execute(request);
                    default:
                        // If no redirect, reset the Safety net so it doesn't allow 5 redirects for the whole process.
                        SafetyNet.Reset();
                        return response;
                }
            }
            finally
            {
                // Runs after returns and exceptions alike, at each level of a redirect chain.
                FollowRedirects = originalFollowRedirects;
                SafetyNet.Reset();
            }
        }

        /// <summary>Repost a request to new location</summary>
        /// <param name="originalRequest">The request.</param>
        /// <param name="response">The response.</param>
        /// <returns>The new request.</returns>
        internal IRestRequest RePostRequestToNewLocation(IRestRequest originalRequest, IRestResponse response)
        {
            // Header names are compared case-insensitively.
            var locationHeader = response.Headers.FirstOrDefault(h => string.Equals(h.Name, "Location", StringComparison.OrdinalIgnoreCase));

            // A missing header or a null value ends the redirect with a RestServiceException.
            if (locationHeader?.Value == null)
            {
                throw new RestServiceException(Resources.Exception_RedirectMissingLocation);
            }

            // Resolving against the full URI of the original request lets a relative Location
            // work. A request to /api/items answered with Location "/v2/items?x=1" becomes
            // /v2/items?x=1 on the same host, while an absolute Location replaces both host and
            // path.
            var newLocation = new Uri(BuildUri(originalRequest), locationHeader.Value.ToString());
            // A 303 See Other always becomes GET. Every other redirect status keeps the original
            // method, so a redirected POST stays a POST with its body.
            var newRequest = new RestRequest(newLocation.PathAndQuery, response.StatusCode == HttpStatusCode.SeeOther ? Method.GET : originalRequest.Method)
            {
                RequestFormat = originalRequest.RequestFormat,
            };

            // Parameters include the body, headers and query values, so the new request carries
            // all of them.
            foreach (var parameter in originalRequest.Parameters)
            {
                newRequest.AddParameter(parameter);
            }

            // GetLeftPart(Authority) keeps only scheme, host and port, so the path stays in the
            // request resource. The client's BaseUrl then points at the redirect's host for later
            // requests as well.
            var newBaseUri = newLocation.GetLeftPart(UriPartial.Authority);
            BaseUrl = new Uri(newBaseUri);

            return newRequest;
        }

        /// <summary>Add possible response code with default alternate description</summary>
        /// <param name="code">Status code</param>
        /// <param name="description">Alternate description</param>
        protected void AddServiceResponse(int code, string description)
        {
            // An empty entity type makes ProcessResponse<T> skip the entity check for this code
            // and go straight to ValidateDefault.
            AddServiceResponse(code, description, string.Empty);
        }

        /// <summary>Add possible response code with alternate described type</summary>
        /// <param name="code">Status code</param>
        /// <param name="description">Alternate description</param>
        /// <param name="entityType">Described type in the response</param>
        protected void AddServiceResponse(int code, string description, string entityType)
        {
            // Dictionary.Add throws ArgumentException if the same status code is registered twice.
            _serviceResponses.Add(code, new HttpResponseFacade
            {
                StatusCode = code,
                Message = description,
                EntityType = entityType,
            });
        }

        /// <summary>Process the response.</summary>
        /// <typeparam name="T">The response type</typeparam>
        /// <param name="response">The response.</param>
        /// <remarks>This will throw exceptions when certain exceptional circumstances are met</remarks>
        protected void ProcessResponse<T>(IRestResponse response)
        {
            if (response == null)
            {
                throw new RestServiceException(Resources.Exception_ServiceReturnedNull);
            }

            // Replaces the facade from any earlier call; it is built from the response together
            // with the codes registered through AddServiceResponse.
            _httpResponse = HttpResponseFacade.Create(response, _serviceResponses);

            // Should ideally have succeed code, but there is some specific non-succeed codes
            // that some smartobjects might return with valid object (set _httpResponse.Message accordingly
            // in generator for these then catch and look at that message (and contentType?) to determine
            // what the smartobject should do)
            if (!string.IsNullOrWhiteSpace(_httpResponse.EntityType))
            {
                // An entity type that names T marks this status as an expected alternate result,
                // so the method returns without running ValidateDefault.
                if (IsExpectedResponseType<T>(_httpResponse.EntityType))
                {
                    return;
                }

                // Always make sure to set the message for any specific response
                if (!_httpResponse.IsDefault || string.IsNullOrWhiteSpace(_httpResponse.Message))
                {
                    // A non-default facade, or one without a message, takes the raw response body
                    // as its message so the caller sees what the service sent.
                    _httpResponse.Message = response.Content;
                }

                // HandleException passes this exception through without wrapping it.
                throw new AlternateResponseException(_httpResponse);
            }

            // Reached only when no entity type is declared for the status.
            response.ValidateDefault(_httpResponse);
        }

        /// <summary>
        /// Decides whether an entity type name declared for a status refers to T. It builds the
        /// name the runtime would report and compares it with typeof(T).FullName.
        /// </summary>
        private bool IsExpectedResponseType<T>(string entityType)
        {
            // get only generated classes
            var typeInfoEnumerable = _assembly.DefinedTypes.Where(t => !t.IsSubclassOf(typeof(IRequestMethods)));
            // The namespace comes from the first assembly type whose name occurs anywhere in
            // entityType, and is "System" otherwise. For example, "Pet" with a type Pet in
            // namespace N gives "N", while "String" with no match gives "System".
            var customNamespace = typeInfoEnumerable.Any(t => entityType.Contains(t.Name))
                                      ? typeInfoEnumerable.First(t => entityType.Contains(t.Name)).Namespace
                                      : "System";

            if (entityType.Contains("<"))
            {
                // A one-argument generic name is rewritten into runtime form: with namespace N,
                // "List<Pet>" becomes "List`1[[N.Pet".
                var innerEntityType = entityType
                    .Replace("<", "`1[[" + customNamespace + ".")
                    .TrimEnd('>');
                // The trailing comma requires the inner name to end there, so List`1[[N.Pet, ...]]
                // matches while List`1[[N.PetOwner, ...]] does not. Case is ignored.
                return typeof(T).FullName.IndexOf(innerEntityType + ",", StringComparison.OrdinalIgnoreCase) >= 0;
            }

            // Handle nullable types
            if (entityType.EndsWith("?"))
            {
                Type resultType;
                // Names such as "int?" go through TryGetNullableType and must resolve to exactly
                // T.
                return TryGetNullableType(entityType, out resultType) && typeof(T) == resultType;
            }

            // Plain names must equal FullName apart from case; for example, "string" matches
            // System.String and "Pet" matches N.Pet.
            return typeof(T).FullName.Equals(customNamespace + "." + entityType, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get the type representation of a friendly generic type name
        /// </summary>
        /// <param name="friendlyName">The source string</param>
        /// <param name="resultType">The output result</param>
        /// <returns>Returns true if type found; otherwise false</returns>
        /// <remarks>
        /// This is meant to be used for generic types (or classes in general) that exist in a namespace other than System.
        /// </remarks>
        private static bool TryGetNullableType(string friendlyName, out Type resultType)
        {
            // Setup to return false by default.
            resultType = null;

            // Drops the trailing '?', so "System.Int32?" becomes "System.Int32". Callers pass only
            // names ending in '?'.
            var baseName = friendlyName.Substring(0, friendlyName.Length - 1);

            // Check if we have a predefined type, which means it is in System
            if (Constants.FriendlyTypes.TryGetValue(baseName.Replace("System.", ""), out resultType))
            {
                // Wraps the type found, so a FriendlyTypes hit yields the Nullable form of that
                // type; this path skips both the cache and compilation.
                resultType = typeof(Nullable<>).MakeGenericType(resultType);
                return true;
            }

            // Cache hits avoid recompiling. Failed names are never stored, so they are compiled
            // again on every call.
            if (_nullableTypeCache.TryGetValue(friendlyName, out resultType))
            {
                return true;
            }

            // check all assemblies that have been loaded
            var referencedAssemblies = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetModules().Select(m => m.FullyQualifiedName).Where(n => !n.Contains("<"))).ToArray();
            // A fresh name per call keeps the generated assemblies and temporary AppDomains from
            // clashing.
            var outputName = "temp" + Guid.NewGuid().ToString().Replace("-", string.Empty); // assembly name cannot have dashes

            // The friendly name is spliced into C# source, so these characters are removed first.
            // The '?' survives, so typeof(Name?) compiles to the Nullable form.
            var regex = new Regex(@"[“)(;\r\n]"); // We know we need to remove the closing ']', but this is just in case

            CompilerResults cr;
            using (var cSharpCodeProvider = new CSharpCodeProvider())
            {
                // at this point, false error should not happen because it already came from the error
                // note: we are not using the .Compile(string) that specfies there are no reference assemblies, because we do we
                cr = cSharpCodeProvider.CompileAssemblyFromSource(
                    new CompilerParameters(referencedAssemblies, outputName + ".dll", false)
                    {
                        GenerateExecutable = false,
                        GenerateInMemory = true,
                        TreatWarningsAsErrors = false,
                        CompilerOptions = "/optimize",
                        IncludeDebugInformation = false,
                    },
                    // Note: this call really does only compile the type located between the 'typeof()' declaration.  The using statement is required 
                    // because we call 'typeof()' with the full namespace in the case that there was more than one namespace reachable through the using statements
                    @"using System;
                public static class TypeInfo {
                    public static System.Type GetEmbeddedType() {
                                return typeof(" + regex.Replace(friendlyName, string.Empty) + @");
                    }
                }");
            }

            // if an error occurs, there is no type to find. return false.
            if (cr.Errors.HasErrors)
            {
                // Compile errors mean the name does not resolve against the loaded modules;
                // resultType stays null.
                return false;
            }

            // create new domain & assembly so that the assembly can be unloaded after were done.
            var temporaryAppDomain = AppDomain.CreateDomain(outputName);
            try
            {
                // Loads the compiled assembly by its name into the temporary domain.
                var assembly = temporaryAppDomain.Load(cr.CompiledAssembly.GetName());
                // The generated assembly holds only the TypeInfo class, so its first defined type
                // is used, and its static method returns the Type that typeof produced.
                resultType = assembly.DefinedTypes.First().GetMethod("GetEmbeddedType").Invoke(
                    null,
                    BindingFlags.Static,
                    null,
                    null,
                    null) as Type;
                // Indexer assignment, so two threads compiling the same name at once simply store
                // their results in turn.
                _nullableTypeCache[friendlyName] = resultType;
                return true;
            }
            finally
            {
                // Runs on success and when load or invoke throws.
                AppDomain.Unload(temporaryAppDomain);
            }
        }

        /// <summary>Process the response.</summary>
        /// <param name="response">The response.</param>
        /// <remarks>This will throw exceptions when certain exceptional circumstances are met</remarks>
        protected void ProcessResponse(IRestResponse response)
        {
            if (response == null)
            {
                throw new RestServiceException(Resources.Exception_ServiceReturnedNull);
            }

            // Unlike ProcessResponse<T>, no entity type check is done, so registered alternate
            // types never end the call early.
            _httpResponse = HttpResponseFacade.Create(response, _serviceResponses);
            response.ValidateDefault(_httpResponse);
        }

        /// <summary>
        /// Sets up the the JSON serializer to be deserialize using .NET
        /// </summary>
        /// <param name="request">The request.</param>
        /// <exception cref="ArgumentException">Thrown when missing the request parameter.</exception>
        protected void SetSerializer(IRestRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // creates a .NET serialization for the request, plus we can use XML attributes to further refine the serialization.
            request.JsonSerializer = _serializationHandler;
        }

        /// <summary>
        /// Adds the defined headers (plus default headers) to the request.
        /// </summary>
        /// <param name="request">The request.</param>
        protected void AddHeaders(IRestRequest request)
        {
            AddHeaders(request, "application/json");
        }

        /// <summary>
        /// Adds the defined headers (plus default headers) to the request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="acceptContentType">The accepted content type (json).</param>
        protected void AddHeaders(IRestRequest request, string acceptContentType)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Set accept value to json
            if (string.IsNullOrWhiteSpace(acceptContentType))
            {
                // Null, empty or whitespace falls back to JSON.
                acceptContentType = "application/json";
            }

            // always request JSON because we don't know what the service will respond with (in spite of the body content)
            // this is overridden in only 1 instance, if the service requests content to be resubmitted as form.
            request.RequestFormat = DataFormat.Json;
            // Uses the comparer of the caller's dictionary, so whether a lower-case "accept" key
            // counts as present depends on how that dictionary was created.
            if (!_httpHeaders.ContainsKey("Accept"))
            {
                request.AddHeader("Accept", acceptContentType);
            }

            // A caller-supplied Accept is added here instead. Protected names are skipped, and the
            // remaining headers are added in dictionary order.
            foreach (var header in _httpHeaders.Where(h => !_protectedHeaders.Contains(h.Key)))
            {
                request.AddHeader(header.Key, header.Value);
            }
        }

        /// <summary>
        /// Add the body of the request parameter.
        /// </summary>
        /// <param name="request">The reqeust to add the body to</param>
        /// <param name="value">The value of the body parameter</param>
        protected static void AddBody<T>(IRestRequest request, T value, string contentType)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (string.IsNullOrWhiteSpace(contentType))
            {
                contentType = "application/json";
            }

            // we don't care if the content type is specified, as long as its JSON.
            if (contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Serializes with the request's JsonSerializer, which SetSerializer assigns.
                request.AddBody(value);
                // The comparison is exact and case-sensitive, so "application/vnd.api+json" or
                // "application/json; charset=utf-8" renames the body parameter to that type. Plain
                // "application/json" keeps RestSharp's default.
                if (contentType != "application/json")
                {
                    SetRequestBodyName(request, contentType);
                }
            }
            else
            {
                // For types that are not JSON, the value is sent without serialization, and the
                // parameter's name carries the content type.
                var parameter = new Parameter(contentType, value, ParameterType.RequestBody);
                request.AddParameter(parameter);
            }
        }

        /// <summary>
        /// Adds a parameter based on the type
        /// </summary>
        /// <param name="request">The request object to put the parameter in.</param>
        /// <param name="parameterType">The type of parameter that determines where it is added in the request.</param>
        /// <param name="name">The value of the <paramref name="name"/> variable.</param>
        /// <param name="values">The variable to check.</param>
        /// <param name="required">Set to true if the api says this parameter is required. The exception will only be thrown in this case.</param>
        protected void AddParameter(IRestRequest request, ParameterType parameterType, string name, Array values, bool required)
        {
            // Keeps the required flag and uses the csv format.
            AddParameter(request, parameterType, name, values, required, CollectionFormat.csv);
        }

        /// <summary>
        /// Adds a parameter based on the type
        /// </summary>
        /// <param name="request">The request object to put the parameter in.</param>
        /// <param name="parameterType">The type of parameter that determines where it is added in the request.</param>
        /// <param name="name">The value of the <paramref name="name"/> variable.</param>
        /// <param name="values">The variable to check.</param>
        protected void AddParameter(IRestRequest request, ParameterType parameterType, string name, Array values)
        {
            AddParameter(request, parameterType, name, values, false, CollectionFormat.csv);
        }

        /// <summary>
        /// Adds a parameter based on the type
        /// </summary>
        /// <param name="request">The request object to put the parameter in.</param>
        /// <param name="parameterType">The type of parameter that determines where it is added in the request.</param>
        /// <param name="name">The value of the <paramref name="name"/> variable.</param>
        /// <param name="values">The variable to check.</param>
        /// <param name="format">An enum to determines the format to convert the <paramref name="values"/> variables to inside the parameter.</param>
        protected void AddParameter(IRestRequest request, ParameterType parameterType, string name, Array values, CollectionFormat format)
        {
            AddParameter(request, parameterType, name, values, false, format);
        }

        /// <summary>
        /// Adds a parameter based on the type
        /// </summary>
        /// <param name="request">The request object to put the parameter in.</param>
        /// <param name="parameterType">The type of parameter that determines where it is added in the request.</param>
        /// <param name="name">The value of the <paramref name="name"/> variable.</param>
        /// <param name="values">The variable to check.</param>
        /// <param name="required">Set to true if the api says this parameter is required. The exception will only be thrown in this case.</param>
        /// <param name="format">An enum to determines the format to convert the <paramref name="values"/> variables to inside the parameter.</param>
        /// <exception cref="RestBrokerException">Thrown when the parameter is required but is null.</exception>
        protected static void AddParameter(IRestRequest request, ParameterType parameterType, string name, Array values, bool required, CollectionFormat format)
        {
            // A null array throws even when the parameter is optional, unlike the single-value
            // overloads, which drop null.
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            switch (format)
            {
                case CollectionFormat.multi:
                    // Repeating one name works only in a query string or a form, so multi is
                    // refused for headers, URL segments and bodies.
                    if (parameterType != ParameterType.QueryString && parameterType != ParameterType.GetOrPost)
                    {
                        throw new RestBrokerException(Resources.Error_InvalidUseOfMultiCollectionFormat, name);
                    }

                    foreach (var value in values)
                    {
                        // Each element becomes its own parameter with the same name, so ids {1, 2}
                        // gives ids=1 and ids=2. Null elements are dropped unless required.
                        AddParameter(request, parameterType, name, value, required);
                    }

                    break;
                case CollectionFormat.csv:
                    // The joined formats go through the four-argument overload, which passes
                    // required as false, so the required flag takes effect only for multi.
                    AddParameter(request, parameterType, name, values.ToCsvString());
                    break;
                case CollectionFormat.pipes:
                    // Same path as csv with "|" as the separator; ssv and tsv below use a space
                    // and a tab.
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
        /// Adds a parameter based on the type
        /// </summary>
        /// <param name="request">The request object to put the parameter in.</param>
        /// <param name="parameterType">The type of parameter that determines where it is added in the request.</param>
        /// <param name="name">The value of the <paramref name="name"/> variable.</param>
        /// <param name="value">The variable to check.</param>
        protected static void AddParameter(IRestRequest request, ParameterType parameterType, string name, object value)
        {
            // Optional by default, so a null value leaves the parameter out.
            AddParameter(request, parameterType, name, value, required: false);
        }

        /// <summary>
        /// Adds a parameter based on the type
        /// </summary>
        /// <param name="request">The request object to put the parameter in.</param>
        /// <param name="parameterType">The type of parameter that determines where it is added in the request.</param>
        /// <param name="name">The value of the <paramref name="name"/> variable.</param>
        /// <param name="value">The variable to check.</param>
        /// <param name="required">Set to true if the api says this parameter is required. The exception will only be thrown in this case.</param>
        /// <exception cref="RestBrokerException">Thrown when the parameter is required but is null.</exception>
        protected static void AddParameter(IRestRequest request, ParameterType parameterType, string name, object value, bool required)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (value == null)
            {
                if (!required)
                {
                    // An optional null value is dropped silently, leaving the parameter out of the
                    // request.
                    return;
                }

                throw new RestBrokerException(Resources.Exception_ParameterIsRequired, name);
            }

            if (value is RequestFile file)
            {
                // RequestFile values become file uploads under the parameter name and bypass the
                // checks in SafeAddParameter.
                request.AddFile(name, file.GetData(), file.FileName, file.ContentType);
                return;
            }

            SafeAddParameter(request, parameterType, name, value);
        }

        /// <summary>
        /// Adds a parameter based on the type 
        /// 
        /// SECURITY NOTE: This method is checking the parameter to ensure no path traversal characters are present
        /// </summary>
        /// <param name="request">The request object to put the parameter in.</param>
        /// <param name="parameterType">The type of parameter that determines where it is added in the request.</param>
        /// <param name="name">The value of the <paramref name="name"/> variable.</param>
        /// <param name="value">The variable to check.</param>
        /// <exception cref="RestBrokerException">Thrown when a path traversal character is detected.</exception>
        private static void SafeAddParameter(IRestRequest request, ParameterType parameterType, string name, object value)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // A blank name drops the parameter without error.
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            else if (value is string stringValue && !string.IsNullOrEmpty(stringValue))
            {
                // The checks apply only to non-empty strings; other value types and empty strings
                // are added unchanged.
                if (parameterType == ParameterType.UrlSegment)
                {
                    // A leading slash or backslash, or a match of
                    // Constants.PathTraversalCharacters, is refused before the value is
                    // substituted into the resource path.
                    if (stringValue[0] == '/' || stringValue[0] == '\\' || Constants.PathTraversalCharacters.IsMatch(stringValue))
                    {
                        throw new RestBrokerException(Resources.Error_InvalidInputCharacters, name);
                    }
                }
                else if (parameterType == ParameterType.QueryStringWithoutEncode)
                {
                    // see http://msdn.microsoft.com/en-us/library/bb675553.aspx -> Character Set for Encoding -> 'High-ASCII' & 'Low-ASCII'
                    // Modified for better URL compatibility, alternates: Uri.EscapeDataString(value) or HttpUtility.UrlEncode(value)
                    value = HttpUtility.UrlEncode(stringValue)
                        .Replace("+", "%20")
                        .Replace("%7e", "~")
                        .Replace("%27", "'");
                }
            }

            // QueryStringWithoutEncode values are not encoded by RestSharp, so they were encoded
            // above. For example, "a b~c" becomes "a+b%7ec" from UrlEncode and then "a%20b~c".
            request.AddParameter(name, value, parameterType);
        }

        /// <summary>Sets the HTTP request headers.</summary>
        /// <param name="httpHeaders">The HTTP request headers.</param>
        public void SetHttpRequestHeaders(Dictionary<string, string> httpHeaders)
        {
            // Keeps the caller's dictionary by reference, so later changes to it show up in the
            // next AddHeaders or ExecuteWithRedirects call.
            _httpHeaders = httpHeaders;
        }

        /// <summary>Gets the HTTP response headers.</summary>
        /// <returns>The list of HTTP headers.</returns>
        public IList<Parameter> GetHttpResponseHeaders()
        {
            // Needs a processed response first, because _httpResponse is null before then.
            return _httpResponse.Headers;
        }

        /// <summary>
        /// Validates the server certificate presented for a request.
        /// The value in the signature will be one of the following values as described by Microsoft:
        /// - If no certificate was supplied, this is set to SslPolicyErrors.None.
        /// - See http://msdn.microsoft.com/library/system.net.servicepoint.certificatepolicy for additional information. 
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="certificate">Unused.</param>
        /// <param name="chain">Unused.</param>
        /// <param name="sslPolicyErrors">The errors found while validating the certificate.</param>
        /// <returns>True when the certificate passed validation; otherwise false.</returns>
        /// see http://msdn.microsoft.com/library/system.net.servicepoint.certificatepolicy
        protected static bool ValidateAllCertificates(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when no SslPolicyErrors flag is set; a chain error, name
            // mismatch or missing certificate each reject it.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>Handles the exception.</summary>
        /// <param name="exception">The exception.</param>
        /// <returns>Exception unless it is RestBrokerException</returns>
        protected static Exception HandleException(Exception exception)
        {
            // Pass along the exceptions without altering them, they have already been prepared using ServicesCommon~ServiceCallFailedException
            if (exception is AlternateResponseException || exception is HttpException)
            {
                // Returned rather than thrown, so the caller decides where to throw.
                return exception;
            }

            // Other exceptions need to be wrapped in a RestServiceException
            return new RestServiceException(Resources.Error_ProblemCallingRestService, exception);
        }

        /// <summary>
        /// Loops through each parameter and checks if it matches the
        /// ParameterType expected
        /// </summary>
        /// <param name="request">The request to check</param>
        /// <param name="contentTypeHeader">
        /// The value of the content type header
        /// </param>
        private static void SetRequestBodyName(IRestRequest request, string contentTypeHeader)
        {
            // RestSharp reads a body parameter's name as its content type, so renaming every body
            // parameter sends them all with the configured Content-Type.
            foreach (var param in request.Parameters.Where(p => p.Type == ParameterType.RequestBody))
            {
                param.Name = contentTypeHeader;
            }
        }

        /// <summary>
        /// Per-thread counter that bounds the redirect and authentication loops in
        /// ExecuteWithRedirects.
        /// </summary>
        private static class SafetyNet
        {
            /// <summary>
            /// ThreadStatic gives each thread its own count, shared by every instance on that
            /// thread, starting at zero.
            /// </summary>
            [ThreadStatic]
            private static int _count;

            public static bool AssertNoMoreThan(int maxCount, Exception exceptionToThrow)
            {
                // Post-increment compares the old value. With maxCount 5, calls return while the
                // count was 0 through 5, and the seventh call throws.
                if (_count++ > maxCount)
                {
                    throw exceptionToThrow;
                }

                // Always returns true; failure is reported only by throwing.
                return true;
            }

            public static void Reset()
            {
                _count = 0;
            }
        }
    }
}
