/*
 * Holds the shared static catalogue of toolbar entries and turns the ids of the entries marked
 * default into a JSON string array. RuntimeEditorConstruct.Create reads this same list, so an
 * entry's group number and isCustom flag decide whether and where it appears as an editor tool,
 * while isDefault decides whether its id appears in the JSON. Built-in entries take their labels
 * from RichText resources, while the two custom entries use fixed English text. The order of
 * entries sets both the order of ids in the JSON and the order of tools inside each group.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
    using System.Collections.Generic;
    using System.Web.Script.Serialization;
    using SourceCode.Forms.Controls.Web.ControlPack.Properties;

    public static class ToolItemManager
    {
        /// <summary>
        /// Nineteen entries with group numbers from 0 to 7, where entries sharing a number form one
        /// toolbar group. The first fifteen, Bold through InsertParagraph, are marked default;
        /// InsertTable, Print and the two custom entries are not.
        /// </summary>
        public static List<ToolItem> toolItems = new List<ToolItem>
        {
            new ToolItem
            {
                // This id is used both as the editor tool name and as the value written to the
                // default-id JSON.
                referenceId = "Bold",
                text = RichText.toolItemBold,
                isDefault = true,
                group = 1,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "Italic",
                text = RichText.toolItemItalic,
                isDefault = true,
                group = 1,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "Underline",
                text = RichText.toolItemUnderline,
                isDefault = true,
                group = 1,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "FontName",
                isDefault = true,
                text = RichText.toolItemFontName,
                group = 2,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "RealFontSize",
                text = RichText.toolItemFontSize,
                isDefault = true,
                group = 2,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "JustifyLeft",
                text = RichText.toolItemJustifyLeft,
                isDefault = true,
                group = 3,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "JustifyCenter",
                text = RichText.toolItemJustifyCenter,
                isDefault = true,
                group = 3,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "JustifyRight",
                text = RichText.toolItemJustifyRight,
                isDefault = true,
                group = 3,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "InsertOrderedList",
                text = RichText.toolItemOrderedList,
                isDefault = true,
                group = 4,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "InsertUnorderedList",
                text = RichText.toolItemUnorderedList,
                isDefault = true,
                group = 4,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "Outdent",
                text = RichText.toolItemOutdent,
                isDefault = true,
                group = 4,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "Indent",
                text = RichText.toolItemIndent,
                isDefault = true,
                group = 4,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "BackColor",
                text = RichText.toolItemBackColor,
                isDefault = true,
                group = 5,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "ForeColor",
                text = RichText.toolItemForeColor,
                isDefault = true,
                group = 5,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "InsertParagraph",
                text = RichText.toolItemInsertParagraph,
                isDefault = true,
                group = 6,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "InsertTable",
                text = RichText.toolItemInsertTable,
                isDefault = false,
                group = 7,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "Print",
                text = RichText.toolItemPrint,
                isDefault = false,
                group = 0,
                isCustom = false
            },
            new ToolItem
            {
                referenceId = "ImageUploader",
                text = "Image Upload",
                isDefault = false,
                group = 7,
                isCustom = true
            },
            new ToolItem
            {
                referenceId = "Hyperlink",
                text = "Hyperlink",
                isDefault = false,
                group = 7,
                isCustom = true
            },
        };

        /// <summary>
        /// Serializes the list of strings with JavaScriptSerializer into a JSON array, keeping the
        /// list order, so ["Bold", "Italic"] becomes ["Bold","Italic"] and an empty list becomes
        /// [].
        /// </summary>
        public static string ToJSON(List<string> ids)
        {
            // create JSON for the ids
            JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();

            // convert to JSON
            return jsonSerializer.Serialize(ids);
        }

        /// <summary>
        /// Builds the JSON array of default tool ids from toolItems. With the shown list, the
        /// result runs from "Bold" through "InsertParagraph", fifteen ids in catalogue order.
        /// </summary>
        public static string GetDefaultToolItemJSON()
        {
            List<string> ids = new List<string>();
            foreach (ToolItem item in ToolItemManager.toolItems)
            {
                // Only isDefault is checked here, not isCustom, so a custom entry marked default
                // would be listed even though Create gives it no editor tool.
                if (item.isDefault)
                {
                    ids.Add(item.referenceId);
                }
            }

            // If no entry is marked default, this returns an empty JSON array.
            return ToJSON(ids);
        }
    }
}
