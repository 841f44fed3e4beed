/*
 * Sends REST requests through HttpWebRequest and wraps the replies. Each send starts in
 * BuildRequest, which applies headers, body parameters, method and payload. Execute and
 * ExecuteMultiPart then read the reply through SetResponse; an HTTP error status arrives as a
 * WebException carrying the response, and they turn it into an Error response. The typed variants
 * parse the body with Json.NET, and ExecuteBinary keeps it as bytes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;

namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	internal class HttpRequestHandler : IRequestHandler
	{
		/// <summary>
		/// Appended to a multipart content type, e.g. boundary "b" turns "multipart/form-data" into
		/// "multipart/form-data; boundary=b".
		/// </summary>
		private const string BoundaryFormat = "; boundary={0}";

		private static void SetResponse(IHttpResponse restResponse, HttpWebResponse webResponse, bool includeResponseStream = true)
		{
			restResponse.Headers = webResponse.Headers;
			// Setting StatusCode maps it to a Status; the next line then overrides that, so any
			// code outside the 2xx range ends up as Error.
			restResponse.StatusCode = webResponse.StatusCode;
			restResponse.Status = ((int)webResponse.StatusCode < 200 || (int)webResponse.StatusCode >= 300) ? ResponseStatus.Error : ResponseStatus.Success;
			if(includeResponseStream)
				restResponse.ContentString = ReadStream(webResponse.GetResponseStream());
		}

		/// <summary>
		/// A non-2xx status makes GetResponse throw a WebException, and the catch reads that
		/// exception's response so the caller still gets the status code and error body. With no
		/// response, e.g. on a DNS failure or timeout, the exception is rethrown. No Timeout is set
		/// here, so HttpWebRequest's default applies.
		/// </summary>
		public IRestResponse Execute(IRestRequest request)
		{
			var webRequest = BuildRequest(request);
			var restResponse = new RestResponse();
			try
			{
				using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					SetResponse(restResponse, webResponse);
					webResponse.Close();
				}
			}
			catch (WebException ex)
			{
				using (var webResponse = (HttpWebResponse)ex.Response)
				{
					if (webResponse != null)
					{
						SetResponse(restResponse, webResponse);
						webResponse.Close();
					}
					else
						throw;
				}
			}
			return restResponse;
		}

		/// <summary>
		/// The copy constructor re-applies the StatusCode setter, so Status here follows its
		/// mapping. For example, 202 gives Pending, which passes the check below and is then
		/// replaced by Success.
		/// </summary>
		public IRestResponse<T> Execute<T>(IRestRequest request) where T : class
		{
			var restResponse = new RestResponse<T>(Execute(request));
			// An Error status or an empty body yields a null ResponseObject while keeping the
			// status, headers and body text.
			if (restResponse.Status == ResponseStatus.Error || string.IsNullOrEmpty(restResponse.ContentString))
			{
				restResponse.ResponseObject = null;
				return restResponse;
			}
			if (typeof (T) == typeof (string))
			{
				restResponse.ResponseObject = restResponse.ContentString as T;
				restResponse.Status = ResponseStatus.Success;
				return restResponse;
			}
			// Other types are deserialized from the JSON body.
			restResponse.ResponseObject = JsonConvert.DeserializeObject<T>(restResponse.ContentString);
			restResponse.Status = ResponseStatus.Success;
			return restResponse;
		}

		/// <summary>
		/// The content type gains the boundary before BuildRequest copies it onto the web request.
		/// Parts are then written into the request stream in list order, each with its own boundary
		/// line. Error statuses are handled as in Execute.
		/// </summary>
		public IRestResponse ExecuteMultiPart(IMultipartRestRequest request)
		{
			request.ContentType += string.Format(BoundaryFormat, request.Boundary);
			var webRequest = BuildRequest(request);
			webRequest.Timeout = 200000; //Timeout for the request - 200 seconds
			var restResponse = new RestResponse();
			try
			{
				using (var stream = webRequest.GetRequestStream())
				{
					foreach (var part in request.Parts)
					{
						part.WriteToSteam(request.Boundary, stream);
					}
					stream.Close();
				}
				using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					SetResponse(restResponse, webResponse);
					webResponse.Close();
				}
			}
			catch (WebException ex)
			{
				if (ex.Response != null)
				{
					using (var webResponse = (HttpWebResponse)ex.Response)
					{
						SetResponse(restResponse, webResponse);
						webResponse.Close();
					}
				}
				else
				{
					throw;
				}
			}
			return restResponse;
		}

		/// <summary>
		/// Same flow as Execute&lt;T&gt; but over ExecuteMultiPart; there is no string special
		/// case, so every usable body is parsed as JSON.
		/// </summary>
		public IRestResponse<T> ExecuteMultipart<T>(IMultipartRestRequest request) where T : class
		{
			var restResponse = new RestResponse<T>(ExecuteMultiPart(request));
			if (restResponse.Status == ResponseStatus.Error || string.IsNullOrEmpty(restResponse.ContentString))
			{
				restResponse.ResponseObject = null;
				return restResponse;
			}
			restResponse.ResponseObject = JsonConvert.DeserializeObject<T>(restResponse.ContentString);
			restResponse.Status = ResponseStatus.Success;
			return restResponse;
		}

		/// <summary>
		/// Downloads the body as bytes. Unlike Execute, nothing here catches WebException, so a
		/// non-2xx status throws to the caller. Status is set only through the StatusCode setter's
		/// mapping.
		/// </summary>
		public IBinaryResponse ExecuteBinary(IRestRequest restRequest)
		{
			var webRequest = BuildRequest(restRequest);
			webRequest.Timeout = 200000; //Timeout for the request - 200 seconds
			var binaryResponse = new BinaryResponse();
			try
			{
				using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
				{
					binaryResponse.Headers = webResponse.Headers;
					binaryResponse.StatusCode = webResponse.StatusCode;
					var responseStream = webResponse.GetResponseStream();

					// With no stream, DataContent stays null while headers and status are already
					// set.
					if (responseStream == null) return binaryResponse;

					using (responseStream)
					using(var memoryStream = new MemoryStream())
					{
						responseStream.CopyTo(memoryStream);
						binaryResponse.DataContent = memoryStream.ToArray();
						memoryStream.Close();
						responseStream.Close();
					}
					return binaryResponse;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Maps a file extension, dot included, to a MIME type, ignoring case. For example, ".PDF"
		/// gives "application/pdf", while an unlisted extension or one without the dot gives
		/// "application/unknown".
		/// </summary>
		public static string GetFileContentType(string fileExtension)
		{
			switch (fileExtension.ToLower())
			{
				case ".as":
					return "application/x-actionscript";
				case ".bmp":
					return "image/bmp";
				case ".cdr":
					return "application/cdr";
				case ".csv":
					return "text/csv";
				case ".docx":
					return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
				case ".doc":
					return "application/msword";
				case ".dot":
					return "application/msword";
				case ".dotx":
					return "application/vnd.openxmlformats-officedocument.wordprocessingml.template";
				case ".dwg":
					return "application/acad";
				case ".dxf":
					return "application/dxf";
				case ".gif":
					return "image/gif";
				case ".htm":
				case ".html":
					return "text/html";
				case ".jpg":
				case ".jpeg":
					return "image/jpeg";
				case ".pct":
					return "image/x-pict";
				case ".pdf":
					return "application/pdf";
				case ".png":
					return "image/png";
				case ".pot":
					return "application/mspowerpoint";
				case ".potx":
					return "application/vnd.openxmlformats-officedocument.presentationml.template";
				case ".ppt":
					return "application/mspowerpoint";
				case ".pptm":
					return "application/vnd.ms-powerpoint.presentation.macroEnabled.12";
				case ".pptx":
					return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
				case ".tif":
				case ".tiff":
					return "image/tiff";
				case ".rtf":
					return "application/rtf";
				case ".svg":
					return "application/svg+xml";
				case ".txt":
					return "text/plain";
				case ".vdx":
					return "application/vnd.visio";
				case ".vsd":
				case ".vst":
					return "application/x-visio";
				case ".wpd":
					return "application/wordperfect";
				case ".wps":
					return "application/x-msworks-wp";
				case ".wpt":
					return "application/octet-stream";
				case ".xls":
					return "application/excel";
				case ".xlsx":
					return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
				case ".xlt":
					return "application/excel";
				default:
					return "application/unknown";
			}
		}

		/// <summary>
		/// Builds the web request in a fixed order: content type and accept, then headers, payload,
		/// method and finally the body. RestRequest has already dropped headers and body parameters
		/// with empty values.
		/// </summary>
		private static HttpWebRequest BuildRequest(IRestRequest request)
		{
			var webRequest = (HttpWebRequest) WebRequest.Create(request.AbsoluteUri);
			webRequest.ContentType = request.ContentType;
			webRequest.Accept = request.Accept;
			foreach (var header in request.Headers)
			{
				webRequest.Headers.Add(header.Name, header.Value.ToString());
			}
			// Body parameters are joined onto Payload with "&" in "name=value" form, e.g. an empty
			// Payload plus a=1 and b=2 becomes "a=1&b=2". This changes the request object itself.
			foreach (var parameter in request.BodyParameters)
			{
				if (!string.IsNullOrEmpty(request.Payload))
					request.Payload += "&";
				request.Payload += parameter.ToString();
			}
			// The method must be set before GetRequestStream below, since HttpWebRequest refuses a
			// body on its default GET.
			switch (request.Method)
			{
				case RequestMethod.Get:
					webRequest.Method = "GET";
					break;
				case RequestMethod.Delete:
					webRequest.Method = "DELETE";
					break;
				case RequestMethod.Post:
					webRequest.Method = "POST";
					break;
				case RequestMethod.Put:
					webRequest.Method = "PUT";
					break;
				case RequestMethod.Options:
					webRequest.Method = "OPTIONS";
					break;
				default:
					throw new InvalidOperationException("Request method is not supported");
			}
			// The payload is sent while the request is built, so callers only need GetResponse
			// afterwards; a whitespace-only payload sends no body.
			if (!string.IsNullOrWhiteSpace(request.Payload))
			{
				using (var stream=webRequest.GetRequestStream())
				{
					WriteToStream(stream, request.Payload);
					stream.Close();
				}
			}
			return webRequest;
		}

		private static void WriteToStream(Stream stream, string data)
		{
			var requestBytes = Encoding.UTF8.GetBytes(data);
			stream.Write(requestBytes, 0, requestBytes.Length);
		}

		/// <summary>
		/// Returns an empty string for a null stream; otherwise it reads the whole body as text
		/// with StreamReader's default UTF-8 handling and disposes the stream.
		/// </summary>
		private static string ReadStream(Stream stream)
		{
			var fileContent = string.Empty;
			if (stream == null) return fileContent;
			using (stream)
			{
				using (var responseStream = new StreamReader(stream))
				{
					fileContent = responseStream.ReadToEnd();
					responseStream.Close();
				}
				stream.Close();
			}
			return fileContent;
		}
	}
}
