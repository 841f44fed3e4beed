/*
 * Single include entry. Its required category attribute is also the key the owning collection uses
 * to identify, replace or remove entries.
 */
#region Imports

using System.Configuration;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Configuration
{
	public class InclusionConfigurationElement : ConfigurationElement
	{
		#region Properties (1) 

		[ConfigurationProperty("category", IsRequired = true, IsKey = true)]
		public string Category
		{
			get { return (string)base["category"]; }
			set { base["category"] = value; }
		}

		#endregion
	}
}
