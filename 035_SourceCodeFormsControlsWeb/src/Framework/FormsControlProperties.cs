using System;
using System.ComponentModel;
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.Framework
{
    /// <summary>
    /// Client-side properties for <see cref="FormsControl&lt;TProperties&gt;"/>.
    /// </summary>
    public class FormsControlProperties : SourceCode.Forms.Controls.Web.Shared.ExtenderControlBase
    {
        /// <summary>
        /// Gets or sets a value indicating whether [IsVisible].
        /// </summary>
        /// <value><c>true</c> if [IsVisible]; otherwise, <c>false</c>.</value>
        [DefaultValue(true)]
        [SourceCode.Forms.Controls.Web.Shared.ExtenderControlProperty()]
        [SourceCode.Forms.Controls.Web.Shared.ClientPropertyName("_isVisible")]
        public virtual Boolean IsVisible
        {
            get
            {
                // The default of true here must stay in step with DefaultValue(true), so an unset
                // value reads the same as the declared default.
                return this.GetPropertyValue<Boolean>("IsVisible", true);
            }
            set
            {
                this.SetPropertyValue<Boolean>("IsVisible", value);
            }
        }

        /// <summary>
        /// Gets or sets the id the client script knows the control by.
        /// </summary>
        [SourceCode.Forms.Controls.Web.Shared.ExtenderControlProperty()]
        [SourceCode.Forms.Controls.Web.Shared.ClientPropertyName("_controlID")]
        public virtual String ControlID
        {
            get
            {
                return this.GetPropertyValue<String>("ControlID", null);
            }
            set
            {
                this.SetPropertyValue<String>("ControlID", value);
            }
        }

        /// <summary>
        /// Gets or sets the width of the control.
        /// </summary>
        /// <value>
        /// The width of the control.
        /// </value>
        [SourceCode.Forms.Controls.Web.Shared.ExtenderControlProperty()]
        [SourceCode.Forms.Controls.Web.Shared.ClientPropertyName("_width")]
        [DefaultValue("100%")]
        [Description("Indicates the explicit width of the control")]
        public virtual String Width
        {
            get
            {
                // Width is a CSS-style string such as "100%" or "250px", not a Unit. Its default
                // of "100%" must match the DefaultValue attribute.
                return this.GetPropertyValue<String>("Width", "100%");
            }
            set
            {
                this.SetPropertyValue<String>("Width", value);
            }
        }

        /// <summary>
        /// Indicates whether the control is enabled or not.
        /// </summary>
        /// <value>The is enabled.</value>
        [SourceCode.Forms.Controls.Web.Shared.ExtenderControlProperty()]
        [SourceCode.Forms.Controls.Web.Shared.ClientPropertyName("_isEnabled")]
        [DefaultValue(true)]
        [Description("Indicates whether the control is visible or not")]
        public virtual Boolean IsEnabled
        {
            get
            {
                // This is enabled-state, despite the Description. It is serialized to the client
                // as _isEnabled and defaults to true.
                return this.GetPropertyValue<Boolean>("IsEnabled", true);
            }
            set
            {
                this.SetPropertyValue<Boolean>("IsEnabled", value);
            }
        }

        /// <summary>
        /// Gets the name of the type on the server.
        /// </summary>
        /// <value>
        /// The server Type.
        /// </value>
        [SourceCode.Forms.Controls.Web.Shared.ExtenderControlProperty()]
        [SourceCode.Forms.Controls.Web.Shared.ClientPropertyName("__serverType")]
        [Description("Gets the name of the type on the server")]
        public virtual String ServerType
        {
            get
            {
                // FormsControl sets this to the assembly-qualified name of the concrete control
                // type. It is null until CreateChildControls runs.
                return this.GetPropertyValue<String>("ServerType", null);
            }
            // The setter is internal so only this assembly can choose the server type reported to
            // client scripts.
            internal set
            {
                this.SetPropertyValue<String>("ServerType", value);
            }
        }
    }
}
