/*
 * Abstract base for controls built on the Kendo UI library. Its attributes add the library script
 * at design scope and an overrides script at runtime scope, plus the stylesheet, and place these
 * resources in the KendoUI bundle, which loads after the common bundle.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.kendo.custom.2026.3.811.min.js", SDK.Attributes.ClientScriptAttribute.Scopes.Design, Order = 0)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.kendo.custom.2026.3.811.overrides.js", SDK.Attributes.ClientScriptAttribute.Scopes.Runtime, Order = 1)]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.kendo.default.main.min.css")]
    [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.KendoUI")]

    public abstract class KendoUIBase : ControlPackBase
    {
        /// <summary>
        /// Goes through the ControlPackBase constructor that sets up the shared outer style builder
        /// before the DIV-tag constructor runs.
        /// </summary>
        public KendoUIBase(string widget)
            : base(widget)
        {
        }

        /// <summary>
        /// Goes straight to the tag constructor, which skips the shared style builder setup.
        /// </summary>
        public KendoUIBase(string widget, string tag)
            : base(widget, tag)
        {
        }
    }
}
