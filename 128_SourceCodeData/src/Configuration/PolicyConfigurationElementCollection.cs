namespace SourceCode.Data.Configuration
{
	using System.Configuration;

	/// <summary>Exposes a collection of <see cref="PolicyConfigurationElement"/> instances contained within a configuration section.</summary>
	public class PolicyConfigurationElementCollection : ConfigurationElementCollection
	{
		/// <summary>Creates a new <see cref="PolicyConfigurationElement"/>.</summary>
		/// <returns>A new <see cref="PolicyConfigurationElement"/>.</returns>
		protected override ConfigurationElement CreateNewElement()
		{
			return new PolicyConfigurationElement();
		}

		/// <summary>Gets the element key for a specified configuration element when overridden in a derived class.</summary>
		/// <param name="element">The <see cref="PolicyConfigurationElement"/> to return the key for.
		/// </param>
		/// <returns>An <see cref="string"/> that acts as the key for the specified <see cref="PolicyConfigurationElement"/>.</returns>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// A direct cast, so only PolicyConfigurationElement instances may be keyed. The key is
			// Name, and it is required.
			return ((PolicyConfigurationElement) element).Name;
		}
	}
}
