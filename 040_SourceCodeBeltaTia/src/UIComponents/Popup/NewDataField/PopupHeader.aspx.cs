/*
 * Page class for the new data field popup header; its empty Page_Load adds no server behaviour.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.BeltaTia.UIComponents.Popup.NewDataField
{
    public class PopupHeader : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
