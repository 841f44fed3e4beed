/*
 * Shows a clickable icon inside a thin rounded border, loading the picture from an image embedded
 * in the running assembly under the name given as url. A mouse-up on the inner image is passed on
 * through SOImageClick. ChangeImage swaps the picture and the stored url together. SetSize and
 * ChangeImage use _icon, which Dispose clears, so call them only before disposing.
 */
using System;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// A border that contains the image
    /// </summary>
    internal class SOImage : Border, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Inner image, created in BuildStructure and set to null by Dispose.
        /// </summary>
        private Image _icon;
        /// <summary>
        /// Resource file name of the picture now shown; BuildStructure and ChangeImage keep it
        /// matched to _icon.Source.
        /// </summary>
        private string _url;
        private bool _isDisposed;

        #endregion

        #region Internal Events

        /// <summary>
        /// Raised from the inner image's MouseUp, so the sender passed on is the Image, not this
        /// border.
        /// </summary>
        public event SOImageClicked SOImageClick;
        public delegate void SOImageClicked(object sender, MouseButtonEventArgs e);

        #endregion

        #region Internal Constructor

        internal SOImage(string url, string tooltip)
        {
            BuildStructure(url, tooltip);
        }

        #endregion

        #region Internal Properties

        internal string Url
        {
            get { return _url; }
        }

        #endregion
        #region Internal Functions

        /// <summary>
        /// The border is kept 2 larger than the image in each dimension to hold its 1-pixel edge on
        /// both sides; for example, a height of 16 gives an image of 16 and a border of 18.
        /// </summary>
        public void SetSize(double height, double width)
        {
            _icon.Height = height;
            Height = height + 2;

            _icon.Width = width;

            if (width != double.NaN)
                Width = width + 2;
            else
                Width = double.NaN;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// The image is sized before the border's own size is worked out from it, so the border
        /// starts at 14 by 14 around a 12 by 12 icon.
        /// </summary>
        private void BuildStructure(string url, string tooltip)
        {
            _url = url;

            _icon = new Image();
            _icon.Source = GetItemPicture(url);
            _icon.Width = 12;
            _icon.Height = 12;

            ToolTip = tooltip;

            _icon.MouseUp += new MouseButtonEventHandler(icon_MouseUp);
            _icon.Cursor = Cursors.Hand;

            Child = _icon;

            Width = _icon.Width + 2;
            Height = _icon.Height + 2;

            BorderBrush = new SolidColorBrush(Color.FromRgb(212, 208, 200));
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(2);
        }

        private void icon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (SOImageClick != null)
                SOImageClick(sender, e);
        }

        #endregion

        #region Private Static Functions

        /// <summary>
        /// Builds the resource name from the images folder prefix plus the lowercased file name, so
        /// "Save.PNG" is looked up as "...Images.save.png". The stream is decoded between BeginInit
        /// and EndInit.
        /// </summary>
        static internal BitmapImage GetItemPicture(string sIconFileName)
        {
            BitmapImage bmp = new BitmapImage();

            Assembly assembly = Assembly.GetExecutingAssembly();
            //embedded resource folder that holds the images
            string sFolder = "SourceCode.SmartObjects.VisualDesigners.Images.";

            //load the control icons.
            try
            {
                bmp.BeginInit();
                // Lowercasing makes the lookup ignore the caller's casing, so the embedded images
                // must be stored under lowercase names to be found.
                bmp.StreamSource = assembly.GetManifestResourceStream(sFolder + sIconFileName.ToLower());
                bmp.EndInit();
            }
            catch (Exception)
            {
                // A bare throw passes a load failure to the caller with its stack trace unchanged.
                throw;
            }

            return bmp;
        }

        #endregion

        /// <summary>
        /// Updates the url first so Url matches the new picture.
        /// </summary>
        internal void ChangeImage(string url)
        {
            _url = url;
            _icon.Source = GetItemPicture(url);
        }

        #region IDisposable Stuff

        /// <summary>Finalizer.</summary>
        ~SOImage()
        {
            // Passing false skips unhooking the image, because other objects may already be
            // finalized, but references are still cleared.
            Dispose(false);

            // Indicate that this instance has been disposed.
            _isDisposed = true;
        }

        /// <summary>Call the dispose method.</summary>
        public void Dispose()
        {
            // Makes a second call to Dispose do nothing.
            if (_isDisposed) return;

            // Dispose of all resources by calling the protected dispose method.
            Dispose(true);

            // Indicate use of the finalize method.
            GC.SuppressFinalize(this);

            // Indicate that this instance has been disposed.
            _isDisposed = true;
        }

        /// <summary>Detaches the event handlers and releases the references held by this image.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_icon != null)
                {
                    // A new delegate for the same method and target counts as equal, so this
                    // removes the handler added in BuildStructure.
                    _icon.MouseUp -= new MouseButtonEventHandler(icon_MouseUp);
                }
            }

            // Clearing the event drops every subscriber, so none of them stay reachable through
            // this image.
            SOImageClick = null;
            _icon = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
