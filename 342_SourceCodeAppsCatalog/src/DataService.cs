namespace SourceCode.Apps.Catalog
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using System.Threading.Tasks;
	using System.Web;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Represents the Apps service layer for exposing Apps functionality as a client.
	/// </summary>
	/// <seealso cref="SourceCode.Apps.Catalog.IDataService" />
	internal sealed class DataService : IDataService
	{
		/// <summary>
		/// Gets the base uri to be used by the data service.
		/// </summary>
		/// <value>The base URI.</value>
		public Uri BaseUri
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets the thumbprint of the certificate to use.
		/// </summary>
		/// <value>The thumbprint.</value>
		public string Thumbprint
		{
			get;
			internal set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataService"/> class with the specified base uri and the base64 thumbprint.
		/// </summary>
		/// <param name="baseUri">The base uri.</param>
		/// <param name="thumbprint">The thumbprint.</param>
		/// <exception cref="System.ArgumentNullException">
		/// thumbprint
		/// or
		/// baseUri
		/// </exception>
		public DataService(Uri baseUri, string thumbprint)
		{
			// Thumbprint is checked before baseUri, so when both are invalid the exception names
			// thumbprint.
			if (string.IsNullOrWhiteSpace(thumbprint))
			{
				throw new ArgumentNullException(nameof(thumbprint));
			}

			this.Thumbprint = thumbprint;

			if (baseUri == null)
			{
				throw new ArgumentNullException(nameof(baseUri));
			}

			this.BaseUri = baseUri;
		}

		/// <summary>
		/// Finds a certificate by thumbprint.
		/// </summary>
		/// <returns>An enumeration of certificates.</returns>
		public IEnumerable<X509Certificate2> FindCertificateByThumbprint()
		{
			// The search runs over the local machine Root store and not the Personal store.
			// OpenExistingOnly makes Open throw rather than create the store when it is absent.
			using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
			{
				Trace.TraceInformation("Retrieving certificate");
				store.Open(OpenFlags.OpenExistingOnly);
				Trace.TraceInformation($"{Resources.TraceFindCert}{this.Thumbprint}");
				X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, this.Thumbprint, false);
				Trace.TraceInformation("Find completed");

				// This is an iterator, so the store is opened only when a caller enumerates it and
				// is closed once enumeration ends or is abandoned.
				foreach (X509Certificate2 certificate in certificates)
				{
					yield return certificate;
				}
			}
		}

		/// <summary>
		/// Gets a certificate by thumbprint.
		/// </summary>
		/// <param name="thumbprint">The thumbprint.</param>
		/// <returns>The first matching certificate.</returns>
		public X509Certificate2 GetCertificateByThumbprint(string thumbprint)
		{
			// The thumbprint parameter is searched for, but the not-found exception reports
			// this.Thumbprint. When the two differ, the message names a thumbprint that was never
			// searched.
			using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
			{
				Trace.TraceInformation(Resources.TraceRetrieveCert);
				store.Open(OpenFlags.OpenExistingOnly);
				Trace.TraceInformation($"{Resources.TraceFindCert}{thumbprint}");
				X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
				Trace.TraceInformation("Find completed");
				// An empty match fails here, so callers never receive null.
				if (certificates == null || certificates.Count == 0)
				{
					throw new CertificateNotFoundException(this.Thumbprint);
				}

				return certificates[0];
			}
		}

		/// <summary>
		/// Gets all available apps async.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="platform">The platform.</param>
		/// <param name="platformVersion">The platform version.</param>
		/// <param name="platformType">The platform type.</param>
		/// <param name="platformTypeKey">The platform type key.</param>
		/// <param name="accessKey">The access key.</param>
		/// <param name="identifier">The Identifier.</param>
		/// <param name="tenantId">The TenantId.</param>
		/// <param name="owner">The Platform or a UserId.</param>
		/// <param name="info">Additional Information.</param>
		/// <returns>The async task.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// client
		/// </exception>
		public async Task<IEnumerable<App>> GetAppsAsync(HttpClient client, string platform, string platformVersion, Guid platformType, Guid platformTypeKey, Guid accessKey,
			string identifier, string tenantId, string owner = null, string info = null)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			// Values are URL-encoded before they go into the query string. The leading '/' makes
			// the path root-relative to BaseUri, so any path segment in BaseUri is replaced.
			StringBuilder requestUri = new StringBuilder(string.Format("/{0}/{1}?platform={2}&platformVersion={3}&platformType={4}&platformTypeKey={5}&accesskey={6}&identifier={7}&tenantId={8}", "api/apps", "getapps", WebUtility.UrlEncode(platform), WebUtility.UrlEncode(platformVersion), platformType, platformTypeKey, accessKey, WebUtility.UrlEncode(identifier), WebUtility.UrlEncode(tenantId)), 1024);
			// owner and info are appended only when they hold non-whitespace text, so empty values
			// are left out of the query and never sent as "&owner=".
			if (!string.IsNullOrWhiteSpace(owner))
			{
				requestUri.Append(string.Format("&owner={0}", WebUtility.UrlEncode(owner)));
			}

			if (!string.IsNullOrWhiteSpace(info))
			{
				requestUri.Append(string.Format("&info={0}", WebUtility.UrlEncode(info)));
			}

			//Log something for GetApps
			Trace.TraceInformation(new Uri(this.BaseUri, requestUri.ToString()).ToString());

			return await this.GetAsync<List<App>>(client, requestUri.ToString()).ConfigureAwait(false);
		}

		/// <summary>
		/// Gets the app details of the application asynchronously.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="appDetailId">The app detail identifier.</param>
		/// <param name="accessKey">The access key.</param>
		/// <param name="identifier">The Identifier.</param>
		/// <param name="tenantId">The TenantId.</param>
		/// <returns>The async task.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// client
		/// </exception>
		public async Task<App> GetAppDetailsAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			StringBuilder requestUri = new StringBuilder(string.Format("/{0}/{1}?appDetailId={2}&accessKey={3}&identifier={4}&tenantId={5}", "api/apps", "getappdetails", appDetailId, accessKey, WebUtility.UrlEncode(identifier), WebUtility.UrlEncode(tenantId)), 1024);

			return await this.GetAsync<App>(client, requestUri.ToString()).ConfigureAwait(false);
		}

		/// <summary>
		/// Gets the app identifier from registered application identifier asynchronously.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="registeredAppId">The registered application identifier.</param>
		/// <param name="platformInfo">The platform information.</param>
		/// <param name="versionInfo">The version information.</param>
		/// <param name="accessKey">The access key.</param>
		/// <param name="identifier">The Identifier.</param>
		/// <param name="tenantId">The TenantId.</param>
		/// <returns>The async task.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// </exception>
		public async Task<Guid> GetAppIdFromRegisteredAppIdAsync(HttpClient client, Guid registeredAppId, string platformInfo, string versionInfo, Guid accessKey, string identifier, string tenantId)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			// Only null is rejected here. Empty strings pass and are sent as empty query values.
			if (platformInfo == null)
			{
				throw new ArgumentNullException(nameof(platformInfo), Resources.ArgClientNotNull);
			}

			if (versionInfo == null)
			{
				throw new ArgumentNullException(nameof(versionInfo), Resources.ArgClientNotNull);
			}

			StringBuilder requestUri = new StringBuilder(string.Format("/{0}/{1}?registeredAppId={2}&platformInfo={3}&versionInfo={4}&accessKey={5}&identifier={6}&tenantId={7}", "api/apps", "getappidfromregisteredappid", registeredAppId, WebUtility.UrlEncode(platformInfo), WebUtility.UrlEncode(versionInfo), accessKey, WebUtility.UrlEncode(identifier), WebUtility.UrlEncode(tenantId)), 1024);

			return await this.GetAsync<Guid>(client, requestUri.ToString()).ConfigureAwait(false);
		}
			
		/// <summary>
		/// Records the acquisition asynchronous.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="appDetailId">The application detail identifier.</param>
		/// <param name="identifier">The Identifier.</param>
		/// <param name="tenantId">The TenantId.</param>
		/// <param name="info">Details.</param>
		/// <returns>The async task.</returns>
		public async Task<Guid> RecordAcquisitionAsync(HttpClient client, Guid appDetailId, string identifier, string tenantId, string info)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			Guid result;
			// The URL is built by string concatenation, not by Uri combining, so BaseUri must end
			// with '/' or the path is glued onto its last segment.
			StringBuilder requestUri = new StringBuilder($"{BaseUri}api/audit/recordacquisition", 1024);
			AuditData auditData = new AuditData { AppDetailID = appDetailId, Identifier = identifier, TenantID = tenantId, AdditionalInfo = info };
			HttpResponseMessage response = await client.PostAsJsonAsync(requestUri.ToString(), auditData).ConfigureAwait(false);
			// The body is read before the status is checked, so the error handling below can parse
			// the server's message.
			var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			// HandleResponseData throws for every status, so the Guid.Empty fallback is reached
			// only if it stops throwing. A JSON parse failure on a success response also lands in
			// this catch.
			try
			{
				response.EnsureSuccessStatusCode();
				result = JsonConvert.DeserializeObject<Guid>(responseData);
			}
			catch
			{
				this.HandleResponseData(response, responseData);

				result = new Guid();
			}

			return result;
		}

		/// <summary>
		/// Records the acquisition data asynchronous.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="auditID">The application audit detail identifier.</param>
		/// <param name="info">Details.</param>
		/// <param name="actionResult">The action result.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <returns>The async task.</returns>
		public async Task RecordAcquisitionDataAsync(HttpClient client, Guid auditID, string info, string actionResult, string errorMessage)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			// The path "recordacquisitondata" is sent exactly as spelled. It must match the server
			// route character for character.
			StringBuilder requestUri = new StringBuilder($"{BaseUri}api/audit/recordacquisitondata", 1024);
			AuditData auditData = new AuditData() { AuditId = auditID, ActionResult = actionResult, AdditionalInfo = info, ErrorDetail = errorMessage };
			HttpResponseMessage response = await client.PostAsJsonAsync(requestUri.ToString(), auditData).ConfigureAwait(false);
			// Only the status code is reported. The response body is not read, so the server's
			// error detail is lost.
			if (!response.IsSuccessStatusCode)
				throw new Exception($"Error updating Acquisition Data. StatusCode: {response.StatusCode}");
		}
		
		/// <summary>
		/// Gets the app images.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="appDetailId">The application detail identifier.</param>
		/// <param name="accessKey">The access key.</param>
		/// <param name="identifier">The Identifier.</param>
		/// <param name="tenantId">The TenantId.</param>
		/// <returns>A task that represents the asynchronous operation.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// client
		/// </exception>
		public async Task<IEnumerable<AppImage>> GetAppImagesAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			StringBuilder requestUri = new StringBuilder(string.Format("/{0}/{1}?appid={2}&accessKey={3}&identifier={4}&tenantId={5}", "api/apps", "getappimages", appDetailId, accessKey, WebUtility.UrlEncode(identifier), WebUtility.UrlEncode(tenantId)), 1024);

			return await this.GetAsync<List<AppImage>>(client, requestUri.ToString()).ConfigureAwait(false);
		}

		/// <summary>
		/// Downloads the application package.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="appDetailId">The application detail id.</param>
		/// <param name="accessKey">The access key.</param>
		/// <param name="identifier">The Identifier.</param>
		/// <param name="tenantId">The TenantId.</param>
		/// <returns>A task that represents the asynchronous operation.</returns>
		public async Task<byte[]> DownloadAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			StringBuilder requestUri = new StringBuilder(string.Format("/{0}/{1}?appDetailId={2}&accessKey={3}&identifier={4}&tenantId={5}", "api/apps", "downloadapp", appDetailId, accessKey, WebUtility.UrlEncode(identifier), WebUtility.UrlEncode(tenantId)), 1024);
			// GetStreamAsync throws HttpRequestException on a non-success status, so
			// HandleResponseData is not used here. The stream is never disposed.
			Stream contentStream = await client.GetStreamAsync(new Uri(BaseUri, requestUri.ToString())).ConfigureAwait(false);
			using (MemoryStream content = new MemoryStream())
			{
				// The copy is synchronous inside an async method, so it blocks the calling thread
				// for the whole download.
				contentStream.CopyTo(content);
				content.Position = 0;

				// An empty body counts as a missing file, even when the status was success.
				if (content.Length == 0)
				{
					throw new Exception(string.Format(Resources.ErrorAcceleratorFileNotFound, appDetailId));
				}
				return content.ToArray();
			}
		}
		/// <summary>
		/// Downloads the app additional content async.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="appDetailId">The application detail identifier.</param>
		/// <param name="accessKey">The access key.</param>
		/// <param name="identifier">The unique identifier.</param>
		/// <param name="tenantId">The tenant identifier.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">client</exception>
		public async Task<byte[]> DownloadAppAdditionalContentAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			StringBuilder requestUri = new StringBuilder(string.Format("/{0}/{1}?appDetailId={2}&accessKey={3}&identifier={4}&tenantId={5}", "api/apps", "downloadadditionalcontent", appDetailId, accessKey, WebUtility.UrlEncode(identifier), WebUtility.UrlEncode(tenantId)), 1024);
			// Same flow as DownloadAsync, including the synchronous copy and the empty-body check.
			Stream contentStream = await client.GetStreamAsync(new Uri(BaseUri, requestUri.ToString())).ConfigureAwait(false);
			using (MemoryStream content = new MemoryStream())
			{
				contentStream.CopyTo(content);
				content.Position = 0;

				if (content.Length == 0)
				{
					throw new Exception(string.Format(Resources.ErrorAcceleratorFileNotFound, appDetailId));
				}
				return content.ToArray();
			}
		}

		/// <summary>
		/// Gets the app additional content async.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="appDetailId">The application detail identifier.</param>
		/// <param name="accessKey">The access key.</param>
		/// <param name="identifier">The unique identifier.</param>
		/// <param name="tenantId">The tenant identifier.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">client</exception>
		public async Task<App> GetAdditionalContentDetailsAsync(HttpClient client, Guid appDetailId, Guid accessKey, string identifier, string tenantId)
		{
			if (client == null)
			{
				throw new ArgumentNullException(nameof(client), Resources.ArgClientNotNull);
			}

			StringBuilder requestUri = new StringBuilder(string.Format("/{0}/{1}?appDetailId={2}&accessKey={3}&identifier={4}&tenantId={5}", "api/apps", "getadditionalcontentdetails", appDetailId, accessKey, WebUtility.UrlEncode(identifier), WebUtility.UrlEncode(tenantId)), 1024);

			return await this.GetAsync<App>(client, requestUri.ToString()).ConfigureAwait(false);
		}

		/// <summary>
		/// Handles the response data.
		/// </summary>
		/// <param name="response">The response.</param>
		/// <param name="responseData">The response data.</param>
		/// <returns><c>true</c> if no error occurred; otherwise, <c>false</c></returns>
		/// <exception cref="System.ArgumentNullException">
		/// response
		/// or
		/// responseData
		/// </exception>
		internal bool HandleResponseData(HttpResponseMessage response, string responseData)
		{
			// This method never returns normally. Every path throws, so the documented bool return
			// value is never produced.
			if (response == null)
			{
				throw new ArgumentNullException(nameof(response), Resources.ArgResponseNotNull);
			}

			if (responseData == null)
			{
				throw new ArgumentNullException(nameof(responseData), Resources.ArgResponseDataNotNull);
			}

			// 204, 205 and 206 only reach this switch if EnsureSuccessStatusCode failed for
			// another reason, such as a deserialization error on an empty body. They are then
			// reported as errors that carry the raw body.
			switch (response.StatusCode)
			{
				// Server Side Response Exceptions
				case System.Net.HttpStatusCode.NoContent:
				case System.Net.HttpStatusCode.ResetContent:
				case System.Net.HttpStatusCode.PartialContent:
				case System.Net.HttpStatusCode.BadRequest:
					throw new HttpException((int)response.StatusCode, responseData);

				// Server Side Response Exception
				case System.Net.HttpStatusCode.InternalServerError:
				case System.Net.HttpStatusCode.BadGateway:
				case System.Net.HttpStatusCode.ServiceUnavailable:
				case System.Net.HttpStatusCode.GatewayTimeout:
					{
						// A non-JSON body, such as an HTML error page, makes this throw a
						// JsonReaderException instead of an HttpException.
						var response5xxx = this.DeserializeObject<JObject>(responseData);
						// The Web API error shape has Message and, in detailed mode,
						// ExceptionMessage and StackTrace. Both detail fields must be present for
						// them to be used.
						if (response5xxx["Message"] != null) // Server-side API web call response.
						{
							if (!string.IsNullOrWhiteSpace(response5xxx.Value<string>("ExceptionMessage")) &&
								!string.IsNullOrWhiteSpace(response5xxx.Value<string>("StackTrace")))
							{
								throw new HttpException((int)response.StatusCode, $"{response5xxx.Value<string>("ExceptionMessage")}\r\n{response5xxx.Value<string>("StackTrace")}");
							}

							throw new HttpException((int)response.StatusCode, $"{response5xxx.Value<string>("Message")}");
						}

						// The lowercase "message" key takes a separate branch. This HttpException
						// has no status code, so GetHttpCode() returns 500.
						if (response5xxx["message"] != null)
                        {
							throw new HttpException($"{response5xxx.Value<string>("message")}");
                        }

						throw new HttpException((int)response.StatusCode, response.ReasonPhrase);
					}

				// Known Response Exceptions
				case System.Net.HttpStatusCode.Unauthorized:
				case System.Net.HttpStatusCode.Forbidden:
				case System.Net.HttpStatusCode.NotFound:
				case System.Net.HttpStatusCode.MethodNotAllowed:
				case System.Net.HttpStatusCode.NotImplemented:
					throw new HttpException((int)response.StatusCode, response.ReasonPhrase);
			}

			// Any other status code: produce an exception from the response content.
			var responseObject = this.DeserializeObject<JObject>(responseData);
			if (responseObject["Message"] != null) // Server-side API web call response.
			{
				// This only checks that StackTrace is not null, unlike the 5xx branch.
				// ExceptionMessage can be null and then gives an empty message.
				if (responseObject.Value<string>("StackTrace") != null)
				{
					throw new HttpException((int)response.StatusCode, $"{responseObject.Value<string>("ExceptionMessage")}\r\n{responseObject.Value<string>("StackTrace")}");
				}
				
				throw new HttpException((int)response.StatusCode, $"{responseObject.Value<string>("ExceptionMessage")}");
			}

			throw new HttpException((int)response.StatusCode, response.ReasonPhrase);
		}
		
		/// <summary>
		/// Gets the handler.
		/// </summary>
		/// <returns>A WebRequestHandler.</returns>
		public WebRequestHandler GetHandler()
		{
			Trace.TraceInformation("GetHandler");
			// Manual mode means only the certificates added below are offered.
			// UseDefaultCredentials also sends the process's Windows identity.
			WebRequestHandler handler = new WebRequestHandler
			{
				ClientCertificateOptions = ClientCertificateOption.Manual,
				UseDefaultCredentials = true
			};
	
			// Server certificates are accepted only when there are no SSL policy errors at all,
			// which is the same result as having no callback.
			handler.ServerCertificateValidationCallback += (sender, cert, chain, error) =>
			{
				return error == SslPolicyErrors.None;
			};

			try
			{
				foreach (X509Certificate2 certificate in this.FindCertificateByThumbprint())
				{
					// A certificate that fails Verify is still added. The failure is only logged.
					if (!certificate.Verify())
					{
						Trace.TraceWarning($"Could not verify certificate with thumbprint:{Thumbprint}");
					}

					handler.ClientCertificates.Add(certificate);
					Trace.TraceInformation("Certificate added to handler");
				}

				// This throw sits inside the try, so the catch below also logs it before
				// rethrowing.
				if (handler.ClientCertificates.Count == 0)
				{
					throw new CertificateNotFoundException(Thumbprint);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
				throw;
			}
			
			return handler;
		}

		/// <summary>
		/// Deserializes an object with the specified data
		/// </summary>
		/// <typeparam name="T">The type of object to deserialize with.</typeparam>
		/// <param name="data">The object data.</param>
		/// <returns>The deserialized object.</returns>
		internal T DeserializeObject<T>(string data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(nameof(data), Resources.ArgDataNotNull);
			}

			return JsonConvert.DeserializeObject<T>(data);
		}

		/// <summary>
		/// Gets the object as an asynchronous operation.
		/// </summary>
		/// <typeparam name="T">The type of object to get.</typeparam>
		/// <param name="client">The client.</param>
		/// <param name="uri">The uri.</param>
		/// <param name="option">The HttpCompletionOption.</param>
		/// <returns>A Task.</returns>
		internal async Task<T> GetAsync<T>(HttpClient client, string uri, HttpCompletionOption option = HttpCompletionOption.ResponseContentRead)
		{
			// The uri is resolved against BaseUri. An absolute uri overrides BaseUri completely.
			HttpResponseMessage response = await client.GetAsync(new Uri(this.BaseUri, uri), option).ConfigureAwait(false);
			var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			try
			{
				response.EnsureSuccessStatusCode();
				return JsonConvert.DeserializeObject<T>(responseData);
			}
			catch
			{
				// Any exception, including a JSON parse error on a 2xx body, is routed into
				// HandleResponseData, which always throws.
				HandleResponseData(response, responseData);

				return default(T);
			}
		}

		/// <summary>
		/// Puts the specified request data as an asynchronous operation.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="uri">The uri.</param>
		/// <param name="data">The data.</param>
		/// <param name="mediaType">The media type.</param>
		/// <returns>A Task.</returns>
		internal async Task<string> PutAsync(HttpClient client, string uri, object data, string mediaType = "application/json")
		{
			// This adds to the shared client's default headers, so every call appends another
			// Accept value to all later requests on that client.
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(mediaType));
			StringContent content = new StringContent(JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None), Encoding.UTF8, mediaType);
			HttpResponseMessage response = await client.PutAsync(new Uri(this.BaseUri, uri), content).ConfigureAwait(false);
			var responseData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

			try
			{
				response.EnsureSuccessStatusCode();
				return responseData;
			}
			catch
			{
				HandleResponseData(response, responseData);
				return null;
			}
		}
	}
}
