/*
 * Prepares a SOAP service description from a WSDL document. It opens WSDL streams from an absolute
 * URL or a local file, and loads the external schemas that the WSDL types reference by location.
 * It also finds or creates the folder for SOAP protocol types. Schema loading and non-OAuth WSDL
 * requests use the instance credentials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Services.Description;
using System.Xml.Schema;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.WebService.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.WebService.Extensions
{
	public static class ServiceInstanceExtensions
	{
		/// <summary>
		/// Walks one schema's include, import and redefine entries depth first, so a nested schema
		/// reaches the importer before the schema that includes it; the WSDL's own schemas are not
		/// added here.
		/// </summary>
		private static void AddTypeSchema(this ServiceInstance serviceInstance, ServiceDescriptionImporter importer, XmlSchema wsdlSchema, string wsdlLocation, HashSet<string> schemas)
		{
			if (schemas == null)
			{
				schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			}

			foreach (XmlSchemaObject obj in wsdlSchema.Includes)
			{
				XmlSchemaExternal schemaInclude = obj as XmlSchemaExternal;

				if (schemaInclude != null && !String.IsNullOrEmpty(schemaInclude.SchemaLocation))
				{
					// Relative schema locations resolve against the address of the including
					// document; deeper levels receive the address of the schema that includes them.
					Uri wsdlUri = new Uri(wsdlLocation);
					Uri schemaUri = new Uri(wsdlUri, schemaInclude.SchemaLocation);

					// Addresses are compared case-insensitively, and one already seen is skipped,
					// which also stops recursion between schemas that include each other.
					if (schemas.Add(schemaUri.AbsoluteUri))
					{
						// http://stackoverflow.com/a/12473126
						using (WebClient webClient = new WebClient())
						{
							webClient.UseDefaultCredentials = false;
							webClient.Credentials = serviceInstance.GetCredentials();

							using (Stream stream = webClient.OpenRead(schemaUri))
							{
								XmlSchema schema = XmlSchema.Read(stream, null);
								serviceInstance.AddTypeSchema(importer, schema, schemaUri.AbsoluteUri, schemas);

								importer.Schemas.Add(schema);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// One visited set is shared across all WSDL schemas, so a schema referenced from several
		/// of them is fetched and added once.
		/// </summary>
		public static void AddTypesSchemas(this ServiceInstance serviceInstance, ServiceDescription description, ServiceDescriptionImporter importer, string wsdlLocation)
		{
			HashSet<string> schemas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			foreach (XmlSchema wsdlSchema in description.Types.Schemas)
			{
				serviceInstance.AddTypeSchema(importer, wsdlSchema, wsdlLocation, schemas);
			}
		}

		public static ServiceFolder GetSoapProtocolTypesFolder(this ServiceInstance serviceInstance)
		{
			// The lookup is by display name, so later calls return the folder created earlier
			// instead of creating another.
			ServiceFolder folder = serviceInstance.ServiceFolders.GetServiceFolder(Resources.SoapProtocolTypes_Folder_DisplayName);

			if (folder != null)
			{
				return folder;
			}

			folder = new ServiceFolder();

			folder.Name = serviceInstance.GetUniqueServiceFolderName(Constants.SoapProtocolTypesFolder);
			folder.MetaData.DisplayName = Resources.SoapProtocolTypes_Folder_DisplayName;

			serviceInstance.ServiceFolders.Create(folder);

			return folder;
		}

		/// <summary>
		/// Nothing here runs until the result is enumerated, including the protocol change. Each
		/// stream is disposed when the caller advances, so it must be read first. A location that
		/// is neither an absolute URI nor an existing file yields nothing.
		/// </summary>
		public static IEnumerable<Stream> GetWSDLStreams(this ServiceInstance serviceInstance, string wsdlLocation, List<LogMessage> messagesToLog, string brokerName)
		{
			// Check the .NET version and apply the necessary update
			// See: http://support.microsoft.com/kb/2585542
			if (Environment.Version.Major >= 4)
			{
				// OR-ing adds TLS 1.1 and 1.2 to the process-wide set without removing protocols
				// already enabled.
				ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			}

			if (Uri.IsWellFormedUriString(wsdlLocation, UriKind.Absolute))
			{
				using (WebClient webClient = new WebClient())
				{
					// Supports OAuth
					if (serviceInstance.ServiceConfiguration.ServiceAuthentication.AuthenticationMode == ServiceSDK.Types.AuthenticationMode.OAuth)
					{
						string token = serviceInstance.ServiceConfiguration.ServiceAuthentication.OAuthToken;

						if (!String.IsNullOrEmpty(token))
						{
							webClient.Headers.Add(HttpRequestHeader.Authorization, String.Format("Bearer {0}", token));
						}
					}
					else
					{
						// Outside OAuth mode, requests use the instance credentials rather than
						// the process identity; in OAuth mode only the bearer header is sent, if a
						// token exists.
						webClient.UseDefaultCredentials = false;
						webClient.Credentials = serviceInstance.GetCredentials();
					}
					// End Supports OAuth

					// add any custom http headers
					HttpHeader[] customHeaders = serviceInstance.GetHttpRequestHeaders(new JsonSerializerEndpointFormatter(false, null, messagesToLog, brokerName));
					if (customHeaders != null)
					{
						foreach (HttpHeader headerValuePair in customHeaders)
						{
							webClient.Headers.Add(headerValuePair.Name, headerValuePair.Value);
						}
					}

					string url = wsdlLocation;

					if (url.IndexOf("?wsdl", StringComparison.InvariantCultureIgnoreCase) < 0
						&& url.IndexOf("?singlewsdl", StringComparison.InvariantCultureIgnoreCase) < 0
						&& IsValidwsdlUrl(webClient, url + "?wsdl"))
					{
						url += "?wsdl";
					}

					using (Stream stream = webClient.OpenRead(url))
					{
						yield return stream; // Starting the preperation of the data to send back
					}

					// A second stream is then read from the location exactly as given.
					using (Stream stream = webClient.OpenRead(wsdlLocation))
					{
						yield return stream;
					}
				}
			}
			else if (System.IO.File.Exists(wsdlLocation))
			{
				using (Stream stream = new FileStream(wsdlLocation, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					yield return stream; // Starting the preperation of the data to send back
				}
			}
		}

		/// <summary>
		/// The probe opens the address and disposes the response at once; any exception counts as
		/// invalid.
		/// </summary>
		private static Boolean IsValidwsdlUrl(WebClient webClient, string url)
		{
			try
			{
				webClient.OpenRead(url)?.Dispose();

				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
