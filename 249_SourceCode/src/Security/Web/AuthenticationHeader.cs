namespace SourceCode.Security.Web
{
    /// <summary>
    /// A user name and the token that carries the user's password, as a forms ticket holds them.
    /// </summary>
    public class AuthenticationHeader
    {
        public string UserName { get; set; }

        public string Token { get; set; }
    }
}
