using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Web.UI;


namespace SourceCode.Forms.Web.Controls
{
    /// <summary>
    /// Represents an element that does not require a body i.e select, input, img, etc.
    /// Since the HtmlGenericControl renders a separate closing tag for such elements, which leads to some rendering quirks in IE,
    /// this control renders the element as self closing.
    /// </summary>
    public class HtmlGenericSelfClosingControl : HtmlGenericControl
    {
        public HtmlGenericSelfClosingControl()
        {
        }

        public HtmlGenericSelfClosingControl(string tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Left empty so no child controls are created; content is never rendered anyway.
        /// </summary>
        protected override void CreateChildControls()
        {
        }

        /// <summary>
        /// Writes only the tag and its attributes. For tag "img" with src set, the output is
        /// &lt;img src="..." /&gt;.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<" + TagName);
            Attributes.Render(writer);
            writer.Write(" />");
        }

        /// <summary>
        /// Always reads as empty. Setting content throws NotSupportedException so content is never
        /// silently dropped.
        /// </summary>
        public override string InnerHtml
        {
            get
            {
                return string.Empty;
            }
            set
            {
                throw new NotSupportedException(Properties.Resources.HtmlGenericSelfClosingControlShouldNotHaveContent);
            }
        }

        public override string InnerText
        {
            get
            {
                return string.Empty;
            }
            set
            {
                throw new NotSupportedException(Properties.Resources.HtmlGenericSelfClosingControlShouldNotHaveContent);
            }
        }
    }
}
