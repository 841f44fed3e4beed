/*
 * Hidden input whose ClientID and UniqueID both return the plain ID, so its rendered id and name
 * carry no naming-container prefixes.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.Web.Controls.Input
{
    [DefaultProperty("Value"), ToolboxData("<{0}:HiddenField runat=server />")]
    public class HiddenField : HtmlInputHidden
    {
        public override string ClientID {
            get {
                return this.ID;
            }
        }

        public override string UniqueID {
            get {
                return this.ID;
            }
        }
    }
}
