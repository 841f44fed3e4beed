using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.SDK.CustomControls;
using SourceCode.Forms.Controls.Web.SDK.CustomControls.Helpers;
using SourceCode.Forms.Management;
using ContentScope = SourceCode.Forms.Controls.Web.SDK.BundleType;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Class to represent a custom control
    /// </summary>
    public class CustomControl : CustomControlBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public CustomControl()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="customControlRepository">Custom control repository</param>
        public CustomControl(ICustomControlRepository customControlRepository) : base(customControlRepository)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controlType">Control Type Information</param>
        public CustomControl(ControlTypeInfo controlType) :
            this(controlType, null)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controlType">Control Type Information</param>
        /// <param name="customControlRepository">Custom Control Repository</param>
        public CustomControl(ControlTypeInfo controlType, ICustomControlRepository customControlRepository = null) :
            base(controlType, customControlRepository)
        { }

        /// <summary>
        /// Get Control Utils
        /// </summary>
        /// <returns><see cref="IControlUtils"/></returns>
        public override IControlUtils GetControlUtilsProvider()
        {
            // Every registration in LoadExternalScripts goes through this provider, so an override
            // changes where scripts and styles are registered.
            return ControlUtils.Instance;
        }

        /// <summary>
        /// Load External Scripts
        /// </summary>
        public void LoadExternalScripts()
        {
            // External resources are registered only at runtime, never in the designer.
            if (State != ControlState.Runtime)
                return;

            // Scripts
            var externalScripts = GetAllScripts().Where(x => (x.Scope & ContentScope.External) == ContentScope.External);
            // Scope is a flag set, so an entry marked External alongside other scopes is still
            // registered.
            foreach (var scriptInfo in externalScripts)
                GetControlUtilsProvider().RegisterJavaScript(Page, scriptInfo.VirtualPath);

            // Styles
            var externalStyles = GetAllStyles().Where(x => (x.Scope & ContentScope.External) == ContentScope.External);
            // Styles are registered after scripts, each in the order GetAllStyles returns them.
            foreach (var styleInfo in externalStyles)
                GetControlUtilsProvider().RegisterStyleSheet(Page, styleInfo.VirtualPath);
        }

        /// <summary>
        /// Raises the pre-render event
        /// </summary>
        /// <param name="e">A System.EventArgs object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Registration runs before base.OnPreRender so the scripts and styles are queued on
            // the page before it renders.
            LoadExternalScripts();
            base.OnPreRender(e);
        }

        ///<inheritdoc/>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
        }
    }
}
