using System.Web.Profile;

namespace SourceCode.WorkSpace.Web
{
    /// <summary>
    /// The workspace user's profile (the site's profile section inherits it): the credentials a
    /// Forms user opens the host server with (CurrentUser, Access and SecurityLabel) and the
    /// user's domain.
    /// </summary>
    public class WebProfile : ProfileBase
    {
        public static WebProfile GetProfile(string userName)
        {
            return (WebProfile)Create(userName);
        }

        public static WebProfile GetProfile(string userName, bool isAuthenticated)
        {
            return (WebProfile)Create(userName, isAuthenticated);
        }

        public virtual string CurrentUser
        {
            get { return (string)GetPropertyValue("CurrentUser"); }
            set { SetPropertyValue("CurrentUser", value); }
        }

        public virtual string Access
        {
            get { return (string)GetPropertyValue("Access"); }
            set { SetPropertyValue("Access", value); }
        }

        public virtual string SecurityLabel
        {
            get { return (string)GetPropertyValue("SecurityLabel"); }
            set { SetPropertyValue("SecurityLabel", value); }
        }

        public virtual string Domain
        {
            get { return (string)GetPropertyValue("Domain"); }
            set { SetPropertyValue("Domain", value); }
        }
    }
}
