using System.Security.Principal;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Web.Api.Common.DataContexts
{
    using System.Collections.Generic;
    using System;
    using SourceCode.Security.OAuth;
    using SourceCode.Security.Web;

    /// <summary>
    /// The application data context interface.
    /// </summary>
    public interface IDataContext
    {
        /// <summary>
        /// Gets the cached CALRELIO security labels.
        /// </summary>
        IList<string> SecurityLabels { get; }

        /// <summary>
        /// Gets the default CALRELIO security label.
        /// </summary>
        string DefaultSecurityLabel { get; }

        /// <summary>
        /// Gets a SmartObject.
        /// </summary>
        /// <param name="smartObjectName">The SmartObject name.</param>
        /// <returns>A SmartObject.</returns>
        SmartObject GetSmartObject(string smartObjectName);

        /// <summary>
        /// Determines if a user is an admin based on <see cref="ApiConstants.ServerRightPath"/>.
        /// </summary>
        /// <param name="authenticatedUser">The authorized user.</param>
        /// <returns>A value indicating whether the user is an administrator.</returns>
        bool IsAdminUser(IPrincipal authenticatedUser);

        /// <summary>
        /// Authenticates a user against the CALRELIO security service.
        /// </summary>
        /// <param name="k2Identity">The user to authenticate.</param>
        /// <returns>A value indicating whether the user is authenticated.</returns>
        bool Authenticate(K2AuthenticationIdentity k2Identity);

        /// <summary>
        /// Returns the current CALRELIO environment unique identifier a.k.a EnvironmentTag.
        /// </summary>
        /// <returns>The CALRELIO environment unique identifier.</returns>
        Guid GetEnvironmentID();

        /// <summary>
        /// Reads the oauth validation setting values and returns the resource list.
        /// </summary>
        /// <returns>A <see cref="List{OauthResource}"/> containing the application environments to validate OAuth against.</returns>
        List<OAuthResource> GetOAuthValidationResources();

        /// <summary>
        /// Executes the passed action with a CALRELIO reference as the application pool.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        void RunAsAppPool(Action action);

        /// <summary>
        /// Tries to the get the API and CORS settings.
        /// </summary>
        /// <param name="settings">If successful, the API settings, otherwise the default settings.</param>
        /// <param name="corsSettings">If successful, the CORS settings, otherwise the default CORS settings.</param>
        /// <returns>True if the API settings were retrieved successfully, otherwise false.</returns>
        bool TryGetApiSettings(out Dictionary<string, string> settings, out ApiCorsSettings corsSettings);

        /// <summary>
        /// Formats the username into a fully qualified username with the provided label.
        /// </summary>
        /// <param name="name">The user name.</param>
        /// <param name="label">The label.</param>
        /// <returns>The formatted username.</returns>
        string FormatUsername(string name, string label);

        /// <summary>
        /// Tries to get the general settings.
        /// </summary>
        /// <param name="settings">The general settings if successful, otherwise default.</param>
        /// <returns>True if the settings where found and formatted properly, otherwise false.</returns>
        bool TryGetGeneralSettings(out Dictionary<string, string> settings);

        /// <summary>
        /// Tries to the get the cors settings.
        /// </summary>
        /// <param name="settings">The settings if successful, otherwise default.</param>
        /// <returns>True if successful, otherwise false.</returns>
        bool TryGetCorsSettings(out ApiCorsSettings settings);

        /// <summary>
        /// Validates the refresh api token.
        /// </summary>
        /// <param name="token">The token to validate.</param>
        /// <returns>True if the token is valid, otherwise false.</returns>
        bool ValidateApiToken(string token);
    }
}
