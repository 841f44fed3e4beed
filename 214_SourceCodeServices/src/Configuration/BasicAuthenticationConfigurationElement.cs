#region Namespaces.

using System.Configuration;

#endregion

namespace SourceCode.Services.Configuration
{
	/// <summary>
	/// The cachingDuration validator limits it to 1 through 60 minutes. With caching on, a login
	/// stays valid in the cache for that long.
	/// </summary>
	public class BasicAuthenticationConfigurationElement : ConfigurationElement
	{
		#region Public Properties.

		/// <summary>
		/// Gets or sets a value indicating whether SourceCode.Service.Runtime services should respond to Basic Authentication.
		/// </summary>
		/// <value><c>true</c> if HTTP Basic authentication is supported; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("enabled", DefaultValue = true)]
		public bool Enabled
		{
			get { return (bool)this["enabled"]; }
			set { this["enabled"] = value; }
		}
		/// <summary>
		/// Gets/sets the realm sent back to the client when sending WWW-Authenticate headers.
		/// </summary>
		/// <value>The realm.</value>
		[ConfigurationProperty("realm")]
		public string Realm
		{
			get { return (string)this["realm"]; }
			set { this["realm"] = value; }
		}
		/// <summary>
		/// Gets/sets whether client credentials should be cached.
		/// </summary>
		/// <value>The caching enabled.</value>
		[ConfigurationProperty("cachingEnabled", DefaultValue = true)]
		public bool CachingEnabled
		{
			get { return (bool)this["cachingEnabled"]; }
			set { this["cachingEnabled"] = value; }
		}
		/// <summary>
		/// Gets/sets the duration in minutes to cache client credentials.
		/// </summary>
		/// <value>The caching duration.</value>
		[ConfigurationProperty("cachingDuration", DefaultValue = 15)]
		[IntegerValidator(MinValue = 1, MaxValue = 60)]
		public int CachingDuration
		{
			get { return (int)this["cachingDuration"]; }
			set { this["cachingDuration"] = value; }
		}
		/// <summary>
		/// Gets/sets whether basic authentication should require SSL.
		/// </summary>
		/// <value><c>true</c> if SSL is required; otherwise, <c>false</c>.</value>
		[ConfigurationProperty("requireSSL", DefaultValue = true)]
		public bool RequireSSL
		{
			get { return (bool)this["requireSSL"]; }
			set { this["requireSSL"] = value; }
		}
		/// <summary>
		/// Gets/sets the default security label.
		/// </summary>
		/// <value>The default security label.</value>
		[ConfigurationProperty("defaultSecurityLabel",DefaultValue = "CALRELIO")]
		public string DefaultSecurityLabel
		{
			get { return (string)this["defaultSecurityLabel"]; }
			set { this["defaultSecurityLabel"] = value; }
		}
		#endregion

		/// <summary>
		/// Mirrors the attribute defaults. If a default changes in one place and not the other,
		/// elements built in code and elements loaded from config will differ.
		/// </summary>
		public BasicAuthenticationConfigurationElement()
		{
			this.Enabled = true;
			this.CachingEnabled = true;
			this.CachingDuration = 15;
			this.RequireSSL = true;
			// Used by ValidateUser when the user name carries no label of its own.
			this.DefaultSecurityLabel = "CALRELIO";
		}
	}
}
