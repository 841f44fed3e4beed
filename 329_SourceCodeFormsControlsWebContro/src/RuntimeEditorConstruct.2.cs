/*
 * Fills the RadEditor it is given with a fixed list of font names, a fixed list of pixel font
 * sizes and toolbar groups built from the shared ToolItemManager.toolItems list, then returns that
 * same editor instance. Each non-custom tool item becomes an EditorTool, and tools are gathered
 * into one EditorToolGroup per distinct group number before the groups are attached to the editor.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack
{
    using System.Collections.Generic;
    using Telerik.Web.UI;

    // builds the rad editor's fonts, font sizes and tool groups on the server side
    internal class RuntimeEditorConstruct
    {
        public RadEditor Create(RadEditor editor, List<string> keys)
        {
            // add fonts
            editor.FontNames.Add("Arial");
            editor.FontNames.Add("Calibri");
            editor.FontNames.Add("Comic Sans MS");
            editor.FontNames.Add("Courier New");
            editor.FontNames.Add("Garamond");
            editor.FontNames.Add("Georgia");
            editor.FontNames.Add("Impact");
            editor.FontNames.Add("Lucida sans unicode");
            editor.FontNames.Add("Microsoft Sans Serif");
            editor.FontNames.Add("Palatino Linotype");
            editor.FontNames.Add("Segoe UI");
            editor.FontNames.Add("Segoe UI Light");
            editor.FontNames.Add("Tahoma");
            editor.FontNames.Add("Times New Roman");
            editor.FontNames.Add("Trebuchet MS");
            editor.FontNames.Add("Verdana");

            editor.FontSizes.Add("8px");
            editor.FontSizes.Add("9px");
            editor.FontSizes.Add("10px");
            editor.FontSizes.Add("11px");
            editor.FontSizes.Add("12px");
            editor.FontSizes.Add("13px");
            editor.FontSizes.Add("14px");
            editor.FontSizes.Add("16px");
            editor.FontSizes.Add("18px");
            editor.FontSizes.Add("20px");
            editor.FontSizes.Add("22px");
            editor.FontSizes.Add("24px");
            editor.FontSizes.Add("28px");
            editor.FontSizes.Add("32px");
            editor.FontSizes.Add("36px");
            editor.FontSizes.Add("48px");
            editor.FontSizes.Add("72px");

            // Keyed by the group number as a string; for example Bold, Italic and Underline (group
            // 1) end up in one group, and FontName and RealFontSize (group 2) in another.
            Dictionary<string, EditorToolGroup> groups = new Dictionary<string, EditorToolGroup>();
            foreach (ToolItem item in ToolItemManager.toolItems)
            {
                // Items flagged isCustom get no EditorTool here, so with the shown list the image
                // upload and hyperlink entries are dropped and group 7 holds only InsertTable.
                if (!item.isCustom)
                {
                    // The referenceId becomes the tool's name and the item text becomes its label.
                    EditorTool tool = new EditorTool(item.referenceId);
                    tool.Text = item.text;

                    string key = item.group.ToString();
                    // A group is created the first time its number is seen, so later items with
                    // that number join the same group.
                    if (!groups.ContainsKey(key))
                    {
                        groups.Add(key, new EditorToolGroup());
                    }

                    groups[key].Tools.Add(tool);
                }
            }

            // Groups are attached only after every item has been sorted, so each group arrives at
            // the editor already complete.
            foreach (KeyValuePair<string, EditorToolGroup> pair in groups)
            {
                editor.Tools.Add(pair.Value);
            }

            // return the completed editor
            return editor;
        }
    }
}
