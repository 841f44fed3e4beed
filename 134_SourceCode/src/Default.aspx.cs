/*
 * Handles sign-in under Forms authentication. On load it first re-signs a user whose saved profile
 * credentials still validate, then localises the login control and, when a forms ticket is
 * present, authenticates from the ticket data. Authentication validates name, password and
 * security label against the management server, creates a label-prefixed membership user if
 * needed, then stores credentials in the profile and session and redirects with a custom
 * thirty-minute ticket. Other modes go straight to navigation.
 */
#region Using Directives
using System;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.WorkSpace.Web;
using SourceCode.WorkSpace.Web.ApplicationFramework;
using System.IO;
using System.Xml.Xsl;
using SourceCode.Hosting;
using SourceCode.Hosting.Exceptions;
using SourceCode.Categories.Client;
using SourceCode.SmartObjects.Management;

using SourceCode.Hosting.Client.WebService;
using SourceCode.WorkSpace.Web.Xslt;
using System.Security.Principal;
using System.Security.AccessControl;
using SourceCode.SecurityQuery.Services;
using SourceCode.Hosting.Client.WebForms;
using SourceCode.Workflow.Client;
using System.Linq.Expressions;
using System.Security.Cryptography;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Security.Web;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.WorkSpace.Web.Helpers;
#endregion

public partial class _Default : System.Web.UI.Page
{
    /// <summary>
    /// Login1_Authenticate sets this and Login1_LoggedIn saves it to the profile, so the two must
    /// run in that order within one request.
    /// </summary>
    private string CurrentUserName = "";

    protected void Page_Load(object sender, EventArgs e)
    {
        if (ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            // A non-empty identity name means an earlier sign-in exists. Its profile's stored
            // user, password and label are validated again before the sign-in is reused.
            if (HttpContext.Current.User.Identity.Name.Length > 0)
            {
                MembershipUser user = Membership.GetUser(HttpContext.Current.User.Identity.Name, true);
                if (user != null)
                {
                    WebProfile profile = WebProfile.GetProfile(user.UserName);
                    bool validated = ValidateUser(profile.CurrentUser, profile.Access, profile.SecurityLabel);
                    if (validated)
                    {
                        // RedirectFromLoginPage issues a standard forms ticket, whose user data is
                        // empty, instead of the custom ticket built by RedirectWithTicket.
                        FormsAuthentication.RedirectFromLoginPage(user.UserName, false);
                    }
                }
            }

            // This runs before Login1_Authenticate is called below, so any error text appended
            // there is added to the localised failure text rather than overwritten.
            DoFormatting();

            if (User.Identity is System.Web.Security.FormsIdentity)
            {
                // Authenticating from a ticket reuses the login handler with a fresh argument
                // object, whose Authenticated result is not read here.
                AuthenticateEventArgs args = new AuthenticateEventArgs();
                Login1_Authenticate(Login1, args);
            }
        }
        else
        {
           // Any mode other than Forms skips the login form entirely.
           Response.Redirect("Navigation/Navigation.aspx", true);
        }

    }

    /// <summary>
    /// Authenticate the user and match to k2
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Login1_Authenticate(object sender, AuthenticateEventArgs e)
    {
        try
        {
            // Compares the system.web authentication mode with the application setting. For
            // example, Windows in one and Forms in the other throws, and the catch turns this into
            // a failure message.
            AuthenticationSection authentication = (AuthenticationSection)ConfigurationManager.GetSection("system.web/authentication");
            string appSetting = System.Configuration.ConfigurationManager.AppSettings["authenticationMode"];
            if (authentication.Mode.ToString() != appSetting)
                throw new Exception(string.Format("Workspace configuration error: Authentication setup mismatch in the web.config [{0} under application settings and {1} under authentication mode]", appSetting, authentication.Mode.ToString()));

            TextBox label = (TextBox)Login1.FindControl("Label");
            Boolean validated = false;
            String m_Password = "";
            String m_Label = "";

            // With a forms ticket, the password comes from the ticket's user data, decoded by the
            // authentication handler, and the label comes from configuration. Otherwise all three
            // values come from the login form.
            if (User.Identity is System.Web.Security.FormsIdentity)
            {
                AuthenticationHeader ah = new AuthenticationHeader();
                ah.Token = ((FormsIdentity)User.Identity).Ticket.UserData;
                // Empty user data, as in a standard ticket, leaves CurrentUserName empty, so no
                // validation runs.
                if (ah.Token.Length > 0)
                {
                    AuthenticationCredentials ac = AuthenticationHandler.BuildCredentials(ah);

                    CurrentUserName = ((FormsIdentity)User.Identity).Ticket.Name;
                    m_Password = ac.Password;
                    m_Label = ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString();
                }
            }
            else
            {
                CurrentUserName = Login1.UserName;
                m_Password = Login1.Password;
                m_Label = label.Text;
            }

            if (CurrentUserName.Length > 0)
            {
                validated = this.ValidateUser(CurrentUserName, m_Password, m_Label);

                // Membership users are keyed by label and name joined with a colon. For example,
                // label L and user bob give "L:bob", so the same name under two labels gets two
                // membership users.
                string forms_identity = m_Label + @":" + CurrentUserName;

                // the forms identity prefixes the validated username with the security label
                MembershipUser muser = Membership.GetUser(forms_identity, true);
                if (validated)
                {
                    if (muser == null) //User did not authenticate with UME then create a membership automatically
                    {
                        // ensure that the default membership provider is not Active Directory
                        // if it is, we cannot used forms based authentication
                        if (Membership.Provider.Name == "AspNetActiveDirectoryMembershipProvider")
                            throw new Exception("Workspace configuration error: The membership provider must not be Active Directory whilst using forms authentication");

                        MembershipCreateStatus status;
                        // The e-mail is derived from the key, and the question and answer are
                        // fixed values. The password is the one just validated.
                        muser = Membership.CreateUser(forms_identity, m_Password, forms_identity + "@mail", "Dummy", "Data", true, Guid.NewGuid(), out status);

                        if (status != MembershipCreateStatus.Success)
                        {
                            throw new Exception("Membership could not be created: " + status.ToString());
                        }
                    }
                    // The login name is replaced by the label-prefixed key, which Login1_LoggedIn
                    // reads to find the membership user and profile.
                    Login1.UserName = forms_identity;
                    e.Authenticated = true;
                    if (muser == null)
                    {
                        muser = Membership.GetUser( forms_identity, true );
                    }
                    muser.IsApproved = true;
                    // This is called directly rather than raised by the control, so the profile
                    // update and redirect happen inside this handler.
                    Login1_LoggedIn(sender, new EventArgs());
                }
            }

        }
        catch (Exception ali)
        {
            // The name without the label prefix is put back in the box, and the message is
            // appended to the failure text and logged.
            Login1.FailureText = Login1.FailureText + " (" + ali.Message + ")";
            Login1.UserName = CurrentUserName;
            Logging.WriteToLog(Logging.CategoryType.Navigation, "Default", "Login1_Authenticate",ali.Message, Logging.LogType.Error);
        }
    }
    /// <summary>
    /// populate the profile of the logged in user.
    /// </summary>
    /// <param name="sender">login sender object</param>
    /// <param name="e">event arguments</param>
    protected void Login1_LoggedIn(object sender, EventArgs e)
    {
        string k2pass;
        string k2label;
        
        // if forms authentication then we will not be able to get the username/password/securitylabel in the login screen
        if (System.Configuration.ConfigurationManager.AppSettings["authenticationMode"] == "Forms")
        {
            WebProfile profileAuthenticate = new WebProfile();

            TextBox authenticationlabel = (TextBox)Login1.FindControl("Label");

            string activeDirectoryUserName = Login1.UserName;

            try
            {
                // try update the password and security label of the profile at login for the forms user

                try
                {
                    // For an existing profile whose stored password differs from the one typed,
                    // the membership password is changed from the stored value to the new one,
                    // keeping the two in step.
                    if (!profileAuthenticate.IsAnonymous)
                    {
                        // check if the password has changed since the last login
                        if (profileAuthenticate.Access.ToString().Length > 0 && profileAuthenticate.Access.ToString() != Login1.Password)
                        {
                            // update the UME
                            Membership.GetUser(activeDirectoryUserName, true).ChangePassword(profileAuthenticate.Access.ToString(), Login1.Password);
                        }
                    }
                    else
                    {
                        // We want to ensure that we properly create a profile object here
                        // so when we get to logged in we can do an update on the membership and profile object
                        // with the correct password
                        profileAuthenticate = WebProfile.GetProfile(activeDirectoryUserName, true); // we want to create the profile
                    }
                }
                catch
                {
                    // Any failure while syncing falls back to loading or creating the profile for
                    // the key, so the updates below still have a profile to write to.
                    profileAuthenticate = WebProfile.GetProfile(activeDirectoryUserName, true);
                }


                // The session holds the membership provider key as a string. Other pages, such as
                // the event landing page, treat a missing value as not signed in.
                Session["_globalUser"] = Membership.GetUser(activeDirectoryUserName).ProviderUserKey.ToString();
                Session["_providerName"] = Membership.Provider.Name;
                
                
                if (User.Identity is System.Web.Security.FormsIdentity)
                {
                    AuthenticationHeader ah = new AuthenticationHeader();
                    ah.Token = ((FormsIdentity)User.Identity).Ticket.UserData;
                    AuthenticationCredentials ac = AuthenticationHandler.BuildCredentials(ah);

                    k2pass = ac.Password;
                    k2label = ConfigurationManager.AppSettings["DefaultSecurityLabel"].ToString();
                }
                else
                {
                    k2pass = Login1.Password;
                    k2label = authenticationlabel.Text;
                }

                // The profile keeps the validated password and label, so a later visit can
                // revalidate them in Page_Load.
                profileAuthenticate.Access = k2pass;
                profileAuthenticate.SecurityLabel = k2label;
                profileAuthenticate.CurrentUser = CurrentUserName;
                profileAuthenticate.Domain = "";
                profileAuthenticate.Save();
                
                // use our own ticket so that we timeout after 30 minutes
                RedirectWithTicket(FormsAuthentication.GetRedirectUrl(activeDirectoryUserName, true), activeDirectoryUserName, k2pass);
            }
            catch (Exception ali)
            {
                // On failure, the message is written to the response and logged, and no redirect
                // happens.
                Response.Write(ali.Message);
                Logging.WriteToLog(Logging.CategoryType.Navigation, "Default", "Login1_LoggedIn", ali.Message, Logging.LogType.Error);
            }
            finally
            {
                // kill the object
                profileAuthenticate = null;
            }
                
        }
    }

    /// <summary>
    /// Validate the passed user and password against CALRELIO
    /// </summary>
    /// <param name="UserName">The user name</param>
    /// <param name="Password">The user's password</param>
    /// <param name="SecurityLabel">The security label</param>
    /// <returns>A boolean that is true if the user exists in the security label and false if not</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public bool ValidateUser(string UserName, string Password, string SecurityLabel)
    {
        // Builds a non-integrated primary-login connection string from the hosting settings plus
        // the given name, password and label, and returns whether the opened connection is
        // authenticated. Any exception inside the try is logged and yields false. The settings are
        // read before the try, so a missing one throws to the caller instead.
        SCConnectionStringBuilder connStringBuilder = null;
        SmartObjectManagementServer smoManagement = null;
        string connectionString = string.Empty;

        connStringBuilder = new SCConnectionStringBuilder();
        connStringBuilder.Host = ConfigurationManager.AppSettings["HostingService"].ToString();
        connStringBuilder.Port = uint.Parse(ConfigurationManager.AppSettings["HostingServicePort"].ToString());
        connStringBuilder.UserID = UserName;
        connStringBuilder.Password = Password;
        connStringBuilder.SecurityLabelName = SecurityLabel;
        connStringBuilder.Integrated = false;
        connStringBuilder.IsPrimaryLogin = true;
        connStringBuilder.AuthData = ConfigurationManager.AppSettings["ExtraAuthData"].ToString();

        bool returnValue = false;
        try
        {
            smoManagement = new SmartObjectManagementServer();
            smoManagement.CreateConnection();
            smoManagement.Connection.Open(connStringBuilder.ConnectionString);
            returnValue = smoManagement.Connection.IsAuthenticated;
            smoManagement.Connection.Close();
        }
        catch (AuthenticationException ae)
        {
            returnValue = false;
            Logging.WriteToLog(Logging.CategoryType.Navigation, "Default", "ValidateUser", ae.Message, Logging.LogType.Error);
        }
        catch(Exception e)
        {
            returnValue = false;
            Logging.WriteToLog(Logging.CategoryType.Navigation, "Default", "ValidateUser", e.Message, Logging.LogType.Error);
        }
        finally
        {
            ConnectionClass.DisposeOfBaseApi(smoManagement);
        }
        return returnValue;
    }

    /// <summary>
    /// Redirect back to the last secure page with a FormsAuthentication ticket,
    /// so that the timeout (30 minutes) is controlled here.
    /// </summary>
    private void RedirectWithTicket(string url, string userName, string password)
    {
        // Nothing happens unless both the key and IV settings exist. The token built from the name
        // and password becomes the ticket's user data, which Login1_Authenticate later decodes.
        // The ticket is persistent and expires 30 minutes after issue.
        if (System.Configuration.ConfigurationManager.AppSettings["Authentication.Key"] != null && System.Configuration.ConfigurationManager.AppSettings["Authentication.IV"] != null)
        {
            AuthenticationHeader ah = AuthenticationHandler.BuildToken(userName, password);

            string token = string.Format(ah.Token);
            bool isPersistentTicket = true;
            DateTime dtExpiry = DateTime.Now.AddMinutes(30);
            DateTime dtIssue = DateTime.Now;
            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, userName, dtIssue, dtExpiry, isPersistentTicket, token, FormsAuthentication.FormsCookiePath);

            // An existing forms sign-in is cleared first, so the new ticket replaces it.
            if (User.Identity.IsAuthenticated && User.Identity.AuthenticationType == "Forms")
            {
                FormsAuthentication.SignOut();
            }

            if (FormsAuthentication.CookiesSupported)
            {
                string encryptedTicket = RedirectWrapper.EncryptTicket(ticket);
                Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, encryptedTicket));
                Response.Redirect(FormsAuthentication.GetRedirectUrl(userName, isPersistentTicket), true);
            }
            else
            {
                // Without cookie support, the ticket is passed to
                // RedirectWrapper.FormatRedirectUrl together with the return address instead of
                // being stored in a cookie.
                Response.Redirect(RedirectWrapper.FormatRedirectUrl(FormsAuthentication.GetRedirectUrl(userName, isPersistentTicket), ticket), true);
            }
        }
    }

    /// <summary>
    /// Apply the localised texts to the login control.
    /// </summary>
    private void DoFormatting()
    {
        // Each text is read from the Default global resources. A missing key makes ToString throw,
        // as does a template without a Label1 label at the last line.
        Login1.TitleText = this.GetGlobalResourceObject("Default", "LoginTitleText").ToString();
        Login1.UserNameLabelText = this.GetGlobalResourceObject("Default", "UserNameLabelText").ToString();
        Login1.PasswordLabelText = this.GetGlobalResourceObject("Default", "PasswordLabelText").ToString();
        Login1.LoginButtonText = this.GetGlobalResourceObject("Default", "LoginButtonText").ToString();
        Login1.FailureText = this.GetGlobalResourceObject("Default", "FailureText").ToString();
        System.Web.UI.WebControls.Label lblLabel = Login1.FindControl("Label1") as System.Web.UI.WebControls.Label;
        lblLabel.Text = this.GetGlobalResourceObject("Default", "SecurityLabelText").ToString();
    }
}
