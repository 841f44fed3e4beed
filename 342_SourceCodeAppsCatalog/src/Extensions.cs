namespace SourceCode.Apps.Catalog
{
	using System;
	using System.IO;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

	internal static class Extensions
	{
		/// <summary>
		/// Creates the factory with GZip compression.
		/// </summary>
		/// <param name="handler">The HTTP message handler.</param>
		/// <param name="handlers">The delegating handlers.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">
		/// handler
		/// or
		/// handlers
		/// </exception>
		internal static HttpClient CreateFactoryWithGZipCompression(HttpMessageHandler handler, params DelegatingHandler[] handlers)
		{
			if (handler == null)
			{
				throw new ArgumentNullException(nameof(handler));
			}
			// At least one delegating handler is required here, unlike HttpClientFactory.Create,
			// which accepts none.
			if (handlers == null || handlers.Length == 0)
			{
				throw new ArgumentNullException(nameof(handlers));
			}

			HttpClient client = HttpClientFactory.Create(handler, handlers);
			// This only adds the Accept-Encoding header. The response is decompressed only if the
			// handler's AutomaticDecompression is enabled.
			client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));

			return client;
		}

		/// <summary>
		/// Creates the factory with Deflate compression.
		/// </summary>
		/// <param name="handler">The HTTP message handler.</param>
		/// <param name="handlers">The delegating handlers.</param>
		/// <returns>The HttpClient.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// handler
		/// or
		/// handlers
		/// </exception>
		internal static HttpClient CreateFactoryWithDeflateCompression(HttpMessageHandler handler, params DelegatingHandler[] handlers)
		{
			if (handler == null)
			{
				throw new ArgumentNullException(nameof(handler));
			}
			if (handlers == null || handlers.Length == 0)
			{
				throw new ArgumentNullException(nameof(handlers));
			}

			HttpClient client = HttpClientFactory.Create(handler, handlers);
			// Deflate is advertised only. Decompression depends on the handler settings, as with
			// the GZip variant.
			client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));

			return client;
		}

		/// <summary>
		/// Converts the specified base64 data to a SmartObject repository file property format.
		/// </summary>
		/// <param name="base64">The base64.</param>
		/// <returns>The base64 string in SmartObject repository file property format.</returns>
		/// <exception cref="System.ArgumentNullException">base64</exception>
		internal static string ToSmartObjectFileFormat(string base64)
		{
			if (string.IsNullOrWhiteSpace(base64))
			{
				throw new ArgumentNullException(nameof(base64));
			}

			// The random file name only supplies a unique base. Its extension is replaced with
			// .kspx. The name is used both as the file name and as the display name.
			var fileName = $"{Path.GetFileNameWithoutExtension(Path.GetRandomFileName())}.kspx";
			var property = new FileProperty(fileName, null, fileName, base64);
			return property.Value.ToString();
		}
	}
}
