namespace SourceCode.WebDesigner.ServerProvider
{
  /// <summary>
  /// This is to store third-party credentials for connecting to SmartObject
  /// </summary>
  public class SecondaryAuthenticationCredentials
  {
    /// <summary>
    /// Plain settable holder with no validation, so any field may be null when read.
    /// </summary>
    public string Username { get; set; }
    public string Password { get; set; }
    public bool CacheCredentials { get; set; }
    public string AuthData { get; set; }
    public string ProviderName { get; set; }
  }
}
