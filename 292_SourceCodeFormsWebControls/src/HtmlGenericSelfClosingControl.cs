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
    public partial class HtmlGenericSelfClosingControl : HtmlGenericControl
    {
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
