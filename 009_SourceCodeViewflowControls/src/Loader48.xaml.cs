namespace SourceCode.Viewflow.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;

    public partial class Loader48 : UserControl
    {
        /// <summary>
        /// Set once the Loaded event has fired, and never cleared; the Spin storyboard is only
        /// started after this point.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Remembers a StartAnimation call made before Loaded, so the spin starts as soon as the
        /// control is in the tree.
        /// </summary>
        private bool _mustAnimate = false;

        public Loader48()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.LoaderAnimationControl_Loaded);
        }

        private void LoaderAnimationControl_Loaded(object sender, RoutedEventArgs e)
        {
            this._isLoaded = true;
            if (this._mustAnimate)
            {
                this.StartAnimation();
            }
        }

        /// <summary>
        /// Before Loaded this only queues the start, and the control keeps its current visibility
        /// until then.
        /// </summary>
        internal void StartAnimation()
        {
            if (!this._isLoaded)
            {
                this._mustAnimate = true;
            }
            else
            {
                this.Visibility = Visibility.Visible;
                this.Spin.Begin();
            }
        }

        /// <summary>
        /// Collapsing hides the control even if the start was still queued, and the queued flag
        /// is cleared so Loaded will not start it again.
        /// </summary>
        internal void StopAnimation()
        {
            this._mustAnimate = false;
            this.Visibility = Visibility.Collapsed;
            this.Spin.Stop();
        }
    }
}
