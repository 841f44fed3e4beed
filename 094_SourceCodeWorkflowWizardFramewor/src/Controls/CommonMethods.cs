using System.Runtime.InteropServices;
using System.Resources;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Globalization;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    /// <summary>
    /// Useful methods
    /// </summary>
    public class CommonMethods
    {
        /// <summary>
        /// Raises the window with the given native handle. Returns false if user32 fails.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool BringWindowToTop(System.IntPtr handle);

        [DllImport("gdi32")]
        static extern int DeleteObject(System.IntPtr o);

        /// <summary>
        /// Converts a Bitmap to a BitmapImage.
        /// </summary>
        /// <param name="bitmap">The Bitmap to convert</param>
        /// <param name="format">The image format</param>
        /// <returns>A BitmapImage that is Freezed(Cannot be modified by other)</returns>
        public static BitmapImage CreateBitmapFromSource(System.Drawing.Bitmap bitmap, ImageFormat format)
        {
            BitmapImage bitmapSource = new BitmapImage();

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The image is always encoded as PNG here.
                bitmap.Save(memoryStream, ImageFormat.Png);
                bitmapSource.BeginInit();
                bitmapSource.StreamSource = memoryStream;
                // OnLoad decodes all pixels during EndInit, so the stream can be disposed when the
                // using block ends. Freeze lets the image be used from other threads.
                bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                bitmapSource.EndInit();
                bitmapSource.Freeze();
            }

            return bitmapSource;
        }

        public static BitmapImage CreateBitmapFromSource(int width, int height, System.Drawing.Bitmap bitmap, ImageFormat format)
        {
            BitmapImage bitmapSource = new BitmapImage();

            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, format);
                bitmapSource.BeginInit();
                // Setting both decode sizes scales to exactly those pixels without keeping the
                // aspect ratio. For example, a 64x32 bitmap at 16, 16 becomes 16x16.
                bitmapSource.DecodePixelHeight = height;
                bitmapSource.DecodePixelWidth = width;
                bitmapSource.StreamSource = memoryStream;
                bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                bitmapSource.EndInit();
                bitmapSource.Freeze();
            }

            return bitmapSource;
        }

        /// <summary>
        /// Converts an Icon To a Freeezed instance of BitmapSource
        /// </summary>
        /// <param name="icon">The icon to convert</param>
        /// <returns>A BitmapSource that is Freezed(Cannot be modified by other)</returns>
        public static BitmapSource CreateBitmapSourceFromBitmap(Icon icon)
        {
            // The temporary bitmap can be disposed because the PNG bytes were fully decoded inside
            // CreateBitmapFromSource.
            using (Bitmap _bitmap = icon.ToBitmap())
            {
                return CreateBitmapFromSource(_bitmap, ImageFormat.Png);
            }
        }

        public static BitmapSource CreateBitmapSourceFromBitmap(System.Drawing.Bitmap bitmap)
        {
            // This keeps the bitmap's native size, so a 32x32 source decodes to 32x32.
            return CreateBitmapSourceFromBitmap(bitmap, bitmap.Width, bitmap.Height);
        }

        public static BitmapSource CreateBitmapSourceFromBitmap(System.Drawing.Bitmap bitmap, int width, int height)
        {
            BitmapImage bitmapSource = new BitmapImage();


            using (MemoryStream memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, ImageFormat.Png);
                bitmapSource.BeginInit();
                bitmapSource.DecodePixelHeight = height;
                bitmapSource.DecodePixelWidth = width;

                bitmapSource.CacheOption = BitmapCacheOption.OnLoad;
                bitmapSource.StreamSource = memoryStream;
                bitmapSource.EndInit();
                bitmapSource.Freeze();
            }

            return bitmapSource;
        }
        /// <summary>
        /// Retrieves the width of the text for a given TextBlock.
        /// </summary>
        /// <param name="element">A TextBlock that contains the text to measure</param>
        /// <returns>The width of the formatted text.</returns>
        public static double GetElementTextWidth(TextBlock element)
        {
            // Only Text is measured, always left to right in the current culture and without
            // wrapping. The element's FlowDirection and width do not affect the result, and the
            // brush has no effect on size.
            FormattedText formattedText = new FormattedText(
                element.Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(element.FontFamily, element.FontStyle, element.FontWeight, element.FontStretch),
                element.FontSize,
                System.Windows.Media.Brushes.Black);
            // The width is in device-independent units (1/96 inch), taken from the longest line if
            // the text contains line breaks.
            return formattedText.Width;
        }

        /// <summary>
        /// Retrieves the height of the text for a given TextBlock.
        /// </summary>
        /// <param name="element">A TextBlock that contains the text to measure</param>
        /// <returns>The height of the formatted text.</returns>
        public static double GetElementTextHeight(TextBlock element)
        {
            FormattedText formattedText = new FormattedText(
                element.Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(element.FontFamily, element.FontStyle, element.FontWeight, element.FontStretch),
                element.FontSize,
                System.Windows.Media.Brushes.Black);
            // The height covers every line produced by line breaks in the text.
            return formattedText.Height;
        }
    }
}
