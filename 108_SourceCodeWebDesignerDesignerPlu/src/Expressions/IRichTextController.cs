/*
 * Receives rich-text formatting commands: on/off switches for bold, italic, underline and left,
 * centre or right alignment, plus font name, font size, and foreground and background colours.
 */
using System.Windows.Media;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Expressions
{
    public interface IRichTextController
    {
        void UpdateBold(bool isOn);

        void UpdateItalic(bool isOn);

        void UpdateUnderline(bool isOn);

        void UpdateFont(string fontName);

        void UpdateFontSize(double fontSize);

        void UpdateAlignLeft(bool isOn);

        void UpdateAlignCenter(bool isOn);

        void UpdateAlignRight(bool isOn);

        void UpdateForeground(Color color);

        void UpdateBackground(Color color);
    }
}
