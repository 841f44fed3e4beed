namespace SourceCode.Security.Web
{
    /// <summary>
    /// A user name and password read from an authentication header.
    /// </summary>
    public class AuthenticationCredentials
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
