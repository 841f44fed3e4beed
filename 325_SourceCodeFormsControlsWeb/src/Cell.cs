/*
 * Declares a control that adds nothing to BaseControl; its constructor only forwards to the base
 * constructor.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
    public class Cell : BaseControl
    {
        public Cell() : base() { }
    }
}
