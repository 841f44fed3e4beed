/*
 * Renders a picker for rich text editor tool items: a panel holding an unordered list of labelled
 * checkboxes. The first entry is an "All" checkbox, followed by one checkbox per tool item in
 * ToolItemManager.toolItems whose group is non-zero. The CSS classes mark each checkbox as either
 * the all-toggle or a single item, and the markup is written straight to the supplied writer.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using Telerik.Web.UI.Editor;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    class EditorItems : PropertyConfigurationBase
    {
        public EditorItems()
        {}

        /// <summary>
        /// Builds the whole control tree on each call and renders it at once, so nothing is kept
        /// between renders.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            PanelInternal panel = new PanelInternal();
            panel.ControlID = "rich-text-tool-item-picker";
            panel.CssClass = "rich-text-tool-item-picker-body";
            HtmlGenericControl toolList = new HtmlGenericControl("ul");
            toolList.Attributes.Add("class", "rich-text-tool-item-list");

            // The All entry is added before the loop so it always heads the list, and its value is
            // the literal "All" rather than a reference id.
            HtmlGenericControl allLi = new HtmlGenericControl("li");
            HtmlGenericControl allLabel = new HtmlGenericControl("label");
            allLabel.Attributes.Add("class", "rich-text-tool-item-picker-label");
            HtmlGenericControl allCheckBox = new HtmlGenericControl("input");
            allCheckBox.Attributes.Add("type", "checkbox");
            allCheckBox.Attributes.Add("class", "rich-text-tool-item-check tool-item-all");
            allCheckBox.Attributes.Add("value", "All");
            allCheckBox.InnerText = @RichText.tooItemPickerCheckboxAll;

            allLabel.Controls.Add(allCheckBox);
            allLi.Controls.Add(allLabel);
            toolList.Controls.Add(allLi);

            foreach (ToolItem item in ToolItemManager.toolItems)
            {
                // Items with group 0 are left out; every other item yields one entry, in
                // collection order.
                if(item.group != 0)
                {
                    HtmlGenericControl toolLi = new HtmlGenericControl("li");
                    HtmlGenericControl toolInnerLabel = new HtmlGenericControl("label");
                    toolInnerLabel.Attributes.Add("class", "rich-text-tool-item-picker-label");
                    HtmlGenericControl toolCheckBox = new HtmlGenericControl("input");
                    toolCheckBox.Attributes.Add("type", "checkbox");
                    toolCheckBox.Attributes.Add("class", "rich-text-tool-item-check tool-item");
                    toolCheckBox.Attributes.Add("value", item.referenceId);
                    toolCheckBox.InnerText = item.text;

                    toolInnerLabel.Controls.Add(toolCheckBox);
                    toolLi.Controls.Add(toolInnerLabel);
                    toolList.Controls.Add(toolLi);
                }
            }

            // The list is placed in the panel only after all entries are appended, and the panel
            // then renders it to the writer.
            panel.Controls.Add(toolList);
            panel.RenderControl(writer);
        }
    }
}
