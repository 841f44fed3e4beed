/*
 * Renders as an iframe at runtime with its client script attached. In any other state, it renders
 * as a SPAN showing the control's name as encoded text.
 */
using System.Web.UI;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web
{
    [ClientScript("SourceCode.Forms.Controls.Web.MobileSimulator.MobileSimulator.js")]
    public class MobileSimulator : BaseControl
    {
        public MobileSimulator() : base("iframe")
        {
        }

        /// <inheritdoc />
        protected override void OnPreRender(System.EventArgs e)
        {
            // The tag is switched before rendering, so non-runtime views get an inline element
            // instead of an iframe.
            if (State != Shared.ControlState.Runtime)
                TagName = "SPAN";
        }

        /// <inheritdoc />
        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (State != Shared.ControlState.Runtime)
            {
                // At runtime nothing is written inside the iframe.
                if (!string.IsNullOrEmpty(Name))
                    // ReSharper disable once AssignNullToNotNullAttribute
                    writer.WriteEncodedText(Name);
            }
        }
    }
}
