// Stand-in (see the project file): the settings every authentication scheme has.
namespace Microsoft.Owin.Security
{
    public abstract class AuthenticationOptions
    {
        protected AuthenticationOptions(string authenticationType)
        {
            Description = new AuthenticationDescription();
            AuthenticationType = authenticationType;
            AuthenticationMode = AuthenticationMode.Active;
        }

        public string AuthenticationType
        {
            get { return Description.AuthenticationType; }
            set { Description.AuthenticationType = value; }
        }

        public AuthenticationMode AuthenticationMode { get; set; }

        public AuthenticationDescription Description { get; set; }
    }
}
