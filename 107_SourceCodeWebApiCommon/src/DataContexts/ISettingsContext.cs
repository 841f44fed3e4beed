using SourceCode.Security.Web;

namespace SourceCode.Web.Api.Common.DataContexts
{
	/// <summary>
	/// Represents a settings collection that can be expanded into more complex setting types as the API continues to evolve.
	/// </summary>
	public interface ISettingsContext
	{
		/// <summary>
		/// The name of the application this API represents. Can be configured or specified via settings.
		/// </summary>
		string ApplicationName { get; }
		/// <summary>
		/// OAuth settings for the application.
		/// </summary>
		OAuthSettings OAuth { get; set; }
		/// <summary>
		/// Value indicating whether the API application is enabled.
		/// </summary>
		bool IsEnabled { get; set; }
		/// <summary>
		/// CORS stuff.
		/// </summary>
		ApiCorsSettings CorsSettings { get; }
		/// <summary>
		/// Reloads the settings from the specified data context.
		/// </summary>
		/// <param name="dataContext"></param>
		void Reload(IDataContext dataContext);
	}
}
