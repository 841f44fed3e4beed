using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuthState Data Contract
	/// </summary>
	[Serializable]
	[DataContract]
	public class OAuthState
	{
		/// <summary>
		/// Initializes a new instance of the OAuthState class.
		/// </summary>
		public OAuthState()
		{
			// DataContractSerializer does not run constructors, so CustomValues set here is only a
			// default for code-built instances; deserialized ones get whatever the XML holds.
			CustomValues = new Dictionary<string, string>();
		}

		/// <summary>
		/// Initializes a new instance of the OAuthState class.
		/// </summary>
		/// <param name="primaryCredentialID">The Primary Credential ID</param>
		/// <param name="resourceID">The Resource ID</param>
		/// <param name="resourceAudience">The Resource Audience</param>
		public OAuthState(Guid primaryCredentialID, Guid resourceID, string resourceAudience)
		{
			PrimaryCredentialID = primaryCredentialID;
			ResourceID = resourceID;
			ResourceAudience = resourceAudience;
			// ReturnUri is set explicitly to null so this overload matches the four-argument one
			// with no return URI.
			ReturnUri = null;
			CustomValues = new Dictionary<string, string>();
		}

		/// <summary>
		/// Initializes a new instance of the OAuthState class.
		/// </summary>
		/// <param name="primaryCredentialID">The Primary Credential ID</param>
		/// <param name="resourceID">The Resource ID</param>
		/// <param name="resourceAudience">The Resource Audience</param>
		/// <param name="returnUri">The Return URI</param>
		public OAuthState(Guid primaryCredentialID, Guid resourceID, string resourceAudience, string returnUri)
		{
			PrimaryCredentialID = primaryCredentialID;
			ResourceID = resourceID;
			ResourceAudience = resourceAudience;
			ReturnUri = returnUri;
			CustomValues = new Dictionary<string, string>();
		}
		
		/// <summary>
        /// Gets or sets the Primary Credential ID.
		/// </summary>
		[DataMember]
		public Guid PrimaryCredentialID { get; set; }

		/// <summary>
		/// Gets or sets the Resource ID.
		/// </summary>
		[DataMember]
		public Guid ResourceID { get; set; }

		/// <summary>
		/// Gets or sets the Resource Audience.
		/// </summary>
		[DataMember]
		public string ResourceAudience { get; set; }

		/// <summary>
		/// Gets or sets the Return URI.
		/// </summary>
		[DataMember]
		public string ReturnUri { get; set; }

		/// <summary>
		/// Gets or sets the custom values.
		/// </summary>
		[DataMember]
		public Dictionary<string, string> CustomValues { get; set; }

		/// <summary>
		/// Writes the OAuthState object to an XML string.
		/// </summary>
		/// <param name="oAuthState">The oAuth state.</param>
		/// <returns>
		/// XML string.
		/// </returns>
		public static string WriteToXmlString(OAuthState oAuthState)
		{
			// Only DataMember properties are written; the element names follow the property names,
			// so renaming one breaks reading of XML already stored.
			DataContractSerializer ser = new DataContractSerializer(typeof (OAuthState));
			string xml = null;
			using (StringWriter stringWriter = new StringWriter())
			{
				using (XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter))
				{
					ser.WriteObject(xmlWriter, oAuthState);
					xmlWriter.Flush();
					// Flush first so the full document is in the StringWriter before it is read.
					xml = stringWriter.ToString();
				}
			}
			return xml;
		}

		/// <summary>
		/// Reads the XML to a OAuthState object.
		/// </summary>
		/// <param name="xml">The XML parameter.</param>
		/// <returns>OAuthState object.</returns>
		public static OAuthState ReadXmlToObject(string xml)
		{
			// The XML must have been written by WriteToXmlString or use the same contract names,
			// or ReadObject throws.
			OAuthState oAuthState = new OAuthState();
			MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            DataContractSerializer ser = new DataContractSerializer(oAuthState.GetType());
			oAuthState = ser.ReadObject(ms) as OAuthState;
			ms.Close();
			return oAuthState;
		}
	}
}
