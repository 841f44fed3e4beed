using System.Configuration;
using SourceCode.Security.OAuth;

namespace SourceCode.Web.Api.Common.DataContexts
{
	/// <summary/>
	public struct OAuthSettings
	{
		/// <summary/>
		public string AuthorizationUrl { get; }
		
		/// <summary/>
		public string TokenUrl { get; }
		
		/// <summary/>
		public string ClientID { get; }
		
		/// <summary/>
		public string Realm { get; }

		/// <summary/>
		public OAuthSettings(OAuthResource resource)
		{
			// Realm comes from the "Audience" app setting; null when that setting is missing.
			Realm = ConfigurationManager.AppSettings["Audience"];
			ClientID = ConfigurationManager.AppSettings["ClientID"];

			AuthorizationUrl = resource?.AuthorizationEndpoint ?? "https://";
			TokenUrl = resource?.TokenEndpoint ?? "https://";
		}
	}
}
