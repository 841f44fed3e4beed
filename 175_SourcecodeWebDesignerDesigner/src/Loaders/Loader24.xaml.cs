/*
 * Spinner control that plays its Spin animation, holding back any start requested before the
 * Loaded event until that event fires; setting SpinnerText turns it into a white, bordered box 250
 * wide with a visible label.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Loaders
{
    public partial class Loader24 : UserControl
    {
        private bool _isLoaded;
        /// <summary>
        /// Pending start request made before Loaded; StopAnimation clears it, so a stop issued
        /// before loading cancels the deferred start.
        /// </summary>
        private bool _mustAnimate;

        public Loader24()
        {
            InitializeComponent();

            Loaded += LoaderAnimationControl_Loaded;
        }

        private void LoaderAnimationControl_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;

            if (_mustAnimate)
            {
                StartAnimation();
            }
        }

        public string SpinnerText
        {
            get { return lblSpinnerText.Text; }
            set 
            {
                // NaN means automatic size, which clears any fixed size while the border and label
                // change; the width is fixed again at 250 below.
                Height = double.NaN;
                Width = double.NaN;
                OutsideBorder.BorderThickness = new Thickness(1);
                OutsideBorder.Background = new SolidColorBrush(Colors.White);
                lblSpinnerText.Visibility = Visibility.Visible;

                lblSpinnerText.Text = value.Trim();

                spinnerGrid.Margin = new Thickness(0, 15, 0, 0);

                Width = 250;
                UpdateLayout();
            }

        }

        public void StartAnimation()
        {
            // Before loading, only remember the request; the Loaded handler calls back in here
            // once _isLoaded is true.
            if (!_isLoaded)
            {
                _mustAnimate = true;
                return;
            }

            Visibility = Visibility.Visible;

            Spin.Begin();
        }

        public void StopAnimation()
        {
            Visibility = Visibility.Collapsed;
            _mustAnimate = false;
            Spin.Stop();
        }
    }
}
