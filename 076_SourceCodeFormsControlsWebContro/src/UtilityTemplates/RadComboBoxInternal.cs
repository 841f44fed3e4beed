/*
 * Telerik RadComboBox whose ClientID is its plain server ID, so script can find it by a fixed id
 * regardless of naming containers.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using Telerik.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    internal class RadComboBoxInternal : RadComboBox
    {

        public override string ClientID
        {
            get
            {
                return ID;
            }
        }
    }
}
