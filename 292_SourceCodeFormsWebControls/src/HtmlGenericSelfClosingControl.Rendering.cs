using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Web.Controls.Properties;

namespace SourceCode.Forms.Web.Controls
{
    /// <summary>
    /// A HtmlGenericControl that renders as self-closing.
    /// </summary>
    public partial class HtmlGenericSelfClosingControl : HtmlGenericControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Web.UI.HtmlControls.HtmlGenericControl"/> class.
        /// </summary>
        public HtmlGenericSelfClosingControl()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Web.UI.HtmlControls.HtmlGenericControl"/> class using the specified tag name.
        /// </summary>
        public HtmlGenericSelfClosingControl(string tag) : base(tag) { }

        /// <summary>
        /// Empty override so that no child controls are built, because the element renders without
        /// any content.
        /// </summary>
        protected override void CreateChildControls()
        {
            //just a blank method to ensure no controls are created
        }

        /// <summary>
        /// Writes only the tag and its attributes followed by " /&gt;", with no closing tag.
        /// Children and Style that is not in Attributes are not rendered.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<" + TagName);
            Attributes.Render(writer);
            writer.Write(" />");
        }
    }
}
