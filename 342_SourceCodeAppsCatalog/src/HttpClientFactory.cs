namespace SourceCode.Apps.Catalog
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net.Http;
	using System.Net.Http.Headers;

	/// <summary>
	/// A factory for creating HTTP clients to be used in a client-server architecture.
	/// </summary>
	public static class HttpClientFactory
	{
		/// <summary>
		/// Creates an HttpClient using the specified delegating handlers.
		/// </summary>
		/// <param name="handlers"></param>
		/// <returns>The created HttpClient.</returns>
		public static HttpClient Create(params DelegatingHandler[] handlers)
		{
			// Each call creates a new HttpClientHandler that the returned client owns.
			return Create(new HttpClientHandler(), handlers);
		}

		/// <summary>
		/// Creates an HttpClient using the specified delegating handlers and inner handler.
		/// </summary>
		/// <param name="innerHandler"></param>
		/// <param name="handlers"></param>
		/// <returns>The created HttpClient.</returns>
		public static HttpClient Create(HttpMessageHandler innerHandler, params DelegatingHandler[] handlers)
		{
			return new HttpClient(CreatePipeline(innerHandler, handlers));
		}

		/// <summary>
		/// Creates an HttpMessageHandler with the specified inner handler to be used on an HttpClient.
		/// </summary>
		/// <param name="innerHandler">The inner handler.</param>
		/// <param name="handlers">The handlers.</param>
		/// <returns>The created HttpMessageHandler.</returns>
		public static HttpMessageHandler CreatePipeline(HttpMessageHandler innerHandler, IEnumerable<DelegatingHandler> handlers)
		{
			if (innerHandler == null)
			{
				throw new ArgumentNullException(nameof(innerHandler));
			}

			if (handlers == null)
			{
				return innerHandler;
			}

			var result = innerHandler;
			// The list is walked in reverse so that handlers[0] ends up outermost and sees each
			// request first. For handlers A and B the chain is A -> B -> inner.
			foreach (var handler in handlers.Reverse())
			{
				if (handler == null)
				{
					throw new ArgumentException(string.Format(Resources.DelegatingHandlerArrayContainsNullItem, typeof(DelegatingHandler).Name));
				}
				// A handler that already has an inner handler is rejected, since rewiring it would
				// break whatever chain it belongs to. Handlers linked before a failure keep their
				// new InnerHandler.
				if (handler.InnerHandler != null)
				{
					throw new ArgumentException(string.Format(Resources.DelegatingHandlerArrayHasNonNullInnerHandler, typeof(DelegatingHandler).Name, nameof(handler.InnerHandler), handler.GetType().Name));
				}

				handler.InnerHandler = result;
				result = handler;
			}

			return result;
		}
	}
}
