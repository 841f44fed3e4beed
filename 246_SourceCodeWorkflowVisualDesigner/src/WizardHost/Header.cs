/*
 * Draws a 29-pixel-high wizard title bar as a Canvas holding four parts: a rounded, grey-stroked
 * border rectangle, a dark gradient filling rectangle, a bold white caption, and an optional
 * italic second label whose text comes from a resource string. No width is set at construction.
 * SetWidth sets the canvas width, both rectangle widths and the rounded clip together. The four
 * animation methods move or resize those same targets in step, reading their targets from the
 * current widths. Because the clip starts zero wide, nothing shows until SetWidth or an animation
 * gives it a width.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// Represents a header for the Wizard.
    /// </summary>
    class Header: Canvas
    {
        public Header(string text)
        {
            // The filling height and the clip height (Height + 5 = 34) are both derived from this
            // value, so changing it moves all three.
            this.Height = 29;

            // Added to Children first, so the filling added next is drawn above it in the canvas's
            // z-order.
            _border = new Rectangle();
            _border.Stroke = new SolidColorBrush(Color.FromRgb(170, 170, 170));
            _border.RadiusX = 4;
            _border.RadiusY = 4;
            _border.Height = 15;
            this.Children.Add(_border);

            _filling = new Rectangle();
            _filling.Height = this.Height;
            // The gradient angle of 90 degrees runs the colours vertically, from dark grey at the
            // top to black at the bottom.
            _filling.Fill = new LinearGradientBrush(Color.FromRgb(49, 48, 49), Color.FromRgb(0, 0, 0), 90);
            // Top 1 plus the 29 height makes the filling reach y = 30, one pixel past the canvas
            // height; the clip's extra 5 pixels keep that row visible.
            Canvas.SetTop(_filling, 1);
            this.Children.Add(_filling);

            _text = new TextBlock();
            _text.FontFamily = new FontFamily("Arial");
            _text.Foreground = Brushes.White;
            _text.FontWeight = FontWeights.Bold;
            _text.FontSize = 13;
            // The ellipsis only appears once TextWidth gives the block a width; with no width the
            // text is not constrained.
            _text.TextTrimming = TextTrimming.CharacterEllipsis;
            _text.Text = text;
            Canvas.SetLeft(_text, 10);
            Canvas.SetTop(_text, 7);
            this.Children.Add(_text);

            // This label is not added to Children here; UpdateText adds it or removes it depending
            // on its showAdvanced argument.
            _advancedText = new TextBlock();
            _advancedText.FontFamily = new FontFamily("Arial");
            _advancedText.Foreground = Brushes.White;
            _advancedText.FontStyle = FontStyles.Italic;
            _advancedText.FontSize = 13;
            _advancedText.TextTrimming = TextTrimming.CharacterEllipsis;
            _advancedText.Text = WizardHostResources.WizardHost_WizardModeAdvancedText;

            // The clip rectangle is zero wide, so the whole header is hidden until SetWidth or an
            // animation widens the clip; corner radius 4 rounds it.
            this.Clip = new RectangleGeometry(new Rect(0, 0, 0, this.Height+5), 4, 4);

        }

        /// <summary>
        /// Constrains only the main caption, which lets CharacterEllipsis trim it; the advanced
        /// label keeps its natural width.
        /// </summary>
        public double TextWidth
        { 
            get
            {
                return _text.Width;
            }
            set
            {
                _text.Width = value;
            }
        }

        #region Animations / Resizing

        /// <summary>
        /// Setting the width directly, no animation
        /// </summary>
        internal void SetWidth(double newWidth)
        {
            // These are base values. A Width animation still held by FillBehavior.HoldEnd
            // overrides them, so ClearAnimations must run first for a new width to show.
            this.Width = newWidth;
            _filling.Width = newWidth;
            _border.Width = newWidth;

            // A new geometry replaces the old one, so any Rect animation running on the previous
            // clip no longer affects what is shown.
            this.Clip = new RectangleGeometry(new Rect(0, 0, newWidth, Height + 5), 4, 4);

        }

        /// <summary>
        /// Make the panel smaller. Left and width at the same time. This creates a "backwards" effect
        /// </summary>
        /// <param name="pixels">how many pixels in from the right</param>
        /// <param name="duration">duration of the animation</param>
        internal void MoveLeft(double pixels, Duration duration)
        {
            DoubleAnimation da;

            // Left shrinks and Width grows by the same amount, so the right edge stays put while
            // the left edge slides out; for example, Left 100, Width 300 and pixels 50 end at Left
            // 50, Width 350, with the right edge still at 400.
            da = new DoubleAnimation(Canvas.GetLeft(this) - pixels, duration, FillBehavior.HoldEnd);
            this.BeginAnimation(Canvas.LeftProperty, da);
            da = new DoubleAnimation(this.Width + pixels, duration, FillBehavior.HoldEnd);
            this.BeginAnimation(Canvas.WidthProperty, da);
            da = new DoubleAnimation(_filling.Width + pixels, duration, FillBehavior.HoldEnd);
            _filling.BeginAnimation(Canvas.WidthProperty, da);
            da = new DoubleAnimation(_border.Width + pixels, duration, FillBehavior.HoldEnd);
            _border.BeginAnimation(Canvas.WidthProperty, da);

            // Relies on Clip being a RectangleGeometry, which the constructor and SetWidth always
            // assign; the clip animates to the same width so the rounded corners follow the new
            // edge.
            RectAnimation ra = new RectAnimation(new Rect(0, 0, this.Width + pixels, this.Height + 5), duration, FillBehavior.HoldEnd);
            (this.Clip as RectangleGeometry).BeginAnimation(RectangleGeometry.RectProperty, ra);

        }

        internal void MoveRight(double pixels, Duration duration)
        {
            DoubleAnimation da;

            // Mirror of MoveLeft: Left 100, Width 300 and pixels 50 end at Left 150, Width 250, so
            // the left edge slides in while the right edge at 400 stays fixed.
            da = new DoubleAnimation(Canvas.GetLeft(this) + pixels, duration, FillBehavior.HoldEnd);
            this.BeginAnimation(Canvas.LeftProperty, da);
            da = new DoubleAnimation(this.Width - pixels, duration, FillBehavior.HoldEnd);
            this.BeginAnimation(Canvas.WidthProperty, da);
            da = new DoubleAnimation(_filling.Width - pixels, duration, FillBehavior.HoldEnd);
            _filling.BeginAnimation(Canvas.WidthProperty, da);
            da = new DoubleAnimation(_border.Width - pixels, duration, FillBehavior.HoldEnd);
            _border.BeginAnimation(Canvas.WidthProperty, da);

            RectAnimation ra = new RectAnimation(new Rect(0, 0, this.Width - pixels, this.Height + 5), duration, FillBehavior.HoldEnd);
            (this.Clip as RectangleGeometry).BeginAnimation(RectangleGeometry.RectProperty, ra);
        }

        internal void MakeWider(double pixels, Duration duration)
        {
            DoubleAnimation da;

            // Left is not animated here, so only the right edge moves out, unlike MoveLeft.
            da = new DoubleAnimation(this.Width + pixels, duration, FillBehavior.HoldEnd);
            this.BeginAnimation(Canvas.WidthProperty, da);

            da = new DoubleAnimation(_filling.Width + pixels, duration, FillBehavior.HoldEnd);
            _filling.BeginAnimation(Canvas.WidthProperty, da);

            da = new DoubleAnimation(_border.Width + pixels, duration, FillBehavior.HoldEnd);
            _border.BeginAnimation(Canvas.WidthProperty, da);

            RectAnimation ra = new RectAnimation(new Rect(0, 0, this.Width + pixels, this.Height + 5), duration, FillBehavior.HoldEnd);
            (this.Clip as RectangleGeometry).BeginAnimation(RectangleGeometry.RectProperty, ra);

        }

        internal void MakeShorter(double pixels, Duration duration)
        {
            DoubleAnimation da;

            // Shrinks from the right while Left stays fixed; each target is the current width
            // minus pixels.
            da = new DoubleAnimation(this.Width - pixels, duration, FillBehavior.HoldEnd);
            this.BeginAnimation(Canvas.WidthProperty, da);

            da = new DoubleAnimation(_filling.Width - pixels, duration, FillBehavior.HoldEnd);
            _filling.BeginAnimation(Canvas.WidthProperty, da);

            da = new DoubleAnimation(_border.Width - pixels, duration, FillBehavior.HoldEnd);
            _border.BeginAnimation(Canvas.WidthProperty, da);

            RectAnimation ra = new RectAnimation(new Rect(0, 0, this.Width - pixels, this.Height + 5), duration, FillBehavior.HoldEnd);
            (this.Clip as RectangleGeometry).BeginAnimation(RectangleGeometry.RectProperty, ra);

        }

        internal void UpdateText(string text, bool showAdvanced)
        {
            _text.Text = text;
            if (showAdvanced)
            {
                // Measures with the caption's own family, style, weight, stretch and size, so the
                // width matches what the TextBlock renders.
                var formattedText = new FormattedText(_text.Text, System.Globalization.CultureInfo.CurrentCulture, _text.FlowDirection, new Typeface(_text.FontFamily, _text.FontStyle, _text.FontWeight, _text.FontStretch), _text.FontSize, _text.Foreground);
                // Places the advanced label 15 pixels after the end of the caption text; a caption
                // measuring 120 puts it at Left 135, on the caption's baseline row.
                Canvas.SetLeft(_advancedText, formattedText.WidthIncludingTrailingWhitespace + 15);
                Canvas.SetTop(_advancedText, Canvas.GetTop(_text));

                // Adding an element that is already a child of the panel throws, so the label is
                // added only when absent.
                if (!this.Children.Contains(_advancedText))
                {
                    this.Children.Add(_advancedText);
                }
            }
            else
            {
                // Removing a label that is not currently a child does nothing, so hiding it twice
                // is harmless.
                this.Children.Remove(_advancedText);
            }


        }

        internal void ClearAnimations()
        {
            // Passing null removes the animation, so each Width returns to its base value, for
            // example the last SetWidth value.
            this.BeginAnimation(Canvas.WidthProperty, null);
            _filling.BeginAnimation(Canvas.WidthProperty, null);
            _border.BeginAnimation(Canvas.WidthProperty, null);
            (this.Clip as RectangleGeometry).BeginAnimation(RectangleGeometry.RectProperty, null);

        }
        #endregion

        /// <summary>
        /// Unlike UpdateText, setting Caption does not reposition the advanced label, which may
        /// then overlap or sit away from the new text.
        /// </summary>
        public string Caption
        {
            get
            {
                return _text.Text;
            }
            set
            {
                _text.Text = value;
            }
        }

        Rectangle _filling;
        Rectangle _border;
        TextBlock _text;
        TextBlock _advancedText;



    }
}
