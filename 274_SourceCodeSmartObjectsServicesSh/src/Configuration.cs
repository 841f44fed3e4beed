namespace SourceCode.SmartObjects.Services.SharePoint.Integration
{
    using System.Security;

    /// <summary>
    /// SharePoint connection parameters and configuration
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// SharePoint User Name
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// SharePoint User Password
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>
        /// OAuthToken
        /// </summary>
        public string OAuthToken { get; set; }

        /// <summary>
        /// Request timeout
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Indicates if it is Impersonation mode or Integrated mode
        /// </summary>
        public bool Impersonate { get; set; }

        /// <summary>
        /// Gets or sets the SQL connection string.
        /// </summary>
        /// <value>
        /// SQL connection string.
        /// </value>
        public string SQLConnString { get; set; }

        /// <summary>
        /// Gets or sets the SQL Designer connection string.
        /// </summary>
        /// <value>
        /// SQL Designer connection string.
        /// </value>
        public string SQLDesignerConnString { get; set; }

        /// <summary>
        /// Gets or sets the Host Server connection string.
        /// </summary>
        /// <value>
        /// Host Server connection string.
        /// </value>
        public string HostServerConnString { get; set; }

        /// <summary>
        /// Gets or sets the Workflow Server connection string.
        /// </summary>
        /// <value>
        /// Workflow Server connection string.
        /// </value>
        public string WorkflowServerConnString { get; set; }

        /// <summary>
        /// Gets or sets if the common object caching is enabled
        /// </summary>
        public bool EnableCommonSmartObjectCaching { get; set; }

        /// <summary>
        /// Gets or sets if the unsupported list caching is enabled.
        /// </summary>
        public bool EnableUnsupportedListCaching { get; set; }

        /// <summary>
        /// Gets or sets the caching period length in minutes for the common smartobjects
        /// </summary>
        public int SmartObjectCommonCachingExpiration { get; set; }

        /// <summary>
        /// Gets or sets the caching period length in minutes for the unsupported list information
        /// </summary>
        public int UnsupportedListCachingExpiration { get; set; }
    }
}
