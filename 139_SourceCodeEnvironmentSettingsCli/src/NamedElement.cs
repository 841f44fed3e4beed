namespace SourceCode.EnvironmentSettings.Client
{
	using System.Configuration;

	/// <summary>
	/// Base class for our named configuration elements such as the Components.
	/// </summary>
	public class NamedElement : ConfigurationElement
	{
		public NamedElement()
		{ }

		public NamedElement(string name)
		{
			Name = name;
		}

		#region Configuration Attributes
		/// <summary>
		/// The key of the element within its collection; it must be present in configuration.
		/// </summary>
		[ConfigurationProperty("name", IsKey = true, IsRequired = true)]
		public string Name
		{
			get
			{
				return (string)base["name"];
			}
			set
			{
				base["name"] = value;
			}
		}
		#endregion
	}
}
