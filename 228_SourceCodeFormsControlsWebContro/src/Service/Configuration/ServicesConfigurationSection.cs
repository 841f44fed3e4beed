/*
 * Root configuration section exposing inclusion rules and basic authentication settings. Current
 * obtains the section named "sourceCode.services" through a helper that receives two thread-static
 * slots by reference. Each child element accessor caches its result in an instance field on first
 * read.
 */
#region Imports

using System;
using System.Configuration;
using System.ServiceModel;
using System.Web.Configuration;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Configuration
{
	public class ServicesConfigurationSection : ConfigurationSection
	{
		#region Fields (2) 

		[ThreadStatic]
		private static OperationContext _currentOperation;
		[ThreadStatic]
		private static ServicesConfigurationSection _currentSection;

		#endregion

		#region Properties (3) 

		public static ServicesConfigurationSection Current
		{
			// If the section is absent, the factory returns a new section with all defaults
			// instead of null.
			get { return Helpers.GetOperationSingleton(ref _currentSection, ref _currentOperation, () => (ServicesConfigurationSection)WebConfigurationManager.GetSection("sourceCode.services") ?? new ServicesConfigurationSection()); }
		}

		[ConfigurationProperty("inclusions")]
		public InclusionConfigurationElementCollection Inclusions
		{
			get
			{
				if (_inclusions == null)
				{
					_inclusions = (InclusionConfigurationElementCollection)base["inclusions"];
					// After the first read, the cached field is returned without consulting the
					// base indexer again; the same holds for basic authentication below.
					if (_inclusions == null) _inclusions = new InclusionConfigurationElementCollection();
				}
				return _inclusions;
			}
		}
		private InclusionConfigurationElementCollection _inclusions;

		[ConfigurationProperty("basicAuthentication")]
		public BasicAuthenticationConfigurationElement BasicAuthentication
		{
			get
			{
				if (_basicAuthentication == null)
				{
					_basicAuthentication = (BasicAuthenticationConfigurationElement)base["basicAuthentication"];
					if (_basicAuthentication == null) _basicAuthentication = new BasicAuthenticationConfigurationElement();
				}
				return _basicAuthentication;
			}
		}
		private BasicAuthenticationConfigurationElement _basicAuthentication;

		#endregion
	}
}
