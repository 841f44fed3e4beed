/*
 * Exposes the sourceCode.services configuration section, with lazily read inclusion and Basic
 * authentication settings. Current obtains the section through a helper keyed on per-thread
 * fields, and falls back to a new default section when none is configured.
 */
#region Namespaces.

using System;
using System.Configuration;
using System.ServiceModel;
using System.Web.Configuration;

#endregion

namespace SourceCode.Services.Configuration
{
	public class ServicesConfigurationSection : ConfigurationSection
	{
		#region Instance Fields.

		/// <summary>
		/// Thread-static storage passed by reference to the helper in Current, so each thread keeps
		/// its own section and the operation it was obtained for.
		/// </summary>
		[ThreadStatic]
		private static OperationContext _currentOperation;

		[ThreadStatic]
		private static ServicesConfigurationSection _currentSection;

		private InclusionConfigurationElementCollection _inclusions;
		private BasicAuthenticationConfigurationElement _basicAuthentication;
		#endregion

		#region Public Properties.

		/// <summary>
		/// Gets the current.
		/// </summary>
		/// <value>The current.</value>
		public static ServicesConfigurationSection Current
		{
			get
			{
				// When GetSection finds no sourceCode.services section, a new section with default
				// child elements is used instead.
				return Helpers.GetOperationSingleton<ServicesConfigurationSection>(ref _currentSection, ref _currentOperation, () => (ServicesConfigurationSection)WebConfigurationManager.GetSection("sourceCode.services") ?? new ServicesConfigurationSection());
			}
		}

		/// <summary>
		/// Gets the inclusions.
		/// </summary>
		/// <value>The inclusions.</value>
		[ConfigurationProperty("inclusions")]
		public InclusionConfigurationElementCollection Inclusions
		{
			get
			{
				if (_inclusions == null)
				{
					_inclusions = (InclusionConfigurationElementCollection)this["inclusions"];
					if (_inclusions == null)
					{
						_inclusions = new InclusionConfigurationElementCollection();
					}
				}
				return _inclusions;
			}
		}
		/// <summary>
		/// Gets the basic authentication configuration element.
		/// </summary>
		/// <value>The basic authentication configuration element.</value>
		[ConfigurationProperty("basicAuthentication")]
		public BasicAuthenticationConfigurationElement BasicAuthentication
		{
			get
			{
				// Read once per section instance; a missing element is replaced by one whose
				// constructor turns Basic auth and RequireSSL on and enables caching for 15
				// minutes.
				if (_basicAuthentication == null)
				{
					_basicAuthentication = (BasicAuthenticationConfigurationElement)this["basicAuthentication"];
					if (_basicAuthentication == null)
					{
						_basicAuthentication = new BasicAuthenticationConfigurationElement();
					}
				}
				return _basicAuthentication;
			}
		}
		#endregion
	}
}
