/*
 * Declares a two-member web service type enum and an internal struct pairing a host string with a
 * port string.
 */
using System.Security.Cryptography;
using System.Security.Principal;
using System.Web;
using System.Web.Services;
using System.Xml.Serialization;

using SourceCode.SharePoint.WebServices.K2SPObjects;
using SourceCode.SharePoint.WebServices.K2SPFunctions.Resources;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions {
	public enum WebServiceType {
		ReadOnly,
		WriteOnly
	}

	/// <summary>
	/// Container for host/port details
	/// </summary>
	struct HostPort {
		public string host;
		/// <summary>
		/// Port is held as text, unparsed and unchecked.
		/// </summary>
		public string port;
	}
}
