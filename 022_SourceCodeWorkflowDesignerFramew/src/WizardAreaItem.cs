/*
 * A content control that stands for one property wizard in the area. The constructor builds a
 * 32-by-32 icon from the wizard's Definition and keeps the wizard for the Wizard property. The
 * icon is first taken from an image attribute declared on the Definition's type. Only when that
 * gives nothing does LoadIcon fall back to the Definition's Image value, which may be a GDI icon,
 * a PNG stream or XAML bytes. IsSelected is a dependency property that WizardArea writes and that
 * styles can trigger on.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Framework;


namespace SourceCode.Workflow.DesignerFramework
{
    public class WizardAreaItem : ContentControl, IDisposable
    {

        /// <summary>
        /// Null when the parameterless constructor is used, and after disposal.
        /// </summary>
        private IPropertyWizard _wizard;

        /// <summary>
        /// Defaults to false. As a dependency property it can drive style triggers and bindings.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(Boolean), typeof(WizardAreaItem), new UIPropertyMetadata(false));

        static WizardAreaItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardAreaItem), new FrameworkPropertyMetadata(typeof(WizardAreaItem)));
        }

        public WizardAreaItem() : base() { }

        public WizardAreaItem(IPropertyWizard wizard)
            : base()
        {
            // Without a wizard or a Definition the item has no content, but the wizard, which may
            // be null, is still stored.
            if (wizard != null && wizard.Definition != null)
            {
                FrameworkElement element = GetK2Image(wizard.Definition);
                if (element != null)
                {
                    // Scales to 32 units each way: a 64x16 element gets ScaleTransform(0.5, 2).
                    // Unset Width or Height is NaN and fails the > 0 test, so ActualWidth and
                    // ActualHeight are tried next. If none is positive, the element keeps its own
                    // size.
                    if (element.Width > 0 && element.Height > 0)
                        element.LayoutTransform = new ScaleTransform(32 / element.Width, 32 / element.Height);
                    else if (element.ActualWidth > 0 && element.ActualHeight > 0)
                        element.LayoutTransform = new ScaleTransform(32 / element.ActualWidth, 32 / element.ActualHeight);

                    this.Content = element;
                }
                else
                    LoadIcon(wizard.Definition.Image);
            }

            _wizard = wizard;
        }

        #region Icon Loaders

        /// <summary>
        /// GDI icons and PNG images become an Image element, and XAML becomes the content directly.
        /// None and unknown types leave Content unchanged.
        /// </summary>
        private void LoadIcon(K2Image image)
        {
            ImageSource source = null;
            switch (image.Type)
            {
                case K2ImageType.GDIIcon:
                    source = CommonMethods.CreateBitmapSourceFromBitmap(image.Icon);
                    break;
                case K2ImageType.Png:
                    // OnLoad decodes the whole stream now, so the first frame does not depend on
                    // the stream afterward.
                    source = new PngBitmapDecoder(image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
                    break;
                case K2ImageType.Xaml:
                    MemoryStream memorystream = null;
                    try
                    {
                        memorystream = new MemoryStream(image.XamlBytes);
                        FrameworkElement result;
                        // A loaded root that is not a FrameworkElement gives null and leaves
                        // Content unchanged.
                        if ((result = XamlReader.Load(memorystream) as FrameworkElement) != null)
                        {
                            if (result.Width > 0 && result.Height > 0)
                                result.LayoutTransform = new ScaleTransform(32 / result.Width, 32 / result.Height);
                            else if (result.ActualWidth > 0 && result.ActualHeight > 0)
                                result.LayoutTransform = new ScaleTransform(32 / result.ActualWidth, 32 / result.ActualHeight);
                        }

                        if (result != null)
                            this.Content = result;

                    }
                    finally
                    {
                        memorystream.Close();
                        memorystream = null;
                    }
                    break;
                case K2ImageType.None:
                default:
                    break;
            }

            // Only the GDI icon and PNG branches set source; the XAML branch has already assigned
            // Content.
            if (source != null)
            {
                Image i = new Image();
                i.Source = source;
                this.Content = i;
            }
        }

        /// <summary>
        /// Scans the runtime type's attributes, including inherited ones, and returns the image of
        /// the first K2ImageAttribute found, or null if there is none.
        /// </summary>
        private FrameworkElement GetK2Image(object instance)
        {
            foreach (object attribute in instance.GetType().GetCustomAttributes(true))
            {
                if (attribute is SourceCode.Framework.Design.K2ImageAttribute)
                    return (attribute as SourceCode.Framework.Design.K2ImageAttribute).GetImage<FrameworkElement>();
            }

            return null;
        }

        #endregion

        public IPropertyWizard Wizard
        {
            get
            {
                return _wizard;
            }
        }

        public Boolean IsSelected
        {
            get
            {
                return (bool)this.GetValue(IsSelectedProperty);
            }

            set
            {
                this.SetValue(IsSelectedProperty, value);
            }
        }

        ~WizardAreaItem()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Content is cleared only when disposing is true, not from the finalizer; both paths drop
        /// the wizard reference. A repeated Dispose just clears the same fields again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Content = null;
            }

            _wizard = null;

        }

        #endregion

    }
}
