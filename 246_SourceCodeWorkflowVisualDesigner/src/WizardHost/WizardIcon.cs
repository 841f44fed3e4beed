/*
 * Shows one wizard as a 50x50 clickable icon and switches the host's current wizard to it on a
 * left click. The picture comes from an image attribute on the wizard definition's type if there
 * is one, or otherwise from the definition's own image data through GetImage. While the icon
 * lives, it follows the wizard's EnabledChanged event to dim itself and change its cursor. A click
 * only switches wizards if the host's current page validates and then deactivates. Dispose unhooks
 * that event and drops the references to the wizard and host.
 */
namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using SourceCode.Workflow.WizardFramework.Controls;
    using SourceCode.Framework;
    using SourceCode.Framework.Design;
    using System.Reflection;

    /// <summary>
    /// Wraps the wizard icon.
    /// </summary>
    class WizardIcon : Grid, IDisposable
    {
        private IPropertyWizard _wizard;
        private WizardHost _wizardHost;
        private Grid _image;

        /// <summary>
        /// Scans the instance's type attributes, including inherited ones, and returns the element
        /// built by the first image attribute found, or null when none is found.
        /// </summary>
        private FrameworkElement GetK2Image(object instance)
        {
            foreach (object o in instance.GetType().GetCustomAttributes(true))
            {
                if (o is K2ImageAttribute)
                    return ((K2ImageAttribute)o).GetImage<FrameworkElement>();
            }
            return null;
        }

        /// <summary>
        /// Initializes a new instance of the WizardIcon class.
        /// </summary>
        /// <param name="wizard">The wizard to wrap.</param>
        public WizardIcon(WizardHost host, IPropertyWizard wizard)
        {
            this.Focusable = false;

            _wizardHost = host;
            _wizard = wizard;
            // The subscription lasts until Dispose, so the icon follows the wizard's enabled state
            // for its whole life.
            _wizard.EnabledChanged += new EventHandler(_wizard_EnabledChanged);
            this.Width = 50;
            this.Height = 50;
            this.Background = Brushes.Transparent;
            // An attribute image is scaled to a 32x32 box inside the 50x50 icon; a 64x48 element,
            // for example, gets scales 0.5 and about 0.667.
            if (wizard != null && wizard.Definition != null)
            {
                _image = new Grid();
                FrameworkElement img = GetK2Image(wizard.Definition);
                if (img != null)
                {
                    // The declared Width and Height are preferred; ActualWidth and ActualHeight
                    // are the fallback, and an image with neither is added unscaled.
                    if (img.Width > 0 && img.Height > 0)
                        img.LayoutTransform = new ScaleTransform(32 / img.Width, 32 / img.Height);
                    else if (img.ActualWidth > 0 && img.ActualHeight > 0)
                        img.LayoutTransform = new ScaleTransform(32 / img.ActualWidth, 32 / img.ActualHeight);
                    _image.Children.Add(img);
                }
                else
                    _image = GetImage();
            }
            // _image stays null when there is no wizard or no definition, and the icon is then an
            // empty transparent square.
            if (_image != null)
                this.Children.Add(_image);
            this.Cursor = _wizard.Enabled ? Cursors.Hand : Cursors.Arrow;
            if (_wizard.Definition != null && _wizard.Definition.RegisteredItem != null)
                this.ToolTip = KPREditorsContainer.CreateSimpleTooltip(_wizard.Definition.RegisteredItem.Text);
        }

        /// <summary>
        /// Only opacity and cursor change; clicks on a disabled wizard are turned away in
        /// OnMouseLeftButtonDown.
        /// </summary>
        private void _wizard_EnabledChanged(object sender, EventArgs e)
        {
            if (_wizard.Enabled)
                this.Opacity = 1;
            else
                this.Opacity = 0.3;
            this.Cursor = _wizard.Enabled ? Cursors.Hand : Cursors.Arrow;
        }

        /// <summary>
        /// Gets the wizard that this wraps.
        /// </summary>
        internal IPropertyWizard Wizard { get { return _wizard; } }

        /// <summary>
        /// Focus is passed on downward and the event marked handled, so the icon never holds
        /// keyboard focus itself.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            e.Handled = true;
        }

        /// <summary>
        /// Gets a grid transparent with dimensions of 64x64.
        /// </summary>
        /// <returns>The grid.</returns>
        internal Grid GetBlankIcon()
        {
            // GetImage resizes this grid to the icon's size, so the 64x64 here does not survive
            // when it is used there.
            return new Grid()
            {
                Background = new SolidColorBrush(Colors.Transparent),
                Width = 64,
                Height = 64
            };
        }


        /// <summary>
        /// Gets a grid holding the wizard's image, sized like this icon.
        /// </summary>
        /// <returns>The grid</returns>
        internal Grid GetImage()
        {
            Grid gdImg = null;
            // Each image kind is turned into a grid of its own: Icon is converted to a bitmap
            // source, XamlBytes is parsed into an element and scaled to 32x32 when it has a
            // declared size, and Png uses the first decoded frame.
            switch (_wizard.Definition.Image.Type)
            {
                case K2ImageType.None:
                    gdImg = GetBlankIcon();
                    break;
                case K2ImageType.Icon:
                    {
                        gdImg = new Grid();
                        Image img = new Image();
                        img.Source = CommonMethods.CreateBitmapSourceFromBitmap(_wizard.Definition.Image.Icon);
                        gdImg.Children.Add(img);
                    }
                    break;
                case K2ImageType.XamlBytes:
                    {
                        gdImg = new Grid();
                        FrameworkElement el = KPREditorsContainer.GetXAMLObject(_wizard.Definition.Image.XamlBytes);
                        if (el.Width > 0 && el.Height > 0)
                            el.LayoutTransform = new ScaleTransform(32 / el.Width, 32 / el.Height);
                        gdImg.Children.Add(el);
                    }
                    break;
                case K2ImageType.Png:
                    {
                        // BitmapCacheOption.OnLoad reads the whole stream while decoding, so the
                        // image does not depend on the stream afterwards.
                        BitmapSource bSource = new PngBitmapDecoder(_wizard.Definition.Image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                        gdImg = new Grid();
                        Image img = new Image();
                        img.Source = bSource;
                        gdImg.Children.Add(img);
                    }
                    break;
            }
            // Every branch ends with a transparent grid the size of this icon (50x50), placed at
            // the top left of any Canvas parent.
            gdImg.Background = Brushes.Transparent;
            gdImg.Width = this.Width;
            gdImg.Height = this.Height;
            Canvas.SetLeft(gdImg, 0);
            Canvas.SetTop(gdImg, 0);

            return gdImg;
        }

        /// <summary>
        /// The whole attempt runs with the window holding mouse capture and showing a wait cursor;
        /// the finally block restores both, even after an early return or an error.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                if (!_wizard.Enabled)
                    return;

                Mouse.Capture(_wizardHost.Window);

                _wizardHost.Window.Cursor = Cursors.Wait;

                // Validate comes before Deactivate, and the switch is abandoned if either returns
                // false, so the current page is never left half-closed.
                if (_wizardHost.CurrentWizard.CurrentPage.Validate())
                {
                    if (_wizardHost.CurrentWizard.CurrentPage.Deactivate())
                    {
                        base.OnMouseLeftButtonDown(e);
                        _wizardHost.CurrentWizard = _wizard;
                        // A wizard with no pages becomes current without any page being shown.
                        if (_wizard.Pages.Length != 0)
                            _wizardHost.PageArea.ShowPage(_wizard.CurrentPage);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.DisplayError(ex);
            }
            finally
            {
                _wizardHost.Window.Cursor = Cursors.Arrow;
                Mouse.Capture(null);
            }
        }

        internal void Highlight()
        {
            // Same light grey as the outer frame of the page thumbnails.
            this.Background = new SolidColorBrush(Color.FromRgb(225, 225, 224));
        }

        internal void Unhighlight()
        {
            this.Background = Brushes.Transparent;
        }

        ~WizardIcon()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both the finalizer path and Dispose clear the references, but only an explicit Dispose
        /// unhooks the event, since the wizard may already be gone during finalization.
        /// </summary>
        protected void Dispose(bool disposing)
        {          
                if (disposing && _wizard != null)
                {
                    _wizard.EnabledChanged -= new EventHandler(_wizard_EnabledChanged);
                }
                _wizardHost = null; 
                _wizard = null;          
        }
    }
}
