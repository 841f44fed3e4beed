using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web.UI.HtmlControls;
using System.Web;
using System;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Represents a control which is used to display user related data.
    /// </summary>
    [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.InputControls")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.UserCardType.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.JS.UserCardBehavior.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.CSS.UserCard.ControlPack.css")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Resources.Install.UserCardRegister.xml")]
    public class UserCard : ControlPackBase
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="UserCard"/> class.
        /// </summary>
        public UserCard() : base("SFCUserCard", "div")
        {

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Get the client type includes.
        /// </summary>
        /// <value>The client type includes.</value>
        public override ClientIncludeItem[] ClientTypeIncludes
        {
            get
            {
                // Only the stylesheet is registered as a type include, for both design time and
                // runtime.
                ClientIncludeItem clientInclude = new ClientIncludeItem { Type = IncludeType.ClientCss, IncludeDesignTime = true, IncludeRuntime = true };
                return new ClientIncludeItem[] { clientInclude };
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// The link text
        /// </summary>
        public string LinkText
        {
            get
            {
                return GetOption("linkText", string.Empty);
            }
            set
            {
                SetOption("linkText", value, string.Empty);
            }
        }

        /// <summary>
        /// The link description
        /// </summary>
        public string LinkDescription
        {
            get
            {
                return GetOption("linkDescription", string.Empty);
            }
            set
            {
                SetOption("linkDescription", value, string.Empty);
            }
        }

        /// <summary>
        /// The Show link option
        /// </summary>
        public bool ShowLink
        {
            get
            {
                // The link is hidden unless explicitly enabled.
                return GetOption("showLink", false);
            }
            set
            {
                SetOption("showLink", value, false);
            }
        }

        /// <summary>
        /// Fully qualified user name to use for populating the content
        /// </summary>
        public string FQN
        {
            get
            {
                return GetOption("fqn", string.Empty);
            }
            set
            {
                SetOption("fqn", value, string.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the control is enabled
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // The control is enabled by default; passing true as the default to SetOption
                // mirrors this getter.
                return GetOption("isEnabled", true);
            }
            set
            {
                SetOption("isEnabled", value, true);
            }
        }


        /// <summary>
        /// Gets or sets the loading text for the user card control
        /// </summary>
        public string LoadingText
        {
            get
            {
                // Falls back to the localized Resources.Loading value when no loading text option
                // has been set.
                return GetOption("loadingText", Resources.Loading);
            }
            set
            {
                SetOption("loadingText", value, Resources.Loading);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display the loading text upon loading this control
        /// </summary>
        public bool ShowLoading
        {
            get
            {
                return GetOption("showLoading", true);
            }
            set
            {
                SetOption("showLoading", value, true);
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// This member overrides <see cref="System.Web.UI.Control.CreateChildControls"/>.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The template output is placed inside this wrapper div so the card markup always sits
            // under a "stylewrapper" element, even when no template is found and the wrapper stays
            // empty.
            HtmlGenericControlInternal styleWrap = new HtmlGenericControlInternal
            {
                TagName = "div"
            };
            styleWrap.Attributes.Add("class", "stylewrapper");

            Template templateManager = base.GetTemplate("UserCard");
            // When the "UserCard" template is missing, the tokens are skipped and only the empty
            // wrapper is added.
            if (templateManager != null)
            {
                // An empty or null loading text is reset to the resource default before it is
                // written into the template, so the token never renders blank; this also stores
                // the default back as the option value.
                if (string.IsNullOrEmpty(LoadingText))
                    LoadingText = Resources.Loading;
                // The loading text is designer-supplied, so it is HTML-encoded before being
                // substituted into markup that becomes InnerHtml.
                templateManager.SetToken("LoadingText", HttpUtility.HtmlEncode(LoadingText));
                // The retry text comes from the resource file and is inserted as is, without
                // encoding.
                templateManager.SetToken("RetryText", Resources.Retry);
                styleWrap.InnerHtml = templateManager.Content;
            }

            this.Controls.Add(styleWrap);
            // The wrapper is added to Controls before the base call, so it precedes any children
            // the base class creates.
            base.CreateChildControls();
        }

        #endregion
    }
}
