/*
 * Turns a parsed Swagger v2 or OpenAPI v3 descriptor into a base URI and a pull-style sequence of
 * endpoints and their HTTP methods. The constructor tells the versions apart by type tests. It
 * then builds an enumerator over the paths and a SwaggerMethodBuilder with that version's name
 * map, and resolves BaseUri from the host or the server list. Callers call TryGetNextEndpoint and
 * then call TryGetNextMethod until it returns false. The two calls share _currentEndpoint and
 * _actionsEnumerator, so methods are read for the endpoint most recently returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Method = RestSharp.Method;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
	/// <summary>
	///   Endpoints builder implementation for Swagger generator.
	/// </summary>
	public class SwaggerEndpointsFactory : IEndpointsFactory
	{
		/// <summary>
		/// Built once in the constructor; turns each verb and operation pair into a MethodFacade
		/// for the current path.
		/// </summary>
		private readonly SwaggerMethodBuilder _methodBuilder;

		#region Private members

		/// <summary>
		/// Set by TryGetNextEndpoint; its key becomes the path handed to every MethodFacade created
		/// afterwards.
		/// </summary>
		private KeyValuePair<string, ISwaggerPathItem> _currentEndpoint;
		/// <summary>
		/// Replaced only when the endpoint just read has at least one supported action.
		/// </summary>
		private IEnumerator<KeyValuePair<Method, SwaggerBaseOperation>> _actionsEnumerator;

		/// <summary>
		/// Stays null when the descriptor is neither version or has no Paths, so TryGetNextEndpoint
		/// returns false at once.
		/// </summary>
		private readonly IEnumerator<KeyValuePair<string, ISwaggerPathItem>> _endpointsEnumerator;
		#endregion

		/// <summary>
		///   Initializes the <see cref="SwaggerEndpointsFactory" /> class.
		/// </summary>
		/// <param name="descriptor"></param>
		/// <param name="assemblyName"></param>
		/// <exception cref="ArgumentNullException"></exception>
		public SwaggerEndpointsFactory(ISwaggerDescriptor descriptor, string assemblyName)
			: this(
				  descriptor,
				  assemblyName,
				  null)
		{ }

		/// <summary>
		///   Initializes the <see cref="SwaggerEndpointsFactory" /> class.
		/// </summary>
		/// <param name="descriptor"></param>
		/// <param name="assemblyName"></param>
		/// <param name="serviceConfig"></param>
		/// <exception cref="ArgumentNullException"></exception>
		public SwaggerEndpointsFactory(ISwaggerDescriptor descriptor, string assemblyName, ServiceConfiguration serviceConfig)
			{
				if (descriptor == null)
					throw new ArgumentNullException(nameof(descriptor));

				IReadOnlyDictionary<SwaggerSchema, string> nameMap = null;


				// A descriptor of neither type leaves nameMap null, and the URL resolution below
				// then throws InvalidOperationException.
				var swaggerDescriptor = descriptor as SwaggerDescriptor; //will either store Swagger V2 or null
				var swaggerDescriptorV3 = descriptor as SwaggerDescriptorV3; //will either store Swagger V3 or null

				
				if (swaggerDescriptor != null) {
					nameMap = SwaggerDescriptor.GetNameMap();
					if (swaggerDescriptor.Paths != null)
						_endpointsEnumerator = swaggerDescriptor.Paths.Select(kvp => new KeyValuePair<string, ISwaggerPathItem>(kvp.Key, kvp.Value)).GetEnumerator();
				} else if (swaggerDescriptorV3 != null) {
					nameMap = SwaggerDescriptorV3.GetNameMap();
					if (swaggerDescriptorV3.Paths != null)
						_endpointsEnumerator = swaggerDescriptorV3.Paths.Select(kvp => new KeyValuePair<string, ISwaggerPathItem>(kvp.Key, kvp.Value)).GetEnumerator();
				}
	
				_methodBuilder = new SwaggerMethodBuilder(nameMap, serviceConfig);

				//handle relative paths for V2 and V3
				//REF: https://stackoverflow.com/questions/16100/how-should-i-convert-a-relative-uri-to-an-absolute-uri-in-an-asp-net-application		
				//REF: https://stackoverflow.com/questions/35503029/how-to-extract-server-url-from-a-relative-url-definition
				UriBuilder urlBase = null;	


				if (swaggerDescriptor != null) {
					if (null == swaggerDescriptor.Host)
						throw new ArgumentNullException(nameof(swaggerDescriptor.Host));
					// Prefers https when the list contains it in any letter case, and uses the
					// stored spelling. An empty or null list, or one without https, gives "http".
					var scheme = swaggerDescriptor.SupportedUrlSchemes?.Count > 0
						? swaggerDescriptor.SupportedUrlSchemes.FirstOrDefault(s => s.Equals("https", StringComparison.OrdinalIgnoreCase)) ?? "http"
						: "http";
					
					// A host such as "name:8443" is split into host "name" and port 8443. A
					// non-numeric port throws UriFormatException.
					var hasPort = swaggerDescriptor.Host.Contains(Constants.UriPortSeparator);
					urlBase = new UriBuilder() {
						Host = hasPort
							? swaggerDescriptor.Host.LeftOf(Constants.UriPortSeparator)
							: swaggerDescriptor.Host,
						Path = swaggerDescriptor.BasePath ?? string.Empty,
						Scheme = scheme
					};
					if (hasPort) {
						if (int.TryParse(swaggerDescriptor.Host.RightOf(Constants.UriPortSeparator), out var port) == false)
							throw new UriFormatException(Resources.Exception_InvalidHostPort);
						urlBase.Port = port;
					}
				} else if (swaggerDescriptorV3 != null && swaggerDescriptorV3.Servers != null && swaggerDescriptorV3.Servers.Count > 0) {
					try {
						// Only the first server is used. If UriBuilder rejects its URL, for
						// example a relative one, the configured service URL is used instead, with
						// double quotes trimmed and the server URL as its path.
						urlBase = new UriBuilder(swaggerDescriptorV3.Servers[0].Url);
					} catch { //if invalid URL, see if we can construct against the Workflow Endpoint
						if (serviceConfig[Resources.Config_ServiceUrl] == null) {
							throw new InvalidOperationException("Service URL Not Defined");
						} else {
							urlBase = new UriBuilder(serviceConfig[Resources.Config_ServiceUrl].ToString().Trim('"')) { Path = swaggerDescriptorV3.Servers[0].Url };
						}
					}
				} else {
					// Reached for a v3 descriptor without servers and for a descriptor of neither
					// version.
					throw new InvalidOperationException("Servers property is missing or invalid.");
				}
				
				if (urlBase == null)
					throw new InvalidOperationException("UriBuilder not properly initialized.");
				
				// Resolved once here; every endpoint and method produced later is relative to this
				// URI.
				BaseUri = urlBase.Uri;
		}
		

		public Uri BaseUri { get; }
		
		/// <see cref="IEndpointsFactory" />
		public bool TryGetNextEndpoint(out EndpointFacade endpoint)
		{
			endpoint = null;

			// Returns false both when there are no paths and when every path has been read.
			if (_endpointsEnumerator == null || !_endpointsEnumerator.MoveNext())
				return false;

			_currentEndpoint = _endpointsEnumerator.Current;
			// A null key or path item ends enumeration with false, even if more paths follow it.
			if (_currentEndpoint.Key == null || _currentEndpoint.Value == null)
				return false;

			IDictionary<Method, SwaggerBaseOperation> actions = null;
			var pathItem2 = _currentEndpoint.Value as SwaggerPathItem;
			var pathItem3 = _currentEndpoint.Value as SwaggerPathItemV3;

			// Either collector returns a dictionary, possibly empty. A path item of any other type
			// leaves actions null, so HasActions is false.
			if (pathItem2 != null) {
				actions = GetSupportedActions(pathItem2);
			} else if (pathItem3 != null) {
				actions = GetSupportedActionsV3(pathItem3);
			}


			endpoint = new EndpointFacade
			{
				Path = _currentEndpoint.Key,
				HasActions = actions != null && actions.Count > 0
			};

			// When HasActions is false, _actionsEnumerator is left as it was.
			if (endpoint.HasActions)
				_actionsEnumerator = actions.GetEnumerator();

			return true;
		}

		/// <see cref="IEndpointsFactory" />
		public bool TryGetNextMethod(out MethodFacade method)
		{
			method = null;

			// Returns false before any endpoint with actions has been read, when the actions are
			// exhausted, or on a null operation.
			if (_actionsEnumerator == null || !_actionsEnumerator.MoveNext()
				|| _actionsEnumerator.Current.Value == null)
				return false;

			// The current action pair and the current endpoint's path are passed on.
			method = _methodBuilder.CreateMethodFacade(_actionsEnumerator.Current, _currentEndpoint.Key);
			return true;
		}

		/// <summary>
		///   Gets the Supported Actions V2 for the endpoint.
		/// </summary>
		/// <param name="endpoint">
		///   The <see cref="Descriptors.SwaggerPathItem" /> for which to generate the methods.
		/// </param>
		/// <returns>
		///   The supported <see cref="RestSharp.Method" /> dictionary.
		/// </returns>
		private static IDictionary<Method, SwaggerBaseOperation> GetSupportedActions(SwaggerPathItem endpoint)
			{
				// Collects only GET, POST, PUT, PATCH and DELETE, in that order, with capacity for
				// those five. Other verbs on the path item are ignored.
				var supportedActions = new Dictionary<Method, SwaggerBaseOperation>(5);

				if (endpoint.Get != null)
					supportedActions.Add(Method.GET, endpoint.Get);

				if (endpoint.Post != null)
					supportedActions.Add(Method.POST, endpoint.Post);

				if (endpoint.Put != null)
					supportedActions.Add(Method.PUT, endpoint.Put);

				if (endpoint.Patch != null)
					supportedActions.Add(Method.PATCH, endpoint.Patch);

				if (endpoint.Delete != null)
					supportedActions.Add(Method.DELETE, endpoint.Delete);

				return supportedActions;
			}

		/// <summary>
		///   Gets the Supported Actions V3 for the endpoint.
		/// </summary>
		/// <param name="endpoint">
		///   The <see cref="Descriptors.SwaggerPathItemV3" /> for which to generate the methods.
		/// </param>
		/// <returns>
		///   The supported <see cref="RestSharp.Method" /> dictionary.
		/// </returns>
		private static IDictionary<Method, SwaggerBaseOperation> GetSupportedActionsV3(SwaggerPathItemV3 endpoint)
			{
				// Same rule as the v2 collector: only the five verbs, each added only when its
				// operation is not null.
				var supportedActions = new Dictionary<Method, SwaggerBaseOperation>(5);

				if (endpoint.Get != null)
					supportedActions.Add(Method.GET, endpoint.Get);
				
				if (endpoint.Post != null)
					supportedActions.Add(Method.POST, endpoint.Post);
					
				if (endpoint.Put != null)
					supportedActions.Add(Method.PUT, endpoint.Put);
					
				if (endpoint.Patch != null)
					supportedActions.Add(Method.PATCH, endpoint.Patch);
					
				if (endpoint.Delete != null)
					supportedActions.Add(Method.DELETE, endpoint.Delete);

				return supportedActions;
			}
	}
}
