/*
 * Forms the content of the error popup: a Grid whose header and message text blocks are filled
 * through Title and Message, and a close image that raises CloseClick when clicked. The owning
 * popup subscribes to CloseClick and closes itself when it fires. Dispose detaches the image
 * handler and drops the named element references.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Interaction logic for K2ErrorBalloon.xaml
    /// </summary>
    public partial class K2ErrorBalloon : Grid, IDisposable
    {
        #region Events
        /// <summary>
        /// Raised with EventArgs.Empty when the user releases the left mouse button over the close
        /// image.
        /// </summary>
        public event EventHandler CloseClick;
        #endregion

        #region Fields
        private bool _isDisposed;
        #endregion

        #region Constructor

        public K2ErrorBalloon()
        {
            InitializeComponent();

            // Loads the close image from an embedded PNG resource as a 13 by 13 bitmap. It has to
            // come after InitializeComponent, which creates closeIcon.
            closeIcon.Source = CommonMethods.CreateBitmapFromSource(13, 13, WizardFramework.Resources.K2ErrorBalloonClose, System.Drawing.Imaging.ImageFormat.Png);
            closeIcon.MouseLeftButtonUp += closeIcon_MouseLeftButtonUp;
        }

        #endregion

        #region Event Handlers
        private void closeIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when no one is subscribed.
            if (CloseClick != null)
            {
                CloseClick(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Local Methods
        protected override void OnLostFocus(System.Windows.RoutedEventArgs e)
        {
            base.OnLostFocus(e);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The title of the error message.
        /// </summary>
        public string Title
        {
            get
            {
                return txbHeader.Text;
            }
            set
            {
                // The tooltip repeats the title, so text that the layout cuts off can still be
                // read by hovering.
                txbHeader.Text = value;
                txbHeader.ToolTip = value;
            }
        }

        /// <summary>
        /// The details of the error message.
        /// </summary>
        public string Message
        {
            get
            {
                return txbMessage.Text;
            }
            set
            {
                // The message is mirrored into the tooltip for the same reason as the title.
                txbMessage.Text = value;
                txbMessage.ToolTip = value;
            }
        }
        #endregion

        #region IDisposable
        ~K2ErrorBalloon()
        {
            Dispose(false);
            _isDisposed = true;
        }

        /// <summary>
        /// Dispose the object and de-allocate the resources.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// The named elements are nulled only when disposing is true. After that, Title and Message
        /// have no text blocks to read or write. CloseClick is cleared in both paths, including
        /// from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                closeIcon.MouseLeftButtonUp -= closeIcon_MouseLeftButtonUp;
                closeBorder = null;
                closeIcon = null;
                txbHeader = null;
                txbMessage = null;
            }

            CloseClick = null;
        }

        /// <summary>
        /// Checks if the object has been disposed.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion


    }
}
