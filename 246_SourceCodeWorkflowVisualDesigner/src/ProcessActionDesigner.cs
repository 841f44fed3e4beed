/*
 * Builds the small visual for one workflow event action: an icon fitted into a 24-unit box and,
 * unless it is created icon-only, an editable name label beside it. The icon comes from a shared
 * image helper first. When that helper returns nothing, the code falls back to the image data
 * carried by the action itself, chosen by its image type. Renaming in the label goes straight into
 * the action's Name through a TextChanged handler. Dispose unhooks that handler, disposes the
 * label and drops the references to the parent designer, the action and the icon.
 */
#region Using Directives

using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using System.Windows;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework.Controls;

#endregion

namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Canvas that hosts the icon at (2,2) and, when present, the name label at (22,4); it owns the
    /// label and disposes it.
    /// </summary>
    public class ProcessActionDesigner : Canvas, IDisposable
    {
        #region Private variables

        //Member variables
        private Grid _icon;
        /// <summary>
        /// When true, no name label is created, so _actionName stays null for the life of the
        /// instance.
        /// </summary>
        private bool _iconOnly;
        private SourceCode.Workflow.Authoring.EventAction _eventAction;
        private TextLabel _actionName;
        private ProcessActivityDesigner _parentActivityDesigner;
        private bool _isDisposed = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of the ProcessActionDesigner.
        /// </summary>
        /// <param name="parentActivityDesigner">The ProcessActivityDesigner that this instance belongs to.</param>
        /// <param name="eventAction">The EventAction that this designer belongs to.</param>
        /// <param name="iconOnly">Just show the icon or not.</param>
        public ProcessActionDesigner( ProcessActivityDesigner parentActivityDesigner, SourceCode.Workflow.Authoring.EventAction eventAction, bool iconOnly )
        {
            _parentActivityDesigner = parentActivityDesigner;
            _eventAction = eventAction;
            _iconOnly = iconOnly;
            Height = 20;
            Width = 20;
            Background = Brushes.Transparent;

            if( !_iconOnly )
            {
                // The label is created from the parent activity designer's ParentDesigner.View, so
                // the parent must already be attached to its designer when this constructor runs.
                _actionName = new TextLabel( _eventAction.Name, _parentActivityDesigner.ParentDesigner.View );
                _actionName.TextChanged += new EventHandler( _actionName_TextChanged );
                _actionName.DisableLocationChange();
                _actionName.ChangeBackground( Colors.Transparent );
                // A fixed 25-unit height with wrapping turned off keeps the label to a single line
                // beside the icon.
                _actionName.UpdateMinMaxHeights( 25, 25 );
                _actionName.DisableWrapping();

                Canvas.SetLeft( _actionName, 22 );
                Canvas.SetTop( _actionName, 4 );

                Children.Add( _actionName );
            }

            // A helper image takes precedence; the switch on the action's own image type below
            // runs only when the helper returns null.
            FrameworkElement image = Utilities.GetK2Image( _eventAction );

            if( image != null )
            {
                _icon = new Grid();

                // Helper images are normalised to 16 units: a 32x32 image gets ScaleTransform(0.5,
                // 0.5), and an image without an explicit size is taken as 16 and left at scale 1.
                double originalwidth = double.IsNaN( image.Width ) ? 16 : image.Width;
                double originalheight = double.IsNaN( image.Height ) ? 16 : image.Height;

                image.LayoutTransform = new ScaleTransform( 16 / originalwidth, 16 / originalheight );
                _icon.Children.Add( image );
            }
            else
            {
                switch( _eventAction.Image.Type )
                {
                    // With no image, a transparent placeholder grid stands in; the 64-unit size it
                    // gets from GetBlankIcon is overwritten to 24 a few lines below.
                    case K2ImageType.None:
                        _icon = GetBlankIcon();
                        break;

                    case K2ImageType.Icon:
                        _icon = new Grid();
                          System.Windows.Controls.Image img = new System.Windows.Controls.Image();

                          // The action's icon is converted to a WPF BitmapSource so it can be
                          // shown in an Image control.
                          img.Source = CommonMethods.CreateBitmapSourceFromBitmap( _eventAction.Image.Icon );
                        _icon.Children.Add( img );

                        break;

                    case K2ImageType.Xaml:
                    case K2ImageType.XamlBytes:
                        _icon = new Grid();

                        FrameworkElement fel = KPREditorsContainer.GetXAMLObject( _eventAction.Image.XamlBytes );
                        // XAML art is scaled to 24 units from its declared size; art with no explicit
                        // size is treated as 24 units.
                        double xamlWidth = double.IsNaN( fel.Width ) ? 24 : fel.Width;
                        double xamlHeight = double.IsNaN( fel.Height ) ? 24 : fel.Height;
                        // Example: art declared as 48x12 gets ScaleTransform(0.5, 2), so both
                        // sides end up at 24 units.
                        fel.LayoutTransform = new ScaleTransform( 24 / xamlWidth, 24 / xamlHeight );
                        _icon.Children.Add( fel );
                        break;

                    case K2ImageType.Png:
                        // OnLoad caching reads the whole PNG stream during construction and only
                        // the first frame is used, so the bitmap does not need the stream
                        // afterwards.
                        BitmapSource bmp = new PngBitmapDecoder( _eventAction.Image.PngStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad ).Frames[0];
                        _icon = new Grid();

                        System.Windows.Controls.Image pngImage = new System.Windows.Controls.Image();
                        pngImage.Source = bmp;
                        _icon.Children.Add( pngImage );
                        break;
                    default:
                        break;
                }
            }

            // Every branch that built an icon gets the same transparent 24x24 box, whatever the
            // image's own size.
            _icon.Background = Brushes.Transparent;
            _icon.Width = 24;
            _icon.Height = 24;

            // The tooltip holds the action's name at construction time; later renames through the
            // label do not rebuild it.
            _icon.ToolTip = KPREditorsContainer.CreateSimpleTooltip( _eventAction.Name );

            Canvas.SetLeft( _icon, 2 );
            Canvas.SetTop( _icon, 2 );

            Children.Add( _icon );
        }

    /// <summary>
    /// Writes each label edit straight back to the model action, so the designer never keeps a
    /// separate copy of the name.
    /// </summary>
    void _actionName_TextChanged(object sender, EventArgs e)
    {
      _eventAction.Name = _actionName.Text;
    }


        #endregion

        #region Internal Methods

        /// <summary>
        /// Gets a blank icon.
        /// </summary>
        internal Grid GetBlankIcon()
        {
            // A transparent brush still takes part in hit testing, unlike a null background, so
            // the empty icon can receive mouse input and show its tooltip.
            Grid icon = new Grid();
            icon.Background = new SolidColorBrush( Colors.Transparent );
            icon.Width = 64;
            icon.Height = 64;
            return icon;
        }


        /// <summary>
        /// Needs the name label, so call it only on a designer built with iconOnly false. The
        /// canvas width and the label width both take the maximum; the minimum only goes to the
        /// label's own limits.
        /// </summary>
        internal void UpdateMinMaxWidths( double newMinimumWidth, double newMaximumWidth )
        {
            this.Width = newMaximumWidth;
            _actionName.Width = newMaximumWidth;
            _actionName.UpdateMinMaxWidths( newMinimumWidth, newMaximumWidth );
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the event action shown by this designer.
        /// </summary>
        internal SourceCode.Workflow.Authoring.EventAction EventAction
        {
            get
            {
                return _eventAction;
            }
        }


        #endregion

        #region IDisposable Members

        /// <summary>
        /// On the finalizer path, Dispose(false) releases nothing here; it only records the
        /// instance as disposed.
        /// </summary>
        ~ProcessActionDesigner()
        {
            Dispose( false );
            _isDisposed = true;
        }

        public void Dispose()
        {
            // Repeat calls return at once, so the label is unhooked and disposed at most once.
            if( _isDisposed )
            {
                return;
            }

            Dispose( true ); // Dispose our stuff.
            // Managed references have already been released, so a finalizer run is not needed.
            GC.SuppressFinalize( this ); // Tells GC not to call the Finalizer. 
            _isDisposed = true;
        }

        protected virtual void Dispose( bool disposing )
        {
            // Only the explicit Dispose path touches other managed objects; the finalizer path
            // skips all of this.
            if( disposing )
            {
                // Turn off our event handlers
                if( _actionName != null )
                {
                    // Removing with a new delegate for the same instance method works because
                    // delegates compare equal by target and method.
                    _actionName.TextChanged -= new EventHandler( _actionName_TextChanged );
                    _actionName.Dispose();
                }

                // Clean everything else up.
                _actionName = null;
                _parentActivityDesigner = null;
                _eventAction = null;
                _icon = null;
            }
        }

        /// <summary>
        /// Used to determine if the Dispose method has been called for this class instance.
        /// </summary>
        ///<DevNote>Due to the fact that developers will forget to manually call
        ///Dispose before removing any contained items from the old Parent, we need 
        ///to check that handlers are not firing after Dispose has been called</DevNote>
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
