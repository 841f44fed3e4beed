/*
 * Item template that puts into each container a checkbox input and a hidden field, both named from
 * MainID; clicking the checkbox passes the element to the WorkflowFilter client itemClicked
 * handler.
 */
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    internal class checkBoxOverViewTemplate : ITemplate
    {
        public string MainID;

        public checkBoxOverViewTemplate(string mainid)
        {
            this.MainID = mainid;
            return;
        }

        public void InstantiateIn(Control container)
        {

            HtmlGenericControl chb = new HtmlGenericControl();
            chb.TagName = "input";
            chb.Attributes.Add("type", "checkbox");
            // The mainParentID attribute and the class built from MainID mark which parent each
            // checkbox belongs to.
            chb.Attributes.Add("mainParentID", this.MainID);

            chb.ID = this.MainID + "_checkbox";

            chb.Attributes.Add("onclick", "SourceCode.Forms.Controls.Reporting.WorkflowFilter.itemClicked(this)");


            



            chb.Attributes.Add("class", this.MainID + "_checkbox_grid");

            HiddenField checkbox_value_container = new HiddenField();
            // The hidden field's ID is MainID plus "_hiddenfield", pairing it with the checkbox.
            checkbox_value_container.ID = this.MainID + "_hiddenfield" ;
            

            container.Controls.Add(chb);
            container.Controls.Add(checkbox_value_container);
        }
    }
}
