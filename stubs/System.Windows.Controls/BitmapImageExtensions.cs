// Stand-in (see the project file): Silverlight's BitmapImage.SetSource, which WPF's BitmapImage
// lacks: the image is read from the stream at once.
using System.IO;
using System.Windows.Media.Imaging;

namespace System.Windows.Media.Imaging
{
    public static class BitmapImageExtensions
    {
        public static void SetSource(this BitmapImage image, Stream streamSource)
        {
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = streamSource;
            image.EndInit();
        }
    }
}
