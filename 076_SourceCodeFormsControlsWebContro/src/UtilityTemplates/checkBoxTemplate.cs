/*
 * Item template that adds to each container a checkbox input and a hidden field named from MainID,
 * like the overview template, except that its click calls the MyWorkflows client itemClicked
 * handler.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    internal class checkBoxTemplate : ITemplate
    {
        public string MainID;

        public checkBoxTemplate(string mainid)
        {
            this.MainID = mainid;
            return;
        }

        public void InstantiateIn(Control container)
        {

            HtmlGenericControl chb = new HtmlGenericControl();
            chb.TagName = "input";
            chb.Attributes.Add("type", "checkbox");
            // The mainParentID attribute and the class built from MainID tie each checkbox to its
            // parent.
            chb.Attributes.Add("mainParentID", this.MainID);

            chb.ID = this.MainID + "_checkbox";

            chb.Attributes.Add("onclick", "SourceCode.Forms.Controls.Reporting.MyWorkflows.itemClicked(this)");
            chb.Attributes.Add("class", this.MainID + "_checkbox_grid");

            HiddenField checkbox_value_container = new HiddenField();
            checkbox_value_container.ID = this.MainID + "_hiddenfield" ;
            

            // The checkbox is added before its hidden field, so it renders first.
            container.Controls.Add(chb);
            container.Controls.Add(checkbox_value_container);
        }
    }
}
