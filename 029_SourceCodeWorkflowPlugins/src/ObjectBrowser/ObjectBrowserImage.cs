using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Icon of a node in the ObjectBrowser, kept by the plugin under a key and shown by the tree
    /// through Source. The type names the item class the image is meant for.
    /// </summary>
    public class ObjectBrowserImage : IDisposable
    {
        private Icon _icon;
        private Bitmap _bitmap;
        private Type _objectBrowserType;
        private ImageSource _source;

        public ObjectBrowserImage(Icon icon)
            : this(icon, null)
        {
        }

        public ObjectBrowserImage(Icon icon, Type objectBrowserType)
        {
            _icon = icon;
            _objectBrowserType = objectBrowserType;
        }

        public ObjectBrowserImage(Bitmap bitmap)
            : this(bitmap, null)
        {
        }

        public ObjectBrowserImage(Bitmap bitmap, Type objectBrowserType)
        {
            _bitmap = bitmap;
            _objectBrowserType = objectBrowserType;
        }

        public Icon Icon
        {
            get { return _icon; }
        }

        public Type ObjectBrowserType
        {
            get { return _objectBrowserType; }
        }

        /// <summary>
        /// The icon as a WPF image, made on first use.
        /// </summary>
        public ImageSource Source
        {
            get
            {
                if (_source == null && _icon != null)
                {
                    _source = Imaging.CreateBitmapSourceFromHIcon(_icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                else if (_source == null && _bitmap != null)
                {
                    _source = Imaging.CreateBitmapSourceFromHBitmap(_bitmap.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                return _source;
            }
        }

        public void Dispose()
        {
            if (_icon != null) _icon.Dispose();
            if (_bitmap != null) _bitmap.Dispose();
            _icon = null;
            _bitmap = null;
            _source = null;
            _objectBrowserType = null;
        }
    }
}
