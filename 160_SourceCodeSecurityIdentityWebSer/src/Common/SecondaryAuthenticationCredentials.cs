#region Using Directives
using System;
#endregion

namespace SourceCode.Security.Identity.WebServices.Common
{
    /// <summary>
    /// This class represents the data required to perform trust authentication
    /// based on secondary credentials.
    /// </summary>
    public class SecondaryAuthenticationCredentials
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public String Username { get; set; }
        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public String Password { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether secondary credentials should be cached and remembered or not.
        /// </summary>
        /// <value><c>true</c> if cache credentials; otherwise, <c>false</c>.</value>
        public Boolean CacheCredentials { get; set; }
        /// <summary>
        /// Gets or sets the authentication data.
        /// </summary>
        /// <value>The authentication data.</value>
        public String AuthData { get; set; }
        /// <summary>
        /// Gets or sets the name of the provider.
        /// </summary>
        /// <value>The name of the provider.</value>
        public String ProviderName { get; set; }

        #endregion
    }
}
