// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
namespace Microsoft.Graph
{
    public class PasswordProfile
    {
        public string Password { get; set; }

        public bool? ForceChangePasswordNextSignIn { get; set; }
    }
}
