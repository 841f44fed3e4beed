#region Namespaces.

using System.Configuration;

#endregion

namespace SourceCode.Services.Configuration
{
	/// <summary>
	/// The limits are kept as strings, "Unlimited" by default. They are not parsed or checked here.
	/// </summary>
	public class FieldLimitConfigurationElement : ConfigurationElement
	{
		#region Public Properties.

		/// <summary>
		/// Gets or sets the binary field limit.
		/// </summary>
		/// <value>The binary field limit.</value>
		[ConfigurationProperty("binaryField", DefaultValue = "Unlimited", IsRequired = false)]
		public string BinaryFieldLimit
		{
			get { return (string)this["binaryField"]; }
			set { this["binaryField"] = value; }
		}

		/// <summary>
		/// Gets or sets the string field limit.
		/// </summary>
		/// <value>The string field limit.</value>
		[ConfigurationProperty("stringField", DefaultValue = "Unlimited", IsRequired = false)]
		public string StringFieldLimit
		{
			get { return (string)this["stringField"]; }
			set { this["stringField"] = value; }
		}

		/// <summary>
		/// Gets or sets the XML field limit.
		/// </summary>
		/// <value>The XML field limit.</value>
		[ConfigurationProperty("xmlField", DefaultValue = "Unlimited", IsRequired = false)]
		public string XmlFieldLimit
		{
			get { return (string)this["xmlField"]; }
			set { this["xmlField"] = value; }
		}

		#endregion

		/// <summary>
		/// Matches the attribute defaults, so an element built in code behaves like one loaded with
		/// no attributes.
		/// </summary>
		public FieldLimitConfigurationElement()
		{
			this.BinaryFieldLimit = "Unlimited";
			this.StringFieldLimit = "Unlimited";
			this.XmlFieldLimit = "Unlimited";
		}
	}
}
