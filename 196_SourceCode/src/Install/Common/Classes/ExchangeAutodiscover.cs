using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;

namespace SourceCode.Install.Common.Classes
{
	/// <summary>
	/// Class is based on the Managed Exchange AutoDiscover library, avaialble here:
	/// https://managedexchangeautodiscover.codeplex.com/
	/// </summary>
	public static class ExchangeAutodiscover
	{
		private const string RequestNs = "http://schemas.microsoft.com/exchange/autodiscover/outlook/requestschema/2006";
		private const string ResponseNs1 = "http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a";
		private const string ResponseNs2 = "http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006";
		private const string RequestUri1 = "http://{0}/autodiscover/autodiscover.xml";
		private const string RequestUri2 = "https://{0}/autodiscover/autodiscover.xml";
		private const string RequestUri3 = "https://autodiscover.{0}/autodiscover/autodiscover.xml";
		private const string RequestUri4 = "http://autodiscover.{0}/autodiscover/autodiscover.xml";

		/// <summary>
		/// Asynchronously attempts to get the Exchange Web-Services service URL
		/// of an Exchange Server 2007 or later using Autodiscover.
		/// </summary>
		/// <param name="emailAddress">
		/// The email address to lookup.
		/// </param>
		/// <param name="username">
		/// The username to be used if authentication is required against the Autodiscover service.
		/// </param>
		/// <param name="password">
		/// The password to be used if authentication is required against the Autodiscover service.
		/// </param>
		/// <param name="callback">
		/// The callback to execute when <see cref="EndAutodiscover"/> can be called.
		/// </param>
		/// <returns></returns>
		public static System.IAsyncResult BeginAutodiscover(string emailAddress, string username, string password, System.AsyncCallback callback)
		{
			System.Func<string, string, string, string> func = Autodiscover;
			return func.BeginInvoke(emailAddress, username, password, callback, func);
		}

		/// <summary>
		/// Completes an asynchronous call of <see cref="BeginAutodiscover"/>.
		/// </summary>
		/// <param name="result">
		/// The <see cref="System.IAsyncResult"/> returned from <see cref="BeginAutodiscover"/>.
		/// </param>
		/// <returns>
		/// The Exchange Web-Services service URL
		/// of an Exchange Server 2007 or later using Autodiscover.
		/// </returns>
		public static string EndAutodiscover(System.IAsyncResult result)
		{
			return ((System.Func<string, string, string, string>) result.AsyncState).EndInvoke(result);
		}

		/// <summary>
		/// Attempts to get the Exchange Web-Services service URL
		/// of an Exchange Server 2007 or later using Autodiscover.
		/// </summary>
		/// <param name="emailAddress">
		/// The email address to lookup.
		/// </param>
		/// <param name="username">
		/// The username to be used if authentication is required against the Autodiscover service.
		/// </param>
		/// <param name="password">
		/// The password to be used if authentication is required against the Autodiscover service.
		/// </param>
		/// <returns>
		/// The Exchange Web-Services service URL
		/// of an Exchange Server 2007 or later using Autodiscover.
		/// </returns>
		public static string Autodiscover(string emailAddress, string username, string password)
		{
			return Autodiscover(emailAddress, username, password, 0, null);
		}

		/// <summary>
		/// Attempts to get the Exchange Web-Services service URL
		/// of an Exchange Server 2007 or later using Autodiscover.
		/// </summary>
		/// <param name="emailAddress">
		/// The email address to lookup.
		/// </param>
		/// <param name="username">
		/// The username to be used if authentication is required against the Autodiscover service.
		/// </param>
		/// <param name="password">
		/// The password to be used if authentication is required against the Autodiscover service.
		/// </param>
		/// <param name="depth">
		/// The number of times requests have been redirected.
		/// </param>
		/// <param name="serverName">
		/// The name of the server to connect to, if populated this server will be used instead of the one in the email.
		/// </param>
		/// <returns>
		/// The Exchange Web-Services service URL
		/// of an Exchange Server 2007 or later using Autodiscover.
		/// </returns>
		public static string Autodiscover(string emailAddress, string username, string password, int depth, string serverName)
		{
			SC_Trace.Write("Email: {0}", emailAddress);
			SC_Trace.Write("User: {0}", username);
			SC_Trace.Write("Server Name: {0}", serverName);

			if (depth == 10)
			{
				return null;
			}
			byte[] requestData;
			using (var stream = new MemoryStream())
			{
				MemoryStream streamSmartForms = stream;
				var xws = new XmlWriterSettings();
				xws.CloseOutput = false; // we want to re-use the MemoryStream
				xws.Indent = false; // to save space, the request does not have to be nicely formatted
				xws.NewLineOnAttributes = false;
				xws.NewLineChars = "";
				using (XmlWriter writer = XmlWriter.Create(streamSmartForms, xws))
				{
					writer.WriteStartDocument();
					writer.WriteStartElement("Autodiscover", RequestNs);
					writer.WriteStartElement("Request", RequestNs);
					writer.WriteElementString("EMailAddress", RequestNs, emailAddress);
					writer.WriteElementString("AcceptableResponseSchema", RequestNs, ResponseNs1);
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				requestData = stream.ToArray();
			}
			var address = new MailAddress(emailAddress);
			string domain = address.Host;
			HttpWebResponse response;
			if(string.IsNullOrEmpty(serverName))
			{
				string hostName = TrySrvLookup(domain);
				if (!string.IsNullOrEmpty(hostName) && TryUrl(string.Format(RequestUri2, hostName), requestData, out response, username, password, depth))
				{
					return GetEws(response, requestData, emailAddress, username, password, depth);
				}
				if (TryUrl(string.Format(RequestUri1, domain), requestData, out response, username, password, depth))
				{
					return GetEws(response, requestData, emailAddress, username, password, depth);
				}

				if (TryUrl(string.Format(RequestUri2, domain), requestData, out response, username, password, depth))
				{
					return GetEws(response, requestData, emailAddress, username, password, depth);
				}

				if (TryUrl(string.Format(RequestUri3, domain), requestData, out response, username, password, depth))
				{
					return GetEws(response, requestData, emailAddress, username, password, depth);
				}

				if (TryUrl(string.Format(RequestUri4, domain), null, out response, username, password, depth) &&
					TryUrl(string.Format(response.Headers["Location"], domain), requestData, out response, username, password, depth))
				{
					return GetEws(response, requestData, emailAddress, username, password, depth);
				}
			}
			else
			{
				if(TryUrl(string.Format(RequestUri1, serverName), requestData, out response, username, password, depth))
				{
					return GetEws(response, requestData, emailAddress, username, password, depth);
				}

				if (TryUrl(string.Format(RequestUri2, serverName), requestData, out response, username, password, depth))
				{
					return GetEws(response, requestData, emailAddress, username, password, depth);
				}
			}

			return null;
		}

		private static string TrySrvLookup(string domain)
		{
			SC_Trace.WriteIndent("Start Try SRV Lookup");
			SC_Trace.WriteIndent("Checking domain: {0}", domain);
			string result = null;
			try
			{
				var hostEntry = new SourceCode.Net.Dns.DnsRequest(string.Format("_autodiscover._tcp.{0}", domain), SourceCode.Net.Dns.DnsRecordTypes.Server);
				hostEntry.UseOnlyNetwork = true;
				SC_Trace.Write("Request HostName: {0}", hostEntry.HostName);
				SourceCode.Net.Dns.DnsResponse response = SourceCode.Net.Dns.AdvancedDns.Lookup(hostEntry);
				while (response.Count > 0)
				{
					var server = response.PickServer(true);
					if (!server.HasValue)
					{
						SC_Trace.Write("Skipping check, server is null.");
						break;
					}

					try
					{
						var machine = server.Value;
						var pingSender = new System.Net.NetworkInformation.Ping();
						SC_Trace.Write("Attempt to ping: {0}", machine.Name);
						var reply = pingSender.Send(machine.Name);
						if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
						{
							result = string.Format(@"{0}:{1}", machine.Name, machine.Port > 0 ? machine.Port : 443);
							SC_Trace.Write("Found machine from SRV key: {0}", machine.Name);
							break;
						}
					}
					catch(System.Exception ex)
					{
						SC_Trace.Write("Could not ping machine: {0}", ex.ToString());
					}

				}	
			}
			catch (System.Exception ex)
			{
				SC_Trace.Write("SRV lookup failed reason: {0}", ex.ToString());
			}
			SC_Trace.Write("SRV Lookup result: '{0}'", result);
			SC_Trace.WriteUnindent("End Try SRV Lookup");
			return result;
		}

		private static bool TryUrl(string url, byte[] request, out HttpWebResponse response, string username, string password, int depth)
		{
			SC_Trace.WriteIndent("Try URL Start");
			SC_Trace.Write("URL: {0}", url);
			SC_Trace.Write("User: {0}", username);
			if(depth == 10)
			{
				response = null;
				return false;
			}
			var httpRequest = (HttpWebRequest) WebRequest.Create(url);
			httpRequest.AllowAutoRedirect = false;
			httpRequest.ServerCertificateValidationCallback = CustomCertificateValidation;

			if (request != null)
			{
				//Use the default credentials or the ones given by the username; a given password goes over HTTPS only.
				if(string.IsNullOrEmpty(username))
				{
					httpRequest.UseDefaultCredentials = true;
				}
				else if (httpRequest.RequestUri.Scheme == System.Uri.UriSchemeHttps)
				{
					//First check for domain from the username. Domain\User or Just User.
					string[] split = username.Split(new[] { '\\' }, 2);
					if (split.Length == 1)
					{
						httpRequest.Credentials = new NetworkCredential(split[0], password);
					}
					else
					{
						httpRequest.Credentials = new NetworkCredential(split[1], password, split[0]);
					}
				}

				httpRequest.PreAuthenticate = true;
			}

			try
			{
				if (httpRequest.Proxy != null)
				{
					if (httpRequest.Proxy.IsBypassed(new System.Uri(url)))  
					{
						httpRequest.Proxy = null;
					}
					else
					{
						httpRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					}
				}

				if (request == null)
				{
					httpRequest.Method = "GET";
				}
				else
				{
					httpRequest.Method = "POST";
					httpRequest.ContentLength = request.Length;
					httpRequest.ContentType = "text/xml";
					using (Stream requestStream = httpRequest.GetRequestStream())
					{
						requestStream.Write(request, 0, request.Length);
					}
				}
				SC_Trace.Write("Method: {0}", httpRequest.Method);
				response = (HttpWebResponse) httpRequest.GetResponse();
			}
			catch (WebException ex)
			{
				SC_Trace.Write("Exception: {0}", ex.ToString());
				response = (HttpWebResponse) ex.Response;
			}
			catch (System.Exception expt)
			{
				SC_Trace.Write("Exception: {0}", expt.ToString());
				response = null;
			}

			if (response == null)
			{
				SC_Trace.WriteUnindent("Null Try URL End");
				return false;
			}

			if (response.StatusCode == HttpStatusCode.Found && request != null)
			{
				string location = response.Headers["Location"];
				response.Close();
				SC_Trace.WriteUnindent("Try URL End");
				return TryUrl(location, request, out response, username, password, depth + 1);
			}
			SC_Trace.Write(response.ToString());
			SC_Trace.WriteUnindent("Try URL End");
			// User.xml requests return 200, autodiscover.xml requests return 302. Both are valid.
			return response.StatusCode == HttpStatusCode.OK ||
				   (request == null && response.StatusCode == HttpStatusCode.Found);
		}

		private static bool CustomCertificateValidation(
			object sender,
			X509Certificate cert,
			X509Chain chain,
			SslPolicyErrors error)
		{
			SC_Trace.WriteIndent("Custom Certificate Validation Start");
			bool accepted = error == SslPolicyErrors.None;
			SC_Trace.Write("Certificate: {0} by issuer: {1}, policy errors: {2}, accepted: {3}", cert.Subject, cert.Issuer, error, accepted);
			SC_Trace.WriteUnindent("Custom Certificate Validation End");
			// Accept only certificates that pass the platform's chain and name validation
			return accepted;
		}

		private static string GetEws(HttpWebResponse response, byte[] request, string emailAddress, string username, string password, int depth)
		{
			if(depth == 10)
			{
				return null;
			}
			XNamespace ns = ResponseNs1;
			XNamespace nsRoot = ResponseNs2;
			XDocument document;
			using (response)
			{
				using (Stream stream = response.GetResponseStream())
				{
					using (XmlReader reader = XmlReader.Create(stream))
					{
						document = XDocument.Load(reader);
					}
				}
			}

			XElement account = document
				.Elements(nsRoot + "Autodiscover")
				.Elements(ns + "Response")
				.Elements(ns + "Account")
				.Where(x => (string) x.Element(ns + "AccountType") == "email")
				.FirstOrDefault();

			var action = (string) account.Elements(ns + "Action").FirstOrDefault();
			switch (action)
			{
				case "redirectAddr":
					string redirectAddr = (string) account.Elements(ns + "RedirectAddr").FirstOrDefault();
					return Autodiscover(redirectAddr, username, password, depth + 1, null);

				case "redirectUrl":
					string redirectUrl = (string) account.Elements(ns + "RedirectUrl").FirstOrDefault();
					HttpWebResponse innerResponse;
					if (TryUrl(redirectUrl, request, out innerResponse, username, password, depth))
					{
						return GetEws(innerResponse, request, emailAddress, username, password, depth);
					}
					break;

				default:
					return
						(string)
						account.Elements(ns + "Protocol")
							.Where(x => (string) x.Element(ns + "Type") == "EXCH")
							.Elements(ns + "EwsUrl")
							.FirstOrDefault();
			}

			return null;
		}
	}
}
