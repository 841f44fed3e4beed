/*
 * Telerik RadHtmlChart whose ClientID is its plain server ID, without naming-container prefixes.
 */
using Telerik.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    public class RadHtmlChartInternal : RadHtmlChart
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
