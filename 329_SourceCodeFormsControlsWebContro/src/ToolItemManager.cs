/*
 * Holds the rich-text toolbar catalogue. ToolItem is a plain property bag. Each ToolItemManager
 * builds its own list of entries, with labels read from the localized Properties.HTMLEditor
 * resources. GetDefaultToolItemJSON picks the referenceIds of entries flagged isDefault and
 * serializes them as a JSON array of strings. RuntimeEditorConstruct reads the same list through
 * referenceId, text, group and isCustom, so changing an entry affects both the default JSON and
 * the built toolbar.
 */
using System.Collections.Generic;
using System.Web.Script.Serialization;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Every catalogue entry leaves iconClassName, toolType, className, title, hasArrow and
    /// displayText at their defaults.
    /// </summary>
    public class ToolItem
    {
        /// <summary>
        /// Serves as the RadEditor tool name for non-custom items and as the value written into the
        /// default JSON.
        /// </summary>
        public string referenceId { get; set; }
        public bool isDefault { get; set; }
        public string iconClassName { get; set; }
        public string text { get; set; }
        /// <summary>
        /// Tools that share this number are placed in one toolbar group; Print alone uses group 0.
        /// </summary>
        public int group { get; set; }
        public string toolType { get; set; }
        public string className { get; set; }
        public string title { get; set; }
        public bool hasArrow { get; set; }
        public string displayText { get; set; }
        /// <summary>
        /// When true, RuntimeEditorConstruct leaves the item out of the RadEditor toolbar.
        /// </summary>
        public bool isCustom { get; set; }
        /// <summary>
        /// Unset, and so null, for FontName and RealFontSize.
        /// </summary>
        public string svgId { get; set; }
    }

    public class ToolItemManager
    {
        /// <summary>
        /// An instance field initializer, so every new ToolItemManager builds a fresh list of 19
        /// items and reads the resource strings again. Changes to one instance's list do not reach
        /// another.
        /// </summary>
        public List<ToolItem> toolItems = new List<ToolItem>()
        {
            new ToolItem(){referenceId = "Bold", text = Properties.HTMLEditor.toolItemBold, isDefault = true, group = 1, isCustom = false, svgId = "svg-icon-richtext-bold"},
            new ToolItem(){referenceId = "Italic", text =  Properties.HTMLEditor.toolItemItalic, isDefault = true, group = 1, isCustom = false, svgId = "svg-icon-richtext-italic"},
            new ToolItem(){referenceId = "Underline", text =  Properties.HTMLEditor.toolItemUnderline, isDefault = true, group = 1, isCustom = false, svgId = "svg-icon-richtext-underline"},
            new ToolItem(){referenceId = "FontName", isDefault = true, text =  Properties.HTMLEditor.toolItemFontName, group = 2, isCustom = false},
            new ToolItem(){referenceId = "RealFontSize", text =  Properties.HTMLEditor.toolItemRealFontSize, isDefault = true, group = 2, isCustom = false},
            new ToolItem(){referenceId = "JustifyLeft", text =  Properties.HTMLEditor.toolItemJustifyLeft, isDefault = true, group = 3, isCustom = false, svgId = "svg-icon-richtext-justify-left"},
            new ToolItem(){referenceId = "JustifyCenter", text =  Properties.HTMLEditor.toolItemJustifyCenter, isDefault = true, group = 3, isCustom = false, svgId = "svg-icon-richtext-justify-center"},
            new ToolItem(){referenceId = "JustifyRight", text =  Properties.HTMLEditor.toolItemJustifyRight, isDefault = true, group = 3, isCustom = false, svgId = "svg-icon-richtext-justify-right"},
            new ToolItem(){referenceId = "InsertOrderedList", text =  Properties.HTMLEditor.toolItemInsertOrderedList, isDefault = true, group = 4, isCustom = false, svgId = "svg-icon-richtext-numbered-list"},
            new ToolItem(){referenceId = "InsertUnorderedList", text =  Properties.HTMLEditor.toolItemInsertUnorderedList, isDefault = true, group = 4, isCustom = false, svgId = "svg-icon-richtext-bullet-list"},
            new ToolItem(){referenceId = "Outdent", text =  Properties.HTMLEditor.toolItemOutdent, isDefault = true, group = 4, isCustom = false, svgId = "svg-icon-richtext-decrease-indent"},
            new ToolItem(){referenceId = "Indent", text =  Properties.HTMLEditor.toolItemIndent, isDefault = true, group = 4, isCustom = false, svgId = "svg-icon-richtext-increase-indent"},
            new ToolItem(){referenceId = "BackColor", text =  Properties.HTMLEditor.toolItemBackColor, isDefault = true, group = 5, isCustom = false, svgId = "svg-icon-richtext-text-highlight"},
            new ToolItem(){referenceId = "ForeColor", text =  Properties.HTMLEditor.toolItemForeColor, isDefault = true, group = 5, isCustom = false, svgId = "svg-icon-richtext-font-color"},
            new ToolItem(){referenceId = "InsertParagraph", text =  Properties.HTMLEditor.toolItemInsertParagraph, isDefault = true, group = 6, isCustom = false, svgId = "svg-icon-richtext-insert-paragraph"},
            new ToolItem(){referenceId = "InsertTable", text =  Properties.HTMLEditor.toolItemInsertTable, isDefault = false, group = 7, isCustom = false, svgId = "svg-icon-richtext-table"},
            new ToolItem(){referenceId = "Print", text =  Properties.HTMLEditor.toolItemPrint, isDefault = false, group = 0, isCustom = false, svgId = "svg-icon-richtext-print"},
            new ToolItem(){referenceId = "ImageUploader", text =  Properties.HTMLEditor.toolItemImageUploader, isDefault = false, group = 7, isCustom = true, svgId = "svg-icon-richtext-image"},
            new ToolItem(){referenceId = "Hyperlink", text =  Properties.HTMLEditor.toolItemHyperlink, isDefault = false, group = 7, isCustom = true, svgId = "svg-icon-richtext-link"}
        };

        /// <summary>
        /// Produces a JSON array of strings, for example ["Bold","Italic"] for those two ids, or []
        /// for an empty list.
        /// </summary>
        public string ToJSON(List<string> ids)
        {
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(ids);
        }

        /// <summary>
        /// Of the 19 entries, the 15 from Bold through InsertParagraph are flagged default.
        /// InsertTable, Print, ImageUploader and Hyperlink are not.
        /// </summary>
        public string GetDefaultToolItemJSON()
        {
            List<string> ids = new List<string>();
            // The ids keep catalogue order, so reordering the list reorders the JSON array.
            foreach (var item in toolItems)
            {
                if (item.isDefault)
                {
                    ids.Add(item.referenceId);
                }
            }

            return ToJSON(ids);
        }
    }
}
