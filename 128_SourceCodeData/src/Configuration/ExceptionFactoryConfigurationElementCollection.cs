namespace SourceCode.Data.Configuration
{
	using System.Configuration;

	/// <summary>Exposes a collection of <see cref="ExceptionFactoryConfigurationElement"/> instances contained within a configuration section.</summary>
	public class ExceptionFactoryConfigurationElementCollection : ConfigurationElementCollection
	{
		/// <summary>Creates a new <see cref="ConfigurationElement"/>.</summary>
		/// <returns>A new <see cref="ExceptionFactoryConfigurationElement"/>.</returns>
		protected override ConfigurationElement CreateNewElement()
		{
			return new ExceptionFactoryConfigurationElement();
		}

		/// <summary>Gets the element key for a specified configuration element when overridden in a derived class.</summary>
		/// <param name="element">The <see cref="ExceptionFactoryConfigurationElement"/> to return the key for.
		/// </param>
		/// <returns>An <see cref="object"/> that acts as the key for the specified <see cref="ConfigurationElement"/>.</returns>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// An element of any other type yields a null key rather than a cast exception.
			return (element as ExceptionFactoryConfigurationElement)?.Name;
		}
	}
}
