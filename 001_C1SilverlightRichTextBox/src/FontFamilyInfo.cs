/*
 * Pairs a font family with its baseline and x-height, given as fractions of font size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace C1.Silverlight.RichTextBox
{
    internal class FontFamilyInfo
    {
        public FontFamily FontFamily;
        public float Baseline;
        public float XHeight;
    }
}
