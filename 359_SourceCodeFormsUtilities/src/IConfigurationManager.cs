namespace SourceCode.Forms.Utilities
{
	using System.Collections.Specialized;

	/// <summary>
	/// Interface to wrap up the configuration manager
	/// </summary>
	public interface IConfigurationManager
	{
		/// <summary>
		/// Gets the application settings.
		/// </summary>
		/// <value>The application settings.</value>
		NameValueCollection AppSettings { get; }
	}
}
