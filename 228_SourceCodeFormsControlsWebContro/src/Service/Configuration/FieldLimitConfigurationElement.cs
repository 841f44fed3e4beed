/*
 * Holds three limits, for binary, string and XML fields, read from attributes on one configuration
 * element. Each limit is kept as a string rather than a number, which lets the word "Unlimited" be
 * the default. Nothing here parses or checks the values.
 */
#region Imports

using System.Configuration;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Configuration
{
	public class FieldLimitConfigurationElement : ConfigurationElement
	{
		#region Properties (3) 

		[ConfigurationProperty("binaryField", DefaultValue = "Unlimited", IsRequired = false)]
		public string BinaryFieldLimit
		{
			get { return (string)base["binaryField"]; }
			set { base["binaryField"] = value; }
		}

		[ConfigurationProperty("stringField", DefaultValue = "Unlimited", IsRequired = false)]
		public string StringFieldLimit
		{
			get { return (string)base["stringField"]; }
			set { base["stringField"] = value; }
		}

		[ConfigurationProperty("xmlField", DefaultValue = "Unlimited", IsRequired = false)]
		public string XmlFieldLimit
		{
			get { return (string)base["xmlField"]; }
			set { base["xmlField"] = value; }
		}

		#endregion

		#region Construction (1) 

		/// <summary>
		/// Assigns the same "Unlimited" defaults that the attributes declare.
		/// </summary>
		public FieldLimitConfigurationElement()
		{
			BinaryFieldLimit = "Unlimited";
			StringFieldLimit = "Unlimited";
			XmlFieldLimit = "Unlimited";
		}

		#endregion
	}
}
