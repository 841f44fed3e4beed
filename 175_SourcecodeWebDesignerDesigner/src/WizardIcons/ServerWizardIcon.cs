/*
 * A square image control that loads its bitmap from a name or an address. It keeps its constructor
 * arguments so that Clone can build a fresh copy with the same settings. The size enum sets the
 * initial pixel size; SetSize can change it later.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Sourcecode.WebDesigner.Designer.WizardIcons
{
    /// <summary>
    /// A wizard's or template's icon, fetched from the designer's server: by image name from its
    /// images folder, or from a full address.
    /// </summary>
    public class ServerWizardIcon : UserControl
    {
        private readonly string _source;
        private readonly bool _isImageName;
        private readonly double _opacity;
        private readonly ServerWizardIconSizes _size;
        private readonly Image _image;

        /// <summary>
        /// Treats the string as an image name and draws it fully opaque.
        /// </summary>
        public ServerWizardIcon(string imageName, ServerWizardIconSizes size)
            : this(imageName, true, 1.0, size)
        {
        }

        public ServerWizardIcon(string source, bool isImageName, double opacity, ServerWizardIconSizes size)
        {
            _source = source;
            _isImageName = isImageName;
            _opacity = opacity;
            _size = size;
            _image = new Image { Stretch = Stretch.Uniform, Opacity = opacity };
            // The enum maps to pixels as s16 to 16, s32 to 32 and s40 to 40; any other value gives
            // 48.
            SetSize(size == ServerWizardIconSizes.s16 ? 16 : size == ServerWizardIconSizes.s32 ? 32 : size == ServerWizardIconSizes.s40 ? 40 : 48);
            Content = _image;

            // With a null or empty source, the image is left with no Source and shows nothing.
            if (!string.IsNullOrEmpty(source))
            {
                // For an image name such as "a.png", the address becomes RootURL +
                // "/images/a.png". Otherwise the string is used as given and may be relative or
                // absolute.
                string address = isImageName ? MainApplication.MainApplicationControl.RootURL + "/images/" + source : source;
                _image.Source = new BitmapImage(new Uri(address, UriKind.RelativeOrAbsolute));
            }
        }

        public void SetSize(double size)
        {
            // Width and height are set to the same value, and with Stretch.Uniform the bitmap
            // keeps its aspect ratio inside that square.
            _image.Width = size;
            _image.Height = size;
        }

        public ServerWizardIcon Clone()
        {
            // The copy is built from the stored constructor arguments, so a size applied later
            // through SetSize is not carried over.
            return new ServerWizardIcon(_source, _isImageName, _opacity, _size);
        }
    }
}
