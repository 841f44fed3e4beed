using System.Collections.Generic;
using SourceCode.Security.OAuth;
using SourceCode.Web.Api.Common.Sync;

namespace SourceCode.Web.Api.Common.Sync
{
    /// <summary>
    /// The application settings refresh interface.
    /// </summary>
    public interface IRefreshContext
    {
        /// <summary>
        /// Determines if the environment settings need to be refreshed or replaced.
        /// </summary>
        /// <param name="inputs">The environment settings to compare against.</param>
        /// <returns>The result of the environment refresh check.</returns>
        RefreshResponse CheckForRefresh(RefreshInput inputs);

        /// <summary>
        /// Deserializes simple JSON into a <see cref="IDictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="json">The simple JSON to deserialize.</param>
        /// <returns>A <see cref="IDictionary{TKey,TValue}"/> representing the json.</returns>
        IDictionary<string, string> DeserializeDictionary(string json);

        /// <summary>
        /// Gets the oauth resource list from the environment.
        /// </summary>
        /// <returns>A <see cref="List{OauthResource}"/> representing the application environments.</returns>
        List<OAuthResource> GetOAuthValidationResources();
    }
}
