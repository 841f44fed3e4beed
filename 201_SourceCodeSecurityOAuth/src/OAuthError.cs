using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthError Class
	/// </summary>
	[DataContract]
	public class OAuthError
	{
		/// <summary>Default Constructor</summary>
		public OAuthError()
		{}

		/// <summary>
		/// Gets or sets the error code.
		/// </summary>
		[DataMember(Name = "error")]
		public string Error { get; set; }

		/// <summary>
		/// Gets or sets the error description.
		/// </summary>
		[DataMember(Name = "error_description")]
		public string ErrorDescription { get; set; }

		/// <summary>
		/// Gets or sets the optional URI to a webpage with more information on the error.
		/// </summary>
		[DataMember(Name = "error_uri")]
		public string ErrorUri { get; set; }

		/// <summary>
		/// Gets or sets the optional state value (if it was found from the server response.)
		/// </summary>
		[DataMember(Name = "state")]
		public string State { get; set; }

		/// <summary>
		/// Gets or sets the message associated with the error.
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Reads a JSON Error Object into the Object.
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		public static OAuthError ReadJsonToObject(string json)
		{
			// Only members marked DataMember are read, so Message always comes back null from
			// JSON; fields missing from the reply stay null.
			OAuthError oAuthError = new OAuthError();
			MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json));
			DataContractJsonSerializer ser = new DataContractJsonSerializer(oAuthError.GetType());
			// The "as" cast yields null rather than throwing if the serializer returns another
			// type; malformed JSON throws from ReadObject instead.
			oAuthError = ser.ReadObject(ms) as OAuthError;
			ms.Close();
			return oAuthError;
		}

		/// <summary>
		/// Reads the XML to a OAuthError object.
		/// </summary>
		/// <param name="xml">The XML parameter.</param>
		/// <returns>OAuthError object.</returns>
		public static OAuthError ReadXmlToObject(string xml)
		{
			OAuthError oAuthError = new OAuthError();
			MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xml));
			// The XML must match the DataContract root name and namespace of OAuthError, as
			// produced by WriteToXmlString, or ReadObject throws.
			DataContractSerializer ser = new DataContractSerializer(oAuthError.GetType());
			oAuthError = ser.ReadObject(ms) as OAuthError;
			ms.Close();
			return oAuthError;
		}

		/// <summary>
		/// Writes the OAuthError object to an XML string.
		/// </summary>
		/// <param name="oAuthError">The OAuth error.</param>
		/// <returns>XML string.</returns>
		public static string WriteToXmlString(OAuthError oAuthError)
		{
			// Message has no DataMember, so it is dropped from the XML and lost on a round trip
			// through ReadXmlToObject.
			DataContractSerializer ser = new DataContractSerializer(typeof (OAuthError));
			string xml;
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
				{
					ser.WriteObject(xmlWriter, oAuthError);
					xmlWriter.Flush();
					// The writer is flushed before the StringWriter is read, otherwise buffered
					// output would be missing from the string.
					xml = stringWriter.ToString();
				}
			}
			return xml;
		}
	}
}
