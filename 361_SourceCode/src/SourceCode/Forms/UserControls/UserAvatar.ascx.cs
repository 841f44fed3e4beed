/*
 * Renders a user's avatar card: it picks which user to show, reads that user's properties through
 * ConnectionClass, and fills the name, display-name, email and logout elements declared in the
 * markup. Page_Load only calls LoadDetails, so every public property must be set before it runs.
 * The chosen avatar URL reaches client script as a serialized data-options attribute on the
 * control. With IsMe set, the current user replaces UserK2FQN, the mail link copies the user
 * instead of addressing them, and the logout link may be shown.
 */
using System;
using Resources;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using SourceCode.Forms.AppFramework;
using SourceCode.SmartObjects.Management;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Authoring;
using DataColumn = System.Data.DataColumn;
using DataTable = System.Data.DataTable;
using Panel = SourceCode.Forms.Authoring.Panel;
using SourceCode.Forms.Web.Controls;

namespace SourceCode.Forms.UserControls
{
    public partial class UserAvatar : UserControl
    {
        #region Public Properties

        public string UserDisplayName { get; set; }
        // ReSharper disable once InconsistentNaming
        public string UserK2FQN { get; set; }

        public string AdditionalIconCssClass { get; set; }
        public string CssClass { get; set; }
        /// <summary>
        /// Defaults to true. InitializeLogoutButton overwrites it with false when
        /// ConnectionClass.IsWindows is set, and it is only read when IsMe is true.
        /// </summary>
        public Boolean ShowLogout { get; set; } = true;
        public Boolean IsMe
        {
            get { return _isMe; }
            set { _isMe = value; }
        }
        public string LogoutUrl { get; set; }

        #endregion

        #region Public Methods
        
        private bool _isMe = false;

        internal void Page_Load()
        {
            LoadDetails();
        }
        #endregion
        #region Protected Methods

        private void UserAvatar_PreRender(object sender, EventArgs e)
        {

        }

        protected void Page_PreRender(object sender, EventArgs e)
        {
            
        }

        private void LoadDetails()
        {
            Dictionary<String, Object> options = new Dictionary<string, object>();
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // CSS classes are appended after a space to whatever class the markup already set, so
            // a control with no earlier class ends up with a leading space before the new class.
            if (!String.IsNullOrEmpty(CssClass))
            {
                String existingClass = MainControl.Attributes["class"];
                MainControl.Attributes["class"] = existingClass + " " + CssClass;
            }
            if (!String.IsNullOrEmpty(AdditionalIconCssClass))
            {
                String existingClass = AvatarImageSmall.Attributes["class"];
                AvatarImageSmall.Attributes["class"] = existingClass + " " + AdditionalIconCssClass;
            }
            String k2Fqn = UserK2FQN;
            if (this.IsMe) {
                k2Fqn = ConnectionClass.GetCurrentUser();
            }
            Dictionary <String, Object> props = ConnectionClass.GetUserProperties(k2Fqn);
            String fliendlyName = ConnectionClass.GetUserFriendlyName(props);
            // Falls back to the raw user identifier when no friendly name can be derived from the
            // properties.
            if (String.IsNullOrEmpty(fliendlyName)) {
                fliendlyName = k2Fqn;
            }
            String avatar = getUserAvatar(props);
            options["avatarUrl"] = avatar;
            // The logout link starts hidden. Only InitializeLogoutButton, reached for IsMe with a
            // known user, can show it again.
            LogoutLink.Visible = false;
            // A null identifier means no user was resolved. The name then shows the not-logged-in
            // text, and the email link and labels keep their markup content.
            if (k2Fqn != null)
            {
                AvatarName.Attributes.Add("title", k2Fqn);
                AvatarName.InnerText = fliendlyName;
                if (this.IsMe)
                {
                    InitializeLogoutButton();
                }
                string email = props.ContainsKey("Email") ? props["Email"].ToString() : string.Empty;
                EmailLink.Url = GetEmailToUrl(email, this.IsMe);
                EmailLink.Text = Resources.CommonPhrases.SendLinkText;
                // Prefers the DisplayName property over the friendly name, which may itself
                // already be the raw identifier.
                LblDisplayName.InnerText = props.ContainsKey("DisplayName") ? props["DisplayName"].ToString() : fliendlyName;
                LblEmail.InnerText = email;
            }
            else {
                AvatarName.InnerText = Resources.CommonPhrases.NotLoggedInText;
            }
            if (options.Count > 0) {
                // options always holds avatarUrl at this point, so data-options is written every
                // time. Its value serializes as null when neither avatar property exists.
                this.Attributes.Add("data-options", serializer.Serialize(options));
            }
        }

        /// <summary>
        /// Builds a mailto link with a fixed subject. For isMe the percent-escaped address goes
        /// into a cc parameter and the recipient stays empty; otherwise the address becomes the
        /// recipient. A null or empty address yields the link with neither.
        /// </summary>
        internal static string GetEmailToUrl(string emailAddress, bool isMe)
        {
            string addressTo = string.Empty;
            string addressCc = string.Empty;
            if (!string.IsNullOrEmpty(emailAddress))
            {
                if (isMe)
                {
                    addressCc = string.Format("&cc={0}", Uri.EscapeDataString(emailAddress));
                }
                else
                {
                    addressTo = Uri.EscapeDataString(emailAddress);
                }
            }

            return string.Format("mailto:{0}?Subject=CALRELIO%20Designer{1}", addressTo, addressCc);
        }

        private void InitializeLogoutButton()
        {
            if (ConnectionClass.IsWindows)
            {
                ShowLogout = false;
            }
            LogoutLink.Visible = ShowLogout;
            LogoutLink.Url = Page.ResolveUrl(ConnectionClass.FormsLogoutUrl);
            LogoutLink.Text = CommonPhrases.LogoutText;
        }

        private void loadMyDetails()
        {
            
        }

        #endregion

        /// <summary>
        /// Returns AvatarURL when present, else ProfileImageURL, else null. The first key wins even
        /// when both exist.
        /// </summary>
        private String getUserAvatar(Dictionary<string, Object> props)
        {
            if (props.ContainsKey("AvatarURL"))
            {
                return props["AvatarURL"].ToString();
            }
            else
            {
                if (props.ContainsKey("ProfileImageURL"))
                {
                    return props["ProfileImageURL"].ToString();
                }
            }
            return null;
        }

    }
}
