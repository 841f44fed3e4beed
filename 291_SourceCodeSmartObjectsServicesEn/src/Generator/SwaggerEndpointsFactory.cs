/*
 * Turns a Swagger descriptor into a base URI and a pull-style walk over its paths and their HTTP
 * operations. The constructor builds BaseUri once from the scheme, host, port and base path. A
 * caller calls TryGetNextEndpoint, then calls TryGetNextMethod until it returns false, and
 * repeats. Both calls share the current path and its operation enumerator, so methods always
 * belong to the most recently returned endpoint. Each operation becomes a MethodFacade through
 * SwaggerMethodBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using Method = RestSharp.Method;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
	public class SwaggerEndpointsFactory : IEndpointsFactory
	{
		private readonly SwaggerMethodBuilder _methodBuilder;
		private KeyValuePair<string, SwaggerPathItem> _currentEndpoint;
		/// <summary>
		/// Replaced only when an endpoint has operations.
		/// </summary>
		private IEnumerator<KeyValuePair<Method, SwaggerOperation>> _actionsEnumerator;
		private readonly IEnumerator<KeyValuePair<string, SwaggerPathItem>> _endpointsEnumerator;

		/// <summary>
		/// Passes a null service configuration to the method builder.
		/// </summary>
		public SwaggerEndpointsFactory(SwaggerDescriptor descriptor, string assemblyName) : this(descriptor, assemblyName, null) {}

		public SwaggerEndpointsFactory(SwaggerDescriptor descriptor, string assemblyName, ServiceConfiguration serviceConfig)
		{
			if (descriptor == null) { throw new ArgumentNullException(nameof(descriptor)); }
			if (descriptor.Host == null) { throw new ArgumentNullException(nameof(descriptor.Host)); }

			var nameMap = SwaggerDescriptor.GetNameMap();
			_methodBuilder = new SwaggerMethodBuilder(nameMap, serviceConfig);

			// When Paths is null, the enumerator stays null and TryGetNextEndpoint returns false
			// on the first call.
			_endpointsEnumerator = descriptor.Paths?.GetEnumerator();

			// HTTPS is chosen if any listed scheme equals it, ignoring case. Otherwise HTTP is
			// used. For example, ["http", "HTTPS"] yields "HTTPS", and ["ws"] or an empty list
			// yields "http".
			var scheme = descriptor.SupportedUrlSchemes != null && descriptor.SupportedUrlSchemes.Count > 0
				? descriptor.SupportedUrlSchemes.FirstOrDefault(s => s.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) ?? Uri.UriSchemeHttp
				: Uri.UriSchemeHttp;

			// A host holding the encoded separator is split around it. For example, "h" +
			// separator + "8443" gives host "h" and port 8443.
			var portRequired = descriptor.Host.Contains(Constants.UriPortSeparator);
			var uriBuilder = new UriBuilder
			{
				Host = portRequired
					? descriptor.Host.LeftOf(Constants.UriPortSeparator)
					: descriptor.Host,
				Path = descriptor.BasePath ?? string.Empty,
				Scheme = scheme
			};

			if (portRequired)
			{
				// Text after the separator that is not an integer causes a UriFormatException.
				if (!int.TryParse(descriptor.Host.RightOf(Constants.UriPortSeparator), out int port))
				{
					throw new UriFormatException(Resources.Exception_InvalidHostPort);
				}

				uriBuilder.Port = port;
			}

			BaseUri = uriBuilder.Uri;
		}

		public Uri BaseUri { get; }

		/// <summary>
		/// Attempts to get the next endpoint information.
		/// </summary>
		/// <param name="endpoint">The endpoint.</param>
		/// <returns><c>false</c> if there is no other endpoint information, otherwise, <c>true</c>.</returns>
		public bool TryGetNextEndpoint(out EndpointFacade endpoint)
		{
			endpoint = null;
			if (_endpointsEnumerator == null || !_endpointsEnumerator.MoveNext()) { return false; }
			_currentEndpoint = _endpointsEnumerator.Current;
			// A null path or a null path item ends the walk as if no endpoints remained.
			if (_currentEndpoint.Key == null || _currentEndpoint.Value == null) { return false; }
			var actions = GetSupportedActions(_currentEndpoint.Value);
			// HasActions is false when the path defines none of the five supported verbs. In that
			// case the operation enumerator is not replaced.
			endpoint = new EndpointFacade { Path = _currentEndpoint.Key, HasActions = actions != null && actions.Count > 0 };
			if (endpoint.HasActions)
			{
				_actionsEnumerator = actions.GetEnumerator();
			}

			return true;
		}

		/// <summary>
		/// Attempts to get the next method.
		/// </summary>
		/// <param name="method">The method.</param>
		/// <returns><c>false</c> if there is no other method information, otherwise, <c>true</c>.</returns>
		public bool TryGetNextMethod(out MethodFacade method)
		{
			method = null;
			// A null operation also stops the method walk for this endpoint.
			if (_actionsEnumerator == null || !_actionsEnumerator.MoveNext() || _actionsEnumerator.Current.Value == null) { return false; }
			// The builder receives the verb and operation pair together with the path of the
			// current endpoint.
			method = _methodBuilder.CreateMethodFacade(_actionsEnumerator.Current, _currentEndpoint.Key);
			return true;
		}

		/// <summary>
		/// Collects only GET, POST, PUT, PATCH and DELETE operations, which is why the capacity is
		/// five. It returns an empty dictionary when none are set.
		/// </summary>
		private static IDictionary<Method, SwaggerOperation> GetSupportedActions(SwaggerPathItem endpoint)
		{
			IDictionary<Method, SwaggerOperation> actions = new Dictionary<Method, SwaggerOperation>(5);
			if (endpoint.Get != null) { actions.Add(Method.GET, endpoint.Get); }
			if (endpoint.Post != null) { actions.Add(Method.POST, endpoint.Post); }
			if (endpoint.Put != null) { actions.Add(Method.PUT, endpoint.Put); }
			if (endpoint.Patch != null) { actions.Add(Method.PATCH, endpoint.Patch); }
			if (endpoint.Delete != null) { actions.Add(Method.DELETE, endpoint.Delete); }

			return actions;
		}
	}
}
