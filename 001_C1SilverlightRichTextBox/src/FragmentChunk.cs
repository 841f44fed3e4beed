/*
 * Works out how one stretch of a line fragment is drawn. Each visual property looks its name up in
 * the laid-over Style first and falls back to the fragment's element when there is no style or no
 * entry. Font values are also turned into numeric codes through TextHelper. Text cuts out the
 * characters of the element's run that the stretch covers.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using C1.Silverlight.RichTextBox.Documents;
using C1.Silverlight.RichTextBox.Documents.Internal;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A piece of a line fragment drawn with one style: the fragment's element's style, under the
    /// range style laid over the piece (a highlight, an error underline) where there is one.
    /// </summary>
    internal class FragmentChunk
    {
        public LineFragment Fragment;
        public double Left;
        public double Width;
        /// <summary>
        /// Text uses its start and end only where they lie in this fragment's run; elsewhere the
        /// fragment's own bounds are used.
        /// </summary>
        public C1TextRange Range;
        public C1TextElementStyle Style;

        private C1TextElement Element
        {
            get { return Fragment.Element; }
        }

        /// <summary>The range style's value, else the element's.</summary>
        private T Get<T>(StyleProperty property)
        {
            // A missing style and a null entry both mean no override, so a style cannot set a
            // property back to null over the element's value.
            object value = Style == null ? null : Style[property.Name];
            return value != null ? (T)value : Element.GetValue<T>(property);
        }

        private T Get<T>(string name, T elementValue)
        {
            object value = Style == null ? null : Style[name];
            return value != null ? (T)value : elementValue;
        }

        public Brush Background
        {
            get { return Get<Brush>(C1TextElement.BackgroundProperty); }
        }

        public Brush Foreground
        {
            // Text with no foreground set is black.
            get { return Get<Brush>(C1TextElement.ForegroundProperty) ?? Brushes.Black; }
        }

        public C1TextDecorationCollection TextDecorations
        {
            get { return Get<C1TextDecorationCollection>(C1TextElement.TextDecorationsProperty); }
        }

        public Effect TextEffect
        {
            get { return Get<Effect>(C1TextElement.TextEffectProperty); }
        }

        public InlineAlignment InlineAlignment
        {
            // Any vertical alignment but Baseline gives Shifted.
            get { return Element.VerticalAlignment == C1VerticalAlignment.Baseline ? InlineAlignment.Baseline : InlineAlignment.Shifted; }
        }

        public double FontSize
        {
            get { return Get("FontSize", Element.FontSize); }
        }

        public FontFamily FontFamily
        {
            get { return Get("FontFamily", Element.FontFamily); }
        }

        public FontWeight FontWeight
        {
            get { return Get("FontWeight", Element.FontWeight); }
        }

        public FontStyle FontStyle
        {
            get { return Get("FontStyle", Element.FontStyle); }
        }

        public uint FontFamilyCode
        {
            get { return TextHelper.EncodeFamily(FontFamily); }
        }

        public uint FontWeightCode
        {
            get { return TextHelper.EncodeWeight(FontWeight); }
        }

        public uint FontStyleCode
        {
            get { return TextHelper.EncodeStyle(FontStyle); }
        }

        /// <summary>The text of the piece, for a run.</summary>
        public string Text
        {
            get
            {
                var run = Element as C1Run;
                if (run == null)
                {
                    return string.Empty;
                }
                // For example, take run text Hello world, a fragment from 0 to 11, and a range
                // that starts at offset 6 in this run but ends in another element. Then start is 6
                // and end is 11, giving world.
                int start = Range.Start.Element == run ? Range.Start.Offset : Fragment.Start;
                int end = Range.End.Element == run ? Range.End.Offset : Fragment.End;
                // Max keeps the length at zero when end lies before start, so an empty string
                // comes back instead of an exception.
                return run.Text.Substring(start, System.Math.Max(0, end - start));
            }
        }
    }
}
