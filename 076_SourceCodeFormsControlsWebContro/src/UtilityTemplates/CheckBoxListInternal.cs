/*
 * Check box list whose ClientID returns the plain server ID, with no container prefix.
 */
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    internal class CheckBoxListInternal : CheckBoxList
    {
        public override string ClientID
        {
            get
            {
                return this.ID;
            }
        }
    }
}
