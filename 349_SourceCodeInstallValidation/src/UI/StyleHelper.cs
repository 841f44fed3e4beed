/*
 * Applies one shared look to a whole control tree: every control gets the standard font family and
 * a foreground color, buttons also get flat colors, and the call then recurses into each child.
 * The public static fields are shared, writable settings, so changing one affects every later
 * UpdateStyle call anywhere in the installer UI.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SourceCode.Install.Validation.UI
{
    public static class StyleHelper
    {
        public static Color BorderColor = Color.FromArgb(109, 125, 141);
        public static Color ButtonColor = Color.FromArgb(255, 255, 255);
        public static Color ButtonDownColor = Color.FromArgb(232, 239, 229);
        public static FlatStyle ButtonFlatStlye = FlatStyle.Flat;
        public static Color ButtonHoverColor = Color.FromArgb(206, 231, 247);

        public static float FontSize = 9f;
        public static Color FontColor = Color.FromArgb(51, 63, 76);
        public static float TitleFontSize = 9f;
        public static Color TitleFontColor = Color.FromArgb(51, 63, 76);
        public static FontStyle TitleFontStyle = FontStyle.Bold;
        public static FontStyle ExtraFontStyle = FontStyle.Italic;
        public static string StandardFontName = "Verdana";

        public static void UpdateStyle(Control control)
        {
            float fontSize = FontSize;
            Color fontColor = FontColor;
            FontStyle fontStyle = FontStyle.Regular;
            // Only an exactly Bold or exactly Italic font is recognized; a combined style such as
            // Bold|Italic, or an Underline font, falls through to the regular defaults and loses
            // its styling.
            if (control.Font.Style == FontStyle.Bold)
            {
                fontSize = TitleFontSize;
                fontColor = TitleFontColor;
                fontStyle = TitleFontStyle;
            }
            else if (control.Font.Style == FontStyle.Italic)
            {
                fontSize = FontSize;
                fontColor = FontColor;
                fontStyle = ExtraFontStyle;
            }

            // The control's own font size is discarded. For example, a 12pt bold title becomes
            // TitleFontSize, which is 9pt, still bold and in TitleFontColor.
            control.Font = new Font(StandardFontName, fontSize, fontStyle);
            control.ForeColor = fontColor;

            // Non-button controls only get the font and color above; the flat appearance settings
            // apply to Button and its subclasses.
            if (control is Button button)
            {
                button.FlatStyle = ButtonFlatStlye;
                button.BackColor = ButtonColor;
                button.FlatAppearance.BorderColor = BorderColor;
                button.FlatAppearance.MouseDownBackColor = ButtonDownColor;
                button.FlatAppearance.MouseOverBackColor = ButtonHoverColor;
            }

            // Walks the subtree depth-first, styling each parent before its children. OfType here
            // only casts the collection's items so they can be enumerated as Control.
            foreach (Control childControl in control.Controls.OfType<Control>())
            {
                UpdateStyle(childControl);
            }
        }
    }
}
