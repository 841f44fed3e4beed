namespace SourceCode.Data.Configuration
{
	using System;
	using System.Configuration;

	/// <summary>Represents a configuration element containing exception factory settings.</summary>
	public class ExceptionFactoryConfigurationElement : ConfigurationElement
	{
		string _name;

		/// <summary>Gets the name.</summary>
		/// <value>The name.</value>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get { return _name ?? (_name = (string) base["name"]); }
		}

		string _factoryType;

		/// <summary>Gets the type from which instances are created.</summary>
		/// <value>The type of the factory.</value>
		[ConfigurationProperty("factoryType", IsRequired = true)]
		public string FactoryType
		{
			get { return _factoryType ?? (_factoryType = (string) base["factoryType"]); }
		}

		/// <summary>
		/// The factory is registered under Name. A type that cannot be resolved, or that does not
		/// implement IDataExceptionFactory, is skipped silently.
		/// </summary>
		internal void CreateFactory(RadixNode<char, IDataExceptionFactory> tree)
		{
			try
			{
				Type type;

				if ((type = Type.GetType(FactoryType)) == null)
					return;

				IDataExceptionFactory factory;

				if ((factory = Activator.CreateInstance(type) as IDataExceptionFactory) == null)
					return;

				tree.Add(Name, factory);
			}
			catch (Exception exception)
			{
				// Errors here, such as a failed constructor or a duplicate Name in the tree, are
				// swallowed so that misconfiguration never replaces the exception being
				// translated.
				exception.Suppress("Don't cause additional exceptions due to bad configuration.");
			}
		}
	}
}
