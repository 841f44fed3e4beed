using System;
using System.Windows;
using System.Windows.Media;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class LineControl
    {
        /// <summary>
        /// Animates the line, its label and arrow to the highlight colours. A fixed highlight
        /// survives UnHighlight until it is cleared; showText shows the label even when line
        /// labels are hidden.
        /// </summary>
        internal void Highlight(bool showText, bool keepFixed)
        {
            if (keepFixed)
            {
                _keepHighlightFixed = true;
            }
            _isHighlighted = true;

            HighlightInnerStroke.Value = _innerHighlight;
            HighlightOuterStroke.Value = _outerHighlight;
            HighlightText.Value = _outerHighlight;
            HighlightArrow1.Value = _outerHighlight;
            HighlightArrow2.Value = _innerHighlight;
            HighlightArrow3.Value = _outerHighlight;
            HighlightAnim.Begin();

            if (showText)
            {
                TextContainer.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Stopping the storyboard returns the colours to their base values, so the targets are
        /// written right after.
        /// </summary>
        void HighlightAnim_Completed(object sender, EventArgs e)
        {
            HighlightAnim.Stop();
            ((SolidColorBrush)_pathInner.Stroke).Color = HighlightInnerStroke.Value;
            ((SolidColorBrush)_pathOuter.Stroke).Color = HighlightOuterStroke.Value;
            LineText.Foreground = new SolidColorBrush(HighlightText.Value);
            ArrowStop1.Color = HighlightArrow1.Value;
            ArrowStop2.Color = HighlightArrow2.Value;
            ArrowStop3.Color = HighlightArrow3.Value;
        }
    }
}
