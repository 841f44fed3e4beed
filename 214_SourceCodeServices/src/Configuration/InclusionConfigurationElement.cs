/*
 * Defines one include entry of the inclusions collection, holding a required category string that
 * also serves as its unique key there.
 */
#region Namespaces.

using System.Configuration;

#endregion

namespace SourceCode.Services.Configuration
{
	public class InclusionConfigurationElement : ConfigurationElement
	{
		#region Public Properties.

		/// <summary>
		/// Gets or sets the category.
		/// </summary>
		/// <value>The category.</value>
		[ConfigurationProperty("category", IsRequired = true, IsKey = true)]
		public string Category
		{
			get { return (string)this["category"]; }
			set { this["category"] = value; }
		}

		#endregion
	}
}
