/*
 * An ASP.NET ITemplate built with a main ID and a main parent ID, which it keeps in private
 * fields.
 */
using System.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    class viewFlowLinkTemplate : ITemplate
    {
        private string mainID;
        private string mainparentID;

        public viewFlowLinkTemplate(string MainID, string mainparentid)
        {
            this.mainID = MainID;
            this.mainparentID = mainparentid;

        }

        public void InstantiateIn(Control container)
        {
        }
    }
}
