using System.Web.UI.WebControls;
using System.Web.UI;

// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public class RadComboBox : WebControl
    {
        public RadComboBox()
            : base(HtmlTextWriterTag.Div)
        {
        }
    }
}
