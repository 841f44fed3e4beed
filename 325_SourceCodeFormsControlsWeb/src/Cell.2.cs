/*
 * Declares an empty web control class that takes all its behaviour from the shared base control.
 */
using SourceCode.Forms.Controls.Web.SDK;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web;

namespace SourceCode.Forms.Controls.Web
{
    public class Cell : SourceCode.Forms.Controls.Web.Shared.BaseControl
    {
        public Cell()
        {

        }
    }
}
