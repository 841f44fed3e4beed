/*
 * Shared helpers for the process designer: rendering WPF elements to images, converting points,
 * sizes, colours and bitmaps between System.Drawing and WPF, base64 image round-trips, error
 * dialogs and searching element trees for focus. A single ProcessDesigner is stored once through
 * the ProcessDesigner property and then read by the selection helpers and DropTargetContainer. The
 * selection helpers return null until it is set. GDI bitmaps are converted through an HBITMAP
 * handle that is deleted after the WPF bitmap source is built, and the WPF results are frozen.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Drawing = System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.DesignerFramework;
using Forms = System.Windows.Forms;
using System;
using System.Xaml;
using System.Collections.Generic;
using Point = System.Windows.Point;
using System.Xaml.Schema;
using SourceCode.Workflow.Design;
using System.Diagnostics;
using System.ComponentModel.Design;

namespace SourceCode.Workflow.VisualDesigners
{
    public static class Utilities
    {
        /// <summary>
        /// Set through ProcessDesigner and read by every static helper here that needs the current
        /// designer surface.
        /// </summary>
        private static ProcessDesigner _processDesigner;

        /// <summary>
        ///     Deletes a GDI object from memory
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        /// <summary>
        /// Get GraphiscDivice Capabillities
        /// </summary>
        /// <param name="hdc">Handle to DC</param>
        /// <param name="nIndex">Index of Value to Return.</param>
        /// <returns>Current value of the parameter.</returns>
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Get Device Context of Window
        /// </summary>
        /// <param name="hWnd">Window Handle for which DC is required.</param>
        /// <returns>Device Context of the given window.</returns>
        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        /// <summary>
        /// The property can be written only once. The first non-null assignment sticks and later
        /// assignments are silently ignored, so a second designer never replaces the first.
        /// </summary>
        internal static ProcessDesigner ProcessDesigner
        {
            get { return _processDesigner; }
            set
            {
                if (_processDesigner == null)
                {
                    _processDesigner = value;
                }
            }
        }

        /// <summary>
        ///     Converts a WPF FrameworkElement to a System.Drawing.Image
        /// </summary>
        /// <param name="element">The WPF element.</param>
        /// <returns>
        ///     The image of the element. FWIW I think it is a PNG really (PngBitmapEncoder), however it has been wrapped in
        ///     System.Drawing et al.
        /// </returns>
        public static Drawing.Image GetImageFromUIElement(FrameworkElement element)
        {
            // The stream is left open because GDI+ Image.FromStream expects its stream to stay
            // open for the image's lifetime.
            var ms = new MemoryStream();
            {
                RenderTargetBitmap rtb;
                // The ActualHeight test picks both dimensions. An element that has not been laid
                // out yet reports an ActualHeight of 0, so its declared Width and Height are used
                // instead.
                if (element.ActualHeight > 0)
                {
                    rtb = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96,
                        System.Windows.Media.PixelFormats.Pbgra32);
                }
                else
                {
                    rtb = new RenderTargetBitmap((int)element.Width, (int)element.Height, 96, 96,
                        System.Windows.Media.PixelFormats.Pbgra32);
                }

                // Renders at 96 DPI, so one device-independent unit becomes one pixel; a 120 x 40
                // element yields a 120 x 40 image.
                rtb.Render(element);

                // The render is PNG-encoded into the stream and GDI+ reads it back, which gives a
                // System.Drawing image of the same pixels.
                var png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(rtb));
                png.Save(ms);
                return (Drawing.Image.FromStream(ms));
            }
        }

        /// <summary>
        /// Builds drag-and-drop data for the designer's current copy selection, or returns null
        /// when no designer has been registered.
        /// </summary>
        public static DataObject GetSelectedItemsDataObject()
        {
            if (_processDesigner != null)
            {
                return (_processDesigner.GetDragDropData(_processDesigner.ProcessView.GetCopyObject()));
            }

            return null;
        }

        /// <summary>
        /// Captures the area of the registered designer covered by the selected items, or returns
        /// null when none is registered.
        /// </summary>
        public static BitmapSource GetWin32BitmapFromSelection()
        {
            return _processDesigner == null
                ? null
                : GetWin32BitmapFromUIElement(_processDesigner, _processDesigner.GetSelectedItemsRectangle());
        }

        public static BitmapSource GetWin32BitmapFromUIElement(FrameworkElement element, Int32Rect regionInsideElement)
        {
            int x = regionInsideElement.X;
            int y = regionInsideElement.Y;
            var height = regionInsideElement.Height;
            var width = regionInsideElement.Width;

            // Clamps the requested region so the crop stays inside the rendered bitmap. The origin
            // is at least 1, the size is at least 1, and the right and bottom edges are kept one
            // pixel short of the element's edge.
            if (regionInsideElement.X <= 0)
            {
                x = 1;
            }

            if (regionInsideElement.Y <= 0)
            {
                y = 1;
            }

            if (regionInsideElement.Width <= 0)
            {
                width = 1;
            }

            if (regionInsideElement.Height <= 0)
            {
                height = 1;
            }

            // As in GetImageFromUIElement, whether the height has been laid out decides whether
            // actual or declared sizes are used for both dimensions.
            double elementWidth = element.ActualHeight > 0 ? element.ActualWidth : element.Width;
            double elementHeight = element.ActualHeight > 0 ? element.ActualHeight : element.Height;
            // For example, region (0, 10, 500, 50) on a 300 x 200 element gives x = 1 and y = 10.
            // Since 500 + 1 >= 299, width becomes 300 - 1 - 1 = 298. Since 50 + 10 < 199, height
            // stays 50. The test uses the requested width together with the clamped x.
            if (regionInsideElement.Width + x >= elementWidth - 1)
            {
                width = (int)elementWidth - x - 1;
            }

            if (regionInsideElement.Height + y >= elementHeight - 1)
            {
                height = (int)elementHeight - y - 1;
            }

            regionInsideElement = new Int32Rect(x, y, width, height);
            RenderTargetBitmap rtb;
            if (element.ActualHeight > 0)
            {
                rtb = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 0, 0,
                    System.Windows.Media.PixelFormats.Pbgra32);
            }
            else
            {
                rtb = new RenderTargetBitmap((int)element.Width, (int)element.Height, 0, 0,
                    System.Windows.Media.PixelFormats.Pbgra32);
            }

            rtb.Render(element);

            // Cropping takes the clamped region out of the full render. Freezing makes the result
            // immutable, so it can be used from other threads.
            var cb = new CroppedBitmap(rtb, regionInsideElement);
            cb.Freeze();
            return (cb);
        }

        public static BitmapSource CreateBitmapSourceFromBitmap(Drawing.Bitmap source)
        {
            // GetHbitmap creates a GDI bitmap handle that this method owns and must release.
            var handle = source.GetHbitmap();

            try
            {
                var result = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight(source.Width, source.Height));

                result.Freeze();

                return result;
            }
            finally
            {
                // Runs on both success and failure of the conversion, so the handle is released
                // either way.
                DeleteObject(handle);
            }
        }

        /// <summary>
        /// Wraps the converted, frozen bitmap source in an Image control, with BeginInit and
        /// EndInit batching the source assignment as one initialisation.
        /// </summary>
        public static System.Windows.Controls.Image CreateBitmapFromResource(Drawing.Bitmap bitmap)
        {
            var image = new System.Windows.Controls.Image();
            image.BeginInit();
            image.Source = CreateBitmapSourceFromBitmap(bitmap);
            image.EndInit();
            return image;
        }

        public static Point ConvertToSystemWindowsPoint(this Drawing.Point point)
        {
            return new Point(point.X, point.Y);
        }

        /// <summary>
        /// Casting truncates toward zero: (2.7, -1.5) becomes (2, -1).
        /// </summary>
        public static Drawing.Point ConvertToSystemDrawingPoint(this Point point)
        {
            return new Drawing.Point((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Fractional sizes are truncated, so 10.9 x 4.2 becomes 10 x 4.
        /// </summary>
        public static Drawing.Size ConvertToSystemDrawingSize(this System.Windows.Size size)
        {
            return new Drawing.Size((int)size.Width, (int)size.Height);
        }

        public static System.Windows.Size ConvertToSystemWindowsSize(this Drawing.Size size)
        {
            return new System.Windows.Size(size.Width, size.Height);
        }

        /// <summary>
        /// Alpha is dropped. FromArgb with three arguments yields a fully opaque colour, so a
        /// half-transparent input comes back with alpha 255.
        /// </summary>
        public static Drawing.Color ConvertToSystemDrawingColor(this System.Windows.Media.Color color)
        {
            return Drawing.Color.FromArgb(color.R, color.G, color.B);
        }

        /// <summary>
        /// FromRgb likewise sets alpha to 255 whatever the source colour's alpha was.
        /// </summary>
        public static System.Windows.Media.Color ConvertToSystemWindowsMediaColor(this Drawing.Color color)
        {
            return System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
        }

        /// <summary>
        /// Shows the text in a modal error box owned by the editor's parent window, with an empty
        /// detail section.
        /// </summary>
        internal static void DisplayError(string error)
        {
            K2MessageBox.ShowMessage(KPREditor.ParentWindowHandle, Resources.ExceptionMessage_AnErrorHasOccurred, error,
                null, ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
        }

        /// <summary>
        /// Includes the stack trace by default.
        /// </summary>
        internal static void DisplayError(Exception e)
        {
            DisplayError(e, true);
        }

        /// <summary>
        /// The message is the exception message, followed by the inner exception's message when
        /// there is one. The detail section carries Source and StackTrace only when showStackTrace
        /// is true and is empty otherwise.
        /// </summary>
        internal static void DisplayError(Exception e, bool showStackTrace)
        {
            K2MessageBox.ShowMessage(KPREditor.ParentWindowHandle, Resources.ExceptionMessage_AnErrorHasOccurred, e.Message +
                                                                                                                   (e.InnerException != null ? "\r\n\r\nInner Exception:\r\n\r\n" + e.InnerException.Message : ""),
                                                                                                                   showStackTrace ? e.Source + "\r\n\r\n" + e.StackTrace : "", ModalWindowIconTypes.Error, ModalWindowButtonTypes.OK);
        }

        /// <summary>
        /// Copies every format the data object reports into a dictionary keyed by format name. A
        /// format whose GetData throws, or a repeated format name that makes Add throw, is skipped
        /// instead of aborting the copy.
        /// </summary>
        internal static Dictionary<string, object> ConvertDataObjectForWizardDataObject(this Forms.IDataObject dataObject)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            foreach (string format in dataObject.GetFormats())
            {
                try
                {
                    dictionary.Add(format, dataObject.GetData(format));
                }
                catch { }
            }

            return dictionary;
        }

        /// <summary>
        /// Same copy for the WPF data-object interface, with the same rule of skipping failed
        /// formats.
        /// </summary>
        internal static Dictionary<string, object> ConvertDataObjectForWizardDataObject(this IDataObject dataObject)
        {
            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            foreach (string format in dataObject.GetFormats())
            {
                try
                {
                    dictionary.Add(format, dataObject.GetData(format));
                }
                catch { }
            }

            return dictionary;
        }

        /// <summary>
        /// PNG-encodes the image source and returns it as base64. Any failure, such as a Source
        /// that is not a BitmapSource, yields an empty string.
        /// </summary>
        public static string ConvertImageToBase64(System.Windows.Controls.Image image)
        {
            try
            {
                using (var target = new MemoryStream())
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image.Source as BitmapSource));
                    encoder.Save(target);

                    var bitmapData = target.ToArray();
                    return Convert.ToBase64String(bitmapData);
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reverses ConvertImageToBase64. It decodes through GDI+ and converts to WPF inside the
        /// using block, before the stream is disposed. Invalid base64 or image data returns an
        /// empty Image instead of throwing.
        /// </summary>
        public static System.Windows.Controls.Image GetImageFromBase64(string base64ImageData)
        {
            try
            {
                using (var ms = new MemoryStream(Convert.FromBase64String(base64ImageData)))
                {
                    return
                        CreateBitmapFromResource(Drawing.Image.FromStream(ms) as Drawing.Bitmap);
                }
            }
            catch
            {
                return new System.Windows.Controls.Image();
            }
        }

        /// <summary>
        /// Depth-first search for the focused element. It checks the element itself, then Panel
        /// children, TreeView items, or a TreeViewItem's header followed by its items. The first
        /// match wins, other control types are not searched into, and a null element returns null.
        /// </summary>
        internal static FrameworkElement GetFocussedElement(FrameworkElement element)
        {
            if (element != null)
            {
                if (element.IsFocused)
                {
                    return element;
                }

                if (element is Panel)
                {
                    foreach (FrameworkElement fchild in (element as Panel).Children)
                    {
                        var focussedElement = GetFocussedElement(fchild);
                        if (focussedElement != null)
                        {
                            return focussedElement;
                        }
                    }
                }
                else if (element is System.Windows.Controls.TreeView)
                {
                    // Items that are not FrameworkElements, such as plain bound data items, are
                    // skipped.
                    foreach (object fchild in (element as System.Windows.Controls.TreeView).Items)
                    {
                        var focussedElement = GetFocussedElement(fchild as FrameworkElement);
                        if (focussedElement != null)
                        {
                            return focussedElement;
                        }
                    }
                }
                else if (element is System.Windows.Controls.TreeViewItem)
                {
                    var focussedElement = GetFocussedElement(
                        (element as System.Windows.Controls.TreeViewItem).Header as FrameworkElement);
                    if (focussedElement != null)
                    {
                        return focussedElement;
                    }

                    foreach (object fchild in (element as System.Windows.Controls.TreeViewItem).Items)
                    {
                        var focussedElement2 = GetFocussedElement(fchild as FrameworkElement);
                        if (focussedElement2 != null)
                        {
                            return focussedElement2;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Strongly type the Activty DragDropeContainer. If the container is not 
        /// an activity return null 
        /// </summary>
        public static Object DropTargetContainer
        {
            get
            {
                object container = null;
                // Only activity designers count as containers; any other drop target yields null.
                // This reads the registered designer, so one must be set first.
                if (_processDesigner.DropTargetContainer is ProcessActivityDesigner)
                {
                    container = (_processDesigner.DropTargetContainer as ProcessActivityDesigner).Activity;
                }

                return container;
            }
        }

        /// <summary>
        /// Check if the instance has the K2Image attribute
        /// If found, then return the image.
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static FrameworkElement GetK2Image(object instance)
        {
            // Looks only at attributes declared on the instance's own type (inherit is false) and
            // returns the image of the first K2ImageAttribute found, or null if there is none.
            var attributes = instance.GetType().GetCustomAttributes(false);

            foreach (object attr in attributes)
            {
                if (attr is K2ImageAttribute)
                {
                    var image = ((K2ImageAttribute)attr).GetImage<FrameworkElement>();

                    // An image with no explicit size reports NaN, and each unset dimension
                    // defaults to 16 units.
                    if (double.IsNaN(image.Width))
                    {
                        image.Width = 16;
                    }

                    if (double.IsNaN(image.Height))
                    {
                        image.Height = 16;
                    }

                    return image;
                }
            }

            return null;
        }
    }
}
