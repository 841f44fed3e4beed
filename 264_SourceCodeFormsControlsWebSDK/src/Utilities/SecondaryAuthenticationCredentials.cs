namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
  /// <summary>
  /// Class to pass required credentials to secondary authentication process.
  /// </summary>
  public class SecondaryAuthenticationCredentials
  {
    /// <summary>
    /// Username required for secondary authentication.
    /// </summary>
    public string Username { get; set; }
    /// <summary>
    /// Password required for secondary authentication.
    /// </summary>
    public string Password { get; set; }
    /// <summary>
    /// Specify whether required credentials should be cached for future secondary authenication attempts.
    /// </summary>
    public bool CacheCredentials { get; set; }
    /// <summary>
    /// Any additional data required for secondary authentication.
    /// </summary>
    public string AuthData { get; set; }
    /// <summary>
    /// Specific label for which authentication provider to be used for the secondary authentication.
    /// </summary>
    public string ProviderName { get; set; }
  }
}
