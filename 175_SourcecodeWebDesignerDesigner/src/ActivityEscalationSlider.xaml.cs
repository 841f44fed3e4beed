/*
 * Hosts a Slider set to the value passed in and forwards each of its changes through ValueChanged,
 * with this control as sender and the slider's own event arguments. Dispose does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ActivityEscalationSlider : UserControl, IDisposable
    {
        public event EventHandler<RoutedPropertyChangedEventArgs<double>> ValueChanged;

        public ActivityEscalationSlider(double value)
        {
            InitializeComponent();
            Slider.Value = value;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ValueChanged != null) ValueChanged(this, e);
        }

        public void Dispose()
        {
        }
    }
}
