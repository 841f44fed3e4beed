using System.Web;
using System.Web.UI.HtmlControls;

namespace SourceCode.BeltaTia
{
    /// <summary>
    /// This attribute is applied on every request to this page, which inherits the rest of its
    /// behaviour from BeltaTia.
    /// </summary>
    [GenerateNewAntiXSRFToken]
    public class Viewflow : BeltaTia
    {
        /// <summary>
        /// Field bound by name to the form element with id form1 in the markup.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
