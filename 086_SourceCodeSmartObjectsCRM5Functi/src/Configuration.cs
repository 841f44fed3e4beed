namespace SourceCode.SmartObjects.CRM5Functions
{
    /// <summary>
    /// The service instance's sign-in settings as the CRM functions read them: the security
    /// provider, whether the caller is impersonated, the user and password, and the connection
    /// string the SSL certificate is chosen by. The service fills it before each call.
    /// </summary>
    internal class Configuration
    {
        internal string SecurityProvider { get; set; } = "";

        internal string UserName { get; set; } = "";

        internal string Password { get; set; } = "";

        internal bool Impersonate { get; set; } = true;

        internal string ConnectionString { get; set; } = "";
    }
}
