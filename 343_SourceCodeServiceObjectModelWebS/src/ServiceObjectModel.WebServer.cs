/*
 * Runs an ASP.NET application outside IIS. Start reads the "webServer" configuration section,
 * creates an application host over the content directory and opens an HttpListener on the
 * configured port and virtual directory. Each accepted request is captured in a RequestInfo and
 * handed to the host, which runs it through HttpRuntime using a SimpleWorkerRequest subclass that
 * answers the runtime's questions (path, verb, headers, body, identity) from that RequestInfo. The
 * listener, host and configuration are static fields shared by Start, Stop and the callback, so
 * Start must run before requests can be served. Errors are written to EventLog instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Principal;
using System.Web;
using SourceCode.ServiceObjectModel.Core.Reporting;
using System.Web.Hosting;

namespace SourceCode.ServiceObjectModel.WebServer
{
	public class ServiceObjectModelStandaloneWebServer
	{
		static HttpListener _ServiceObjectModelListener;
		static ServiceObjectModelWebHost _ServiceObjectModelWebHost;
		static WebServerSection _ServiceObjectModelConfiguration;

		public static void Start()
		{
			try
			{
				_ServiceObjectModelConfiguration = (WebServerSection)ConfigurationManager.GetSection("webServer");
				// The physical root is the content directory combined with the folder of the
				// running executable, taken from the first command-line argument.
				_ServiceObjectModelWebHost = (ServiceObjectModelWebHost)ApplicationHost.CreateApplicationHost(typeof(ServiceObjectModelWebHost), _ServiceObjectModelConfiguration.Vdir, Path.Combine(Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]), _ServiceObjectModelConfiguration.ContentDir));
				_ServiceObjectModelListener = new HttpListener();
				_ServiceObjectModelListener.Prefixes.Add(string.Format("http://*:{0}{1}/", _ServiceObjectModelConfiguration.Port, _ServiceObjectModelConfiguration.Vdir));
				// Write failures, such as a client disconnecting mid-response, do not throw from
				// response writes.
				_ServiceObjectModelListener.IgnoreWriteExceptions = true;
				_ServiceObjectModelListener.AuthenticationSchemes = _ServiceObjectModelConfiguration.AuthenticationScheme;
				_ServiceObjectModelListener.Start();
				// Only one accept is pending at a time; each callback re-arms the next one.
				_ServiceObjectModelListener.BeginGetContext(ContextReceivedCallback, null);
			}
			catch (Exception ex)
			{
				EventLog.WriteEvent("SourceCode.ServiceObjectModel.WebAdministration (Start): " + ex.Message);
			}
		}

		public static void Stop()
		{
			try
			{
				// If the listener exists but is not listening, it is only dropped, not stopped.
				if (_ServiceObjectModelListener != null && _ServiceObjectModelListener.IsListening)
				{
					_ServiceObjectModelListener.Stop();
					_ServiceObjectModelListener.Close();
				}
				_ServiceObjectModelListener = null;
			}
			catch (Exception ex)
			{
				EventLog.WriteEvent("SourceCode.ServiceObjectModel.WebAdministration (Stop): " + ex.Message);
			}
		}

		private static void ContextReceivedCallback(IAsyncResult asyncResult)
		{
			// The field is read once into a local so that a concurrent Stop setting it to null
			// cannot fail this callback midway; a null or stopped listener ends the accept loop
			// here.
			HttpListener listener = _ServiceObjectModelListener;
			if (listener == null || !listener.IsListening)
				return;
			HttpListenerContext httpContext;
			try
			{
				// EndGetContext can throw when the listener is stopped or the accept fails; if it
				// is still listening, a new accept is started so one failure does not end the
				// loop.
				httpContext = listener.EndGetContext(asyncResult);
			}
			catch (Exception ex)
			{
				EventLog.WriteEvent(ex.Message);
				try
				{
					if (listener.IsListening)
						listener.BeginGetContext(ContextReceivedCallback, null);
				}
				catch (Exception beginEx)
				{
					EventLog.WriteEvent(beginEx.Message);
				}
				return;
			}
			try
			{
				// The next accept is started before this request is processed, so further requests
				// can arrive while this thread runs the page.
				listener.BeginGetContext(ContextReceivedCallback, null);
				RequestInfo info = RequestInfo.PrepareRequestInfo(httpContext, _ServiceObjectModelConfiguration.Vdir);
				ProcessRequest(httpContext, info);
			}
			catch (Exception ex)
			{
				EventLog.WriteEvent(ex.Message);
			}
		}

		private static void ProcessRequest(HttpListenerContext ctx, RequestInfo info)
		{
			// The query is passed without its question mark, e.g. "?a=1" becomes "a=1".
			_ServiceObjectModelWebHost.ProcessRequest(ctx.Request.Url.Query.Replace("?", ""), info);
			// Closing the writer flushes buffered text and closes the underlying response output
			// stream, which ends the response.
			info.ResponseWriter.Close();
		}
	}

	/// <summary>
	/// Derives from MarshalByRefObject so the listener's side calls the instance made by
	/// CreateApplicationHost through a proxy.
	/// </summary>
	public class ServiceObjectModelWebHost : MarshalByRefObject
	{
		// This Creates the Lifetime Service Object
		// This will give so a infinite Time to live
		public override object InitializeLifetimeService()
		{
			// This Creates the Lifetime Service Object
			// This will give so a infinite Time to live
			return null;
		}

		internal void ProcessRequest(string queryString, RequestInfo info)
		{
			HttpRuntime.ProcessRequest(new ServiceObjectModelNetWorkerRequest(info.UrlWithoutVdir, queryString, info));
		}
	}

	/// <summary>
	/// The base receives the page relative to the vdir, the query and the response writer; the
	/// overrides below take everything else from the RequestInfo.
	/// </summary>
	public class ServiceObjectModelNetWorkerRequest : SimpleWorkerRequest
	{
		private RequestInfo _requestInfo;
		public ServiceObjectModelNetWorkerRequest(string page, string query, RequestInfo info)
			: base(page, query, info.ResponseWriter)
		{
			_requestInfo = info;
		}

		public override string GetFilePath()
		{
			return _requestInfo.Url;
		}
		public override string GetHttpVerbName()
		{
			return _requestInfo.HttpMethod;
		}
		public override string GetFilePathTranslated()
		{
			// Maps the relative URL onto the application's physical path, then rejects with 404
			// any path that resolves outside it. With root "C:\site\", "C:\site" plus "\" is
			// accepted, while "C:\site2\a" plus "\" does not start with the root and is rejected.
			string translated = this.GetAppPathTranslated() + _requestInfo.UrlWithoutVdir.Replace('/', '\\');
			string root = Path.GetFullPath(this.GetAppPathTranslated()).TrimEnd('\\') + "\\";
			string full = Path.GetFullPath(translated);
			if (!(full + "\\").StartsWith(root, StringComparison.OrdinalIgnoreCase))
				throw new HttpException(404, "Not Found");
			return translated;
		}
		public override string GetKnownRequestHeader(int index)
		{
			// User-Agent comes from the RequestInfo field; other known headers are looked up by
			// name in the listener's header collection.
			if (index == HttpWorkerRequest.HeaderUserAgent)
				return _requestInfo.UserAgent;

			return _requestInfo.RequestHeaders[HttpWorkerRequest.GetKnownRequestHeaderName(index)];
		}

		/// <summary>
		/// Returns name and value pairs for every header that has no known-header index, skipping
		/// the ones served by GetKnownRequestHeader.
		/// </summary>
		public override string[][] GetUnknownRequestHeaders()
		{
			var collection = _requestInfo.RequestHeaders;
			var count = collection.Count;
			List<String[]> headers = new List<string[]>(count);
			for (var i = 0; i < count; i++)
			{
				var key = collection.GetKey(i);
				if (HttpWorkerRequest.GetKnownRequestHeaderIndex(key) == -1)
				{
					var value = collection.Get(i);
					headers.Add(new string[] { key, value });
				}
			}
			return headers.ToArray();
		}

		public override IntPtr GetUserToken()
		{
			// Token of the identity in RequestInfo, which PrepareRequestInfo sets to the anonymous
			// Windows identity unless the ClientIdentity setter replaces it.
			return _requestInfo.ClientIdentity.Token;
		}
		public override int ReadEntityBody(byte[] buffer, int size)
		{
			return ReadEntityBody(buffer, 0, size);
		}
		/// <summary>
		/// Returns -1 when any check below rejects the arguments; otherwise returns the count read
		/// from the listener's input stream, 0 at its end.
		/// </summary>
		public override int ReadEntityBody(byte[] buffer, int offset, int size)
		{
			if (buffer == null)
				return -1;
			if (offset < 0 || size < 0)
				return -1;
			if (size > offset + buffer.Length)
				return -1;
			if (offset > size)
				return -1;
			if (size > buffer.Length)
				return -1;
			if ((size - offset) > buffer.Length)
				return -1;

			return _requestInfo.RequestStream.Read(buffer, offset, size);

		}

		/// <summary>
		/// Only LOGON_USER and AUTH_TYPE come from the client identity; all other names are
		/// answered by the base class.
		/// </summary>
		public override string GetServerVariable(string name)
		{
			switch (name)
			{
				case "LOGON_USER":
					return _requestInfo.ClientIdentity.Name;
				case "AUTH_TYPE":
					return _requestInfo.ClientIdentity.AuthenticationType;
				default:
					return base.GetServerVariable(name);
			}
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			// Raw bytes go straight to the response stream, the same stream the response writer
			// wraps.
			_requestInfo.ResponseStream.Write(data, 0, length);
		}
	}

	/// <summary>
	/// Binds the attributes of the "webServer" element: vdir and contentDir are required, port
	/// defaults to 8084 and authenticationScheme to Anonymous.
	/// </summary>
	public class WebServerSection : ConfigurationSection
	{
		[ConfigurationProperty("vdir", IsRequired = true)]
		public string Vdir
		{
			get
			{
				return (string)this["vdir"];
			}
			set
			{
				this["vdir"] = value;
			}
		}
		[ConfigurationProperty("contentDir", IsRequired = true)]
		public string ContentDir
		{
			get
			{
				return (string)this["contentDir"];
			}
			set
			{
				this["contentDir"] = value;
			}
		}
		[ConfigurationProperty("port", DefaultValue = 8084, IsRequired = false, IsKey = false)]
		public int Port
		{
			get
			{
				return (int)this["port"];
			}
			set
			{
				this["port"] = value;
			}
		}
		[ConfigurationProperty("authenticationScheme", DefaultValue = "Anonymous", IsRequired = false, IsKey = false)]
		public AuthenticationSchemes AuthenticationScheme
		{
			get
			{
				return (AuthenticationSchemes)this["authenticationScheme"];
			}
			set
			{
				this["authenticationScheme"] = value;
			}
		}
	}

	[Serializable]
	public sealed class RequestInfo
	{
		internal Stream _requestStream;
		internal Stream _responseStream;
		internal NameValueCollection _headers;
		internal CookieCollection _cookies;
		internal String _userAgent;
		internal TextWriter _responseWriter;
		internal String _httpMethod;
		internal WindowsIdentity _clientIdentity;
		internal String _url;
		internal String _vdir;

		internal RequestInfo()
		{
		}
		/// <summary>
		/// Copies references from the listener context, so the streams and headers are the live
		/// ones of that request. ResponseWriter is a new StreamWriter over the same output stream
		/// as ResponseStream.
		/// </summary>
		public static RequestInfo PrepareRequestInfo(HttpListenerContext context, string vdir)
		{
			return new RequestInfo()
			{
				_cookies = context.Request.Cookies,
				_headers = context.Request.Headers,
				_requestStream = context.Request.InputStream,
				_responseStream = context.Response.OutputStream,
				_userAgent = context.Request.UserAgent,
				_httpMethod = context.Request.HttpMethod,
				_responseWriter = new StreamWriter(context.Response.OutputStream),
				_clientIdentity = WindowsIdentity.GetAnonymous(),
				_url = context.Request.Url.LocalPath,
				_vdir = vdir
			};
		}

		#region Properties

		public string HttpMethod
		{
			get
			{
				return _httpMethod;
			}
		}
		public Stream RequestStream
		{
			get
			{
				return _requestStream;
			}
		}
		public Stream ResponseStream
		{
			get
			{
				return _responseStream;
			}
		}
		public TextWriter ResponseWriter
		{
			get
			{
				return _responseWriter;
			}
		}
		public NameValueCollection RequestHeaders
		{
			get
			{
				return _headers;
			}
		}
		public CookieCollection Cookies
		{
			get
			{
				return _cookies;
			}
		}
		public string UserAgent
		{
			get
			{
				return _userAgent;
			}
		}
		public WindowsIdentity ClientIdentity
		{
			get
			{
				return _clientIdentity;
			}
			set
			{
				_clientIdentity = value;
			}
		}
		public string Url
		{
			get
			{
				return _url;
			}
		}
		public string UrlWithoutVdir
		{
			get
			{
				// Drops the vdir and the slash after it: with url "/som/page.aspx" and vdir
				// "/som", five characters are removed, giving "page.aspx".
				return _url.Remove(0, _vdir.Length + 1);
			}
		}
		public string Vdir
		{
			get
			{
				return _vdir;
			}
		}
		#endregion
	}
}
