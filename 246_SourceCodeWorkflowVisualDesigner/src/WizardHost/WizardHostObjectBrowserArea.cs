/*
 * Builds a fixed-width side panel for the wizard host. The panel holds a context browser from the
 * parent process's IContextBrowserService inside a clipped container, under a rounded border
 * rectangle. The constructor sizes the panel to span both the main and page areas of the host. The
 * page-area methods shrink or grow the panel, border, container and browser together by the page
 * area height plus 2, either at once or by animation, and give a hidden browser a clip of zero
 * width. Resize drops any running width and clip animations before applying a new width. The
 * parent-window methods move the browser's native owner handle between windows.
 */
namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Shapes;
	using System.Windows.Media.Animation;
	using System.Windows.Controls;

	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.WizardFramework.Interfaces;

    /// <summary>
    /// Canvas that stacks the clipped browser container beneath the border rectangle; IDisposable
    /// lets the host release the browser and the child elements.
    /// </summary>
    internal class WizardHostObjectBrowserArea : Canvas, IDisposable
    {
        WizardHost _parentWizardHost;
        Rectangle _border;
        /// <summary>
        /// Null when there is no parent process, the service is unavailable, or creation threw;
        /// every member checks it before use.
        /// </summary>
        IContextBrowser _objectBrowser;
        Canvas _objectBrowserContainer;
        /// <summary>
        /// Handle the browser reported just before it was moved to another window.
        /// </summary>
        IntPtr _previousObjectBrowserWindowHandle = IntPtr.Zero;

        internal WizardHostObjectBrowserArea(WizardHost parentWizardHost)
        {
            this._parentWizardHost = parentWizardHost;
            // Only the border color is read from the shared layout data.
            WizardHostLayoutData initialLayoutData = WizardHost.LayoutData;

            Width = 300;
            // Spans both host areas less 3; for example, a main area of 400 and a page area of 200
            // give a height of 597.
            Height = (this._parentWizardHost.MainArea.Height + this._parentWizardHost.PageArea.Height) - 3;

            this._border = new Rectangle();
            this._border.RadiusX = 2;
            this._border.RadiusY = 2;
            this._border.Width = this.Width;
            this._border.Height = this.Height;
            this._border.Stroke = new SolidColorBrush(initialLayoutData.BorderColor);

            _border.RadiusX = 4;
            _border.RadiusY = 4;
            SetLeft(_border, 0);
            SetTop(_border, 0);

            this._objectBrowserContainer = new Canvas();

#region Get term selector control from host
            // Create an object browser control
            try
            {
                // Without a parent process no browser is created, and the container stays empty
                // with no error shown.
                if (this._parentWizardHost.ParentProcess != null)
                {

                    IContextBrowserService contextBrowserService = parentWizardHost.ParentProcess.GetService(typeof(IContextBrowserService)) as IContextBrowserService;
                    if (contextBrowserService != null)
                    {
                        this._objectBrowser = contextBrowserService.CreateContextBrowser(parentWizardHost.ParentProcess, parentWizardHost.ParentProcess);

                        // The browser is sized to the panel so that it fills the clipped
                        // container.
                        this._objectBrowser.Width = this.Width;
                        this._objectBrowser.Height = this.Height;
                        this._objectBrowser.UseVisualStudioMenu = false;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception from the service lookup or from creation leaves the panel without
                // a browser. The user gets a modal message, and the panel shows a red notice
                // turned 90 degrees so it reads along the tall, narrow panel.
                this._objectBrowser = null;
                ModalWindow.ShowMessage(this._parentWizardHost.Window
                                        , WizardHostResources.Message_Error
                                        , WizardHostResources.Message_ErrorLoadingObjectBrowser + "\r\n" + exception.Message
                                        , ModalWindowButtonTypes.OK);

                TextBlock errorMessage = new TextBlock();
                errorMessage.Text = WizardHostResources.UnableToShowObjectBrowser;
                errorMessage.Foreground = Brushes.Red;
                errorMessage.FontSize = 20;
                errorMessage.FontFamily = new FontFamily("Arial");
                errorMessage.LayoutTransform = new RotateTransform(90);

                Canvas.SetLeft(errorMessage, 70);
                Canvas.SetTop(errorMessage, 70);

                this._objectBrowserContainer.Children.Add(errorMessage);

            }
#endregion

            if (this._objectBrowser != null)
            {
                this._objectBrowserContainer.Children.Add(this._objectBrowser as System.Windows.FrameworkElement);
            }

            this._objectBrowserContainer.Width = this.Width;
            this._objectBrowserContainer.Height = this.Height;
            Children.Add(this._objectBrowserContainer);
            // Rounded clip with radius 4, so browser content does not paint past the rounded
            // border corners.
            this._objectBrowserContainer.Clip = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), 4, 4);

            // Added last so the border draws on top of the container.
            Children.Add(this._border);
        }

        internal IServiceProvider GetObjectBrowserServiceProvider()
        {
            return null;
        }

        internal void SetObjectBrowserServiceProvider(IServiceProvider serviceProvider)
        {
        }

        internal void UpdateObjectBrowserContext(object newContext)
        {
        }

        /// <summary>
        /// Animates both clips to the full panel rectangle, which reveals a browser that the
        /// page-area methods clipped to zero width; HoldEnd keeps the full rectangle once the
        /// animation ends. The panel's own Clip is animated only if one exists, because the
        /// constructor sets only the container's clip.
        /// </summary>
        internal void EnsureVisible(Duration duration)
        {
            RectAnimation r = new RectAnimation(new System.Windows.Rect(0, 0, this.Width, this.Height), duration, FillBehavior.HoldEnd);
            this._objectBrowserContainer.Clip.BeginAnimation(RectangleGeometry.RectProperty, r);
            if (Clip != null)
            {
                Clip.BeginAnimation(RectangleGeometry.RectProperty, r);
            }
        }

        /// <summary>
        /// Immediate variant: each of the four heights drops by the page area height plus 2, so 597
        /// with a page area of 200 becomes 395.
        /// </summary>
        internal void OnPageAreaOpening()
        {
            this.Height = this.Height - this._parentWizardHost.PageArea.Height - 2;
            this._border.Height = this._border.Height - this._parentWizardHost.PageArea.Height - 2;
            this._objectBrowserContainer.Height = this._objectBrowserContainer.Height - this._parentWizardHost.PageArea.Height - 2;

            if (this._objectBrowser != null)
            {
                this._objectBrowser.Height = this._objectBrowser.Height - this._parentWizardHost.PageArea.Height - 2;
            }

            // The clip takes the already shrunk container height, and a hidden
            // browser gets a zero-width clip.
            System.Windows.Rect rect = new System.Windows.Rect(0, 0, this._parentWizardHost.IsObjectBrowserVisible ? this.Width : 0
                                            , this._objectBrowserContainer.Height);
            this._objectBrowserContainer.Clip = new RectangleGeometry(rect, 4, 4);
            this.Clip = new RectangleGeometry(rect, 4, 4);
        }

        /// <summary>
        /// Animated variant of the same shrink. Targets are computed from the current values when
        /// the call starts, and HoldEnd keeps the animated heights in force over the base values
        /// after the animation ends.
        /// </summary>
        internal void OnPageAreaOpening(Duration duration)
        {
            DoubleAnimation wob = new DoubleAnimation(this.Height - this._parentWizardHost.PageArea.Height - 2, duration, FillBehavior.HoldEnd);
            this.BeginAnimation(Canvas.HeightProperty, wob);

            wob = new DoubleAnimation(this._border.Height - this._parentWizardHost.PageArea.Height - 2, duration, FillBehavior.HoldEnd);
            this._border.BeginAnimation(Canvas.HeightProperty, wob);

            wob = new DoubleAnimation(this._objectBrowserContainer.Height - this._parentWizardHost.PageArea.Height - 2, duration, FillBehavior.HoldEnd);
            this._objectBrowserContainer.BeginAnimation(Canvas.HeightProperty, wob);

            if (this._objectBrowser != null)
            {
                wob = new DoubleAnimation(this._objectBrowser.Height - this._parentWizardHost.PageArea.Height - 2, duration, FillBehavior.HoldEnd);
                ((UIElement)this._objectBrowser).BeginAnimation(Canvas.HeightProperty, wob);
            }

            // The clip height uses the same target as the container, and the width is zero while
            // the browser is hidden.
            RectAnimation r = new RectAnimation(new System.Windows.Rect(0, 0, this._parentWizardHost.IsObjectBrowserVisible ? this.Width : 0
                                            , this._objectBrowserContainer.Height - this._parentWizardHost.PageArea.Height - 2), duration, FillBehavior.HoldEnd);
            // Relies on the container Clip set by the constructor or by a previous call.
            this._objectBrowserContainer.Clip.BeginAnimation(RectangleGeometry.RectProperty, r);

            if (this.Clip != null)
            {
                Clip.BeginAnimation(RectangleGeometry.RectProperty, r);
            }
        }

        /// <summary>
        /// Reverses the opening shrink by adding the page area height plus 2 to each height, so 395
        /// goes back to 597 with a page area of 200.
        /// </summary>
        internal void OnPageAreaClosing(Duration duration)
        {
            DoubleAnimation wob = new DoubleAnimation(this.Height + this._parentWizardHost.PageArea.Height + 2, duration, FillBehavior.HoldEnd);
            this.BeginAnimation(Canvas.HeightProperty, wob);

            wob = new DoubleAnimation(this._border.Height + this._parentWizardHost.PageArea.Height + 2, duration, FillBehavior.HoldEnd);
            this._border.BeginAnimation(Canvas.HeightProperty, wob);

            wob = new DoubleAnimation(this._objectBrowserContainer.Height + this._parentWizardHost.PageArea.Height + 2, duration, FillBehavior.HoldEnd);
            this._objectBrowserContainer.BeginAnimation(Canvas.HeightProperty, wob);

            if (this._objectBrowser != null)
            {
                wob = new DoubleAnimation(this._objectBrowser.Height + this._parentWizardHost.PageArea.Height + 2, duration, FillBehavior.HoldEnd);
                ((UIElement)this._objectBrowser).BeginAnimation(Canvas.HeightProperty, wob);
            }

            RectAnimation r = new RectAnimation(new System.Windows.Rect(0, 0, this._parentWizardHost.IsObjectBrowserVisible ? this.Width : 0
                                            , this._objectBrowserContainer.Height + this._parentWizardHost.PageArea.Height + 2), duration, FillBehavior.HoldEnd);
            this._objectBrowserContainer.Clip.BeginAnimation(RectangleGeometry.RectProperty, r);

            if (this.Clip != null)
            {
                Clip.BeginAnimation(RectangleGeometry.RectProperty, r);
            }
        }

        /// <summary>
        /// Changes the width by inc, which may be negative to narrow the panel.
        /// </summary>
        internal void Resize(double inc)
        {
            // Passing null removes the running width and clip animations. The base values set
            // below then take effect instead of staying hidden behind a held animation end value.
            this.BeginAnimation(Canvas.WidthProperty, null);
            this._border.BeginAnimation(Canvas.WidthProperty, null);
            if (this._objectBrowser != null)
            {
                ((UIElement)this._objectBrowser).BeginAnimation(Canvas.WidthProperty, null);
            }
            this._objectBrowserContainer.BeginAnimation(Canvas.WidthProperty, null);
            this._objectBrowserContainer.Clip.BeginAnimation(RectangleGeometry.RectProperty, null);

            if (this.Clip != null)
            {
                Clip.BeginAnimation(RectangleGeometry.RectProperty, null);
            }

            this.Width = this.Width + inc;
            this._border.Width = this.Width;
            if (this._objectBrowser != null)
            {
                this._objectBrowser.Width = this.Width;
            }
            this._objectBrowserContainer.Width = this.Width;
            // A fresh full-width clip replaces the container's clip and uses the height the panel
            // currently reads.
            this._objectBrowserContainer.Clip = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), 4, 4);
        }

        internal object GetObjectBrowserContext()
        {
            return null;
        }

        /// <summary>
        /// Reparents the browser's native window to the given WPF window and first remembers the
        /// browser's old handle.
        /// </summary>
        internal void SetObjectBrowserParentWindow(Window window)
        {
            // Set the Windows.Interop.WindowInteropHelper.Handle for the new window
            if (this._objectBrowser != null)
            {
                this._previousObjectBrowserWindowHandle = this._objectBrowser.WindowHandle;
                // WindowInteropHelper exposes the native window handle behind the WPF window.
                System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(window);
                this._objectBrowser.SetParentWindowHandle(wih.Handle);
            }
        }

        internal void ResetObjectBrowserParentWindow()
        {
            if (this._objectBrowser != null)
            {
                // Hands the browser back to the host's parent window handle.
                this._objectBrowser.SetParentWindowHandle(this._parentWizardHost.ParentWindowHandle);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Drops the host reference, disposes the browser, and clears both child collections so the
        /// visuals are released; the cast requires the browser to implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            this._parentWizardHost = null;
            if (this._objectBrowser != null)
            {
                ((IDisposable)this._objectBrowser).Dispose();
            }
            if (this._objectBrowserContainer != null)
            {
                this._objectBrowserContainer.Children.Clear();
            }

            if (this.Children != null)
            {
                this.Children.Clear();
            }

        }
        #endregion
    }
}
