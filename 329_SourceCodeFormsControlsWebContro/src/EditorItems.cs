/*
 * Writes a picker panel listing rich-text editor tool items as checkboxes. Rendering builds a list
 * that starts with an "All" checkbox, then adds one checkbox per tool item from ToolItemManager,
 * skipping the full group. The tree is built fresh in memory on each render and written out once
 * through the panel.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    class EditorItems : SourceCode.Forms.Controls.Web.Shared.PropertyConfigurationBase
       
    {
        public EditorItems()
        {

        }

        /// <summary>
        /// Does not call the base RenderControl, so only the panel built here is written to the
        /// writer.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            var toolItemsDiv = new Web.PanelInternal();
            toolItemsDiv.ControlID = "rich-text-tool-item-picker";
            toolItemsDiv.CssClass = "rich-text-tool-item-picker-body";

            var ul1 = new System.Web.UI.HtmlControls.HtmlGenericControl("ul");
            ul1.Attributes.Add("class", "rich-text-tool-item-list");
            //All
            var li1 = new System.Web.UI.HtmlControls.HtmlGenericControl("li");
            var label1 = new System.Web.UI.HtmlControls.HtmlGenericControl("label");
                label1.Attributes.Add("class", "rich-text-tool-item-picker-label");
            var check1 = new System.Web.UI.HtmlControls.HtmlGenericControl("input");
            check1.Attributes.Add("type", "checkbox");
            // The tool-item-all class and the value "All" mark this box apart from the per-item
            // boxes, which carry the tool-item class instead.
            check1.Attributes.Add("class", "rich-text-tool-item-check tool-item-all");
            check1.Attributes.Add("value", "All");
            check1.InnerText = Properties.HTMLEditor.toolItemPickerCheckboxAll;
            label1.Controls.Add(check1);
            li1.Controls.Add(label1);
            ul1.Controls.Add(li1);

           



            var manager = new ToolItemManager();
            foreach (var item in manager.toolItems)
            {
                // Every item outside the full group gets one list entry, in the order the manager
                // yields them.
                if(item.group != Utilities.Msword.ItemGroup.full) // no items required for full group...
                {
                    var li = new System.Web.UI.HtmlControls.HtmlGenericControl("li");
                    var label = new System.Web.UI.HtmlControls.HtmlGenericControl("label");
                        label.Attributes.Add("class", "rich-text-tool-item-picker-label");
                    var check = new System.Web.UI.HtmlControls.HtmlGenericControl("input");
                    check.Attributes.Add("type", "checkbox");
                    check.Attributes.Add("class", "rich-text-tool-item-check tool-item");
                    check.Attributes.Add("value", item.referenceId);
                    // The resource key is "toolItem" plus the reference id, so an id "X" reads the
                    // string named "toolItemX".
                    check.InnerText = Properties.HTMLEditor.ResourceManager.GetString("toolItem" + item.referenceId);
                    label.Controls.Add(check);
                    li.Controls.Add(label);
                    ul1.Controls.Add(li);
                }
            }
            
            toolItemsDiv.Controls.Add(ul1);

            // The list is attached to the panel before this call, so the panel writes the whole
            // tree in one pass.
            toolItemsDiv.RenderControl(writer);
        }

       

    }
}
