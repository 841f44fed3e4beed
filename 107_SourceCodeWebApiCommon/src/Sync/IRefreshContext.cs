using SourceCode.Security.OAuth;
using System.Collections.Generic;

namespace SourceCode.Web.Api.Common.Sync
{
	/// <summary>
	/// Interface for sync/refresh
	/// </summary>
	public interface IRefreshContext
	{
		/// <summary>
		/// Check if refresh needed
		/// </summary>
		/// <param name="inputs"></param>
		/// <returns></returns>
		RefreshResponse CheckForRefresh(RefreshInput inputs);
		/// <summary>
		/// Deserialize incoming body to Dictionary
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		IDictionary<string, string> DeserializeDictionary(string json);
		/// <summary>
		/// Get the validation resources
		/// </summary>
		/// <returns></returns>
		List<OAuthResource> GetOAuthValidationResources();
	}
}
