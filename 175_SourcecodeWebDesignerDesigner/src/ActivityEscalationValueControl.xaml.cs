/*
 * Limits a text box to text that parses as an int, reverting any edit that does not, and offers a
 * popup slider for picking the number. _old holds the last accepted text. Each TextChanged either
 * keeps the new text or restores _old, then raises ValueChanged. The slider button opens an
 * ActivityEscalationSlider bounded by the range given to SetMinMax, and each slider move is
 * written back as a whole number through the same TextChanged path. Until SetMinMax is called,
 * both bounds are 0.
 */
using System;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ActivityEscalationValueControl : UserControl
    {
        public event EventHandler ValueChanged;

        private string _old;

        public ActivityEscalationValueControl()
        {
            InitializeComponent();

            _old = ValueText.Text;

            ValueText.TextChanged += new TextChangedEventHandler(ValueText_TextChanged);

            // In Safari only, a key-up handler from SafariBackspaceHandler is added with
            // handledEventsToo set to true, so it runs even after the text box has handled the
            // key.
            if (HtmlPage.BrowserInformation.ProductName == "Safari")
                ValueText.AddHandler(KeyUpEvent, new KeyEventHandler(SafariBackspaceHandler.Backspace_KeyUp), true);
        }

        public void SetMinMax(int minimum, int maximum)
        {
            _minimum = minimum;
            _maximum = maximum;
        }

        private void ValueText_TextChanged(object sender, TextChangedEventArgs e)
        {
            int val = 0;
            // Empty text and "-" fail to parse, while negative numbers such as "-5" pass. For
            // example, typing "12a" over "12" sets the text back to "12". That reassignment can
            // raise TextChanged again, so one edit may raise ValueChanged twice.
            if (!int.TryParse(ValueText.Text, out val))
            {
                ValueText.Text = _old;
            }

            _old = ValueText.Text;

            if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
        }

        public string Value
        {
            get { return ValueText.Text; }
            set { ValueText.Text = value; }
        }

        /// <summary>
        /// True only for text that parses to a positive int; "0", "-3" and empty text all give
        /// false.
        /// </summary>
        public bool IsNumberMoreThanZero
        {
            get
            {
                int val = 0;
                if (int.TryParse(ValueText.Text, out val) && val > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private int _minimum;
        private int _maximum;

        private void SliderButton_Click(object sender, RoutedEventArgs e)
        {
            double result = 0;
            // If parsing fails, result is left at 0, so the slider starts at 0.
            double.TryParse(Value, out result);

            ActivityEscalationSlider slider = new ActivityEscalationSlider(result);
            slider.Width = this.ActualWidth;
            slider.Slider.Minimum = _minimum;
            slider.Slider.Maximum = _maximum;
            slider.ValueChanged += new EventHandler<RoutedPropertyChangedEventArgs<double>>(slider_ValueChanged);

            Popup popup = Page.MainPage.ShowPopup(slider, this, false, PopupAnimations.Normal, new Point(0, 0), new Point(0, 2));

            EventHandler del = null;
            // When the popup closes, this one-shot handler disposes the slider and detaches
            // itself, so the closure stops holding the slider and the popup.
            del = new EventHandler(delegate(object a, EventArgs b)
            {
                slider.Dispose();
                slider = null;
                popup.Closed -= del;
                popup = null;
                del = null;
            });
            popup.Closed += del;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast to int truncates toward zero, so a slider value of 7.8 becomes "7". The new
            // text then passes through ValueText_TextChanged.
            ValueText.Text = ((int)(sender as ActivityEscalationSlider).Slider.Value).ToString();
        }
    }
}
