/*
 * Telerik RadGrid whose ClientID is its plain server ID, without naming-container prefixes.
 */
using System.Web;
using Telerik.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    public class RadGridInternal : RadGrid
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
