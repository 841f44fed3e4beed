/*
 * Sets up a Telerik RadEditor with a fixed set of font names and pixel font sizes, then builds its
 * toolbar from the non-custom entries of a new ToolItemManager catalogue. Tools are sorted into
 * EditorToolGroup objects keyed by each item's numeric group, so each distinct group number
 * becomes one toolbar group. The editor passed in is changed in place and then returned.
 */
using System.Collections.Generic;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;
using Telerik.Web.UI;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    internal class RuntimeEditorConstruct
    {
        public RadEditor Create(RadEditor editor, List<string> keys)
        {
            // Fonts are appended to whatever FontNames already holds, so calling this twice on one
            // editor lists each font twice.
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
            // Sizes are CSS pixel strings; the steps widen above 14px (16, 18, … 72).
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

            // Keyed by the group number as text, so group 1 becomes key "1".
            Dictionary<string, EditorToolGroup> tcollect = new Dictionary<string, EditorToolGroup>();

            foreach (var item in new ToolItemManager().toolItems)
            {
                // Custom items, which are ImageUploader and Hyperlink in the current catalogue,
                // get no EditorTool here.
                if (!item.isCustom)
                {
                    // referenceId is passed as the RadEditor tool name, and the localized text
                    // becomes its label.
                    EditorTool editorTool = new EditorTool(item.referenceId);
                    editorTool.Text = item.text;
                    string group = item.group.ToString();

                    // The first item seen for a group number creates that group, and later items
                    // join it.
                    if (!tcollect.ContainsKey(group))
                    {
                        tcollect.Add(group, new EditorToolGroup());
                    }

                    tcollect[group].Tools.Add(editorTool);
                }
            }

            // Dictionary does not promise an enumeration order, so toolbar group order depends on
            // its implementation. With the current catalogue the keys are inserted as 1 through 7
            // and then 0, because Print comes after InsertTable.
            foreach (var item in tcollect)
            {
                editor.Tools.Add(item.Value);
            }

            return editor;
        }
    }
}
