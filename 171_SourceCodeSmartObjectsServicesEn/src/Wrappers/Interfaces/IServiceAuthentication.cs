namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// IServiceAuthentication interface.
    /// </summary>
    public interface IServiceAuthentication
    {
        #region Properties

        /// <summary>
        /// Read-only here, unlike OAuthToken; this is the kind of id
        /// IK2Data.GetElementIdFromOAuthResource accepts.
        /// </summary>
        string OAuthResourceId { get; }

        /// <summary>
        /// OAuth token
        /// </summary>
        string OAuthToken { get; set; }

        #endregion Properties
    }
}
