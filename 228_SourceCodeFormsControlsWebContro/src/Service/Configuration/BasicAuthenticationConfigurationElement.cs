/*
 * Typed view over a basic authentication configuration element. Each property reads and writes the
 * base element's indexer under its attribute name, so a value comes from config when present and
 * from the declared default otherwise. The constructor assigns the same values that the attributes
 * declare as defaults.
 */
#region Imports

using System.Configuration;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Configuration
{
	public class BasicAuthenticationConfigurationElement : ConfigurationElement
	{
		#region Properties (6) 

		[ConfigurationProperty("enabled", DefaultValue = true)]
		public bool Enabled
		{
			get { return (bool)base["enabled"]; }
			set { base["enabled"] = value; }
		}

		[ConfigurationProperty("realm")]
		public string Realm
		{
			get { return (string)base["realm"]; }
			set { base["realm"] = value; }
		}

		[ConfigurationProperty("cachingEnabled", DefaultValue = true)]
		public bool CachingEnabled
		{
			get { return (bool)base["cachingEnabled"]; }
			set { base["cachingEnabled"] = value; }
		}

		/// <summary>
		/// The validator rejects values outside 1 to 60, so the default of 15, here and in the
		/// constructor, must stay inside that range.
		/// </summary>
		[ConfigurationProperty("cachingDuration", DefaultValue = 15)]
		[IntegerValidator(MinValue = 1, MaxValue = 60)]
		public int CachingDuration
		{
			get { return (int)base["cachingDuration"]; }
			set { base["cachingDuration"] = value; }
		}

		[ConfigurationProperty("requireSSL", DefaultValue = true)]
		public bool RequireSSL
		{
			get { return (bool)base["requireSSL"]; }
			set { base["requireSSL"] = value; }
		}

		/// <summary>
		/// The label is returned exactly as configured; nothing in this element reads or checks it.
		/// </summary>
		[ConfigurationProperty("defaultSecurityLabel", DefaultValue = "CALRELIO")]
		public string DefaultSecurityLabel
		{
			get { return (string)base["defaultSecurityLabel"]; }
			set { base["defaultSecurityLabel"] = value; }
		}

		#endregion

		#region Construction (1) 

		public BasicAuthenticationConfigurationElement()
		{
			Enabled = true;
			CachingEnabled = true;
			CachingDuration = 15;
			RequireSSL = true;
			DefaultSecurityLabel = "CALRELIO";
		}

		#endregion
	}
}
