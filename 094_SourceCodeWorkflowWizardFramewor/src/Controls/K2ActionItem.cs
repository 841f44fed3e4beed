/*
 * Tree item for an action list. It shows a text and an icon through the Text, Icon and
 * BorderBackground dependency properties, and its look comes from the default style keyed to this
 * type. The constructors fill Text and turn a GDI bitmap, a GDI icon or an ImageSource into Icon;
 * the K2ActionType constructor picks a built-in resource bitmap for each action. A left-button
 * press with a click count of two raises DoubleClick. Dispose clears the held references and the
 * DoubleClick subscribers; the _isDisposed check plus SuppressFinalize keep the cleanup from
 * running twice after an explicit call.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    #region NameSpaces

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Automation;
    using System.Windows.Input;

    using System.Drawing;

    using SourceCode.Workflow.Design;

    using Brush = System.Windows.Media.Brush;
    using Brushes = System.Windows.Media.Brushes;
    #endregion
    public class K2ActionItem : TreeViewItem,IDisposable 
    {
        #region Global Variables

        
        /// <summary>
        /// Content parts that are released in Dispose(true).
        /// </summary>
        private Grid _content;
        private TextBlock _text;
        private System.Windows.Controls.Image _icon;

        /// <summary>
        /// Action kind given to the K2ActionType constructor; it keeps its default value for the
        /// other constructors.
        /// </summary>
        private K2ActionType _type;

        /// <summary>
        /// Read by the template; the default null means no image.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon",
                                                                 typeof(ImageSource),
                                                                 typeof(K2ActionItem),
                                                                 new UIPropertyMetadata(default(ImageSource)));
        /// <summary>
        /// Defaults to an empty string, so Text is null only when set to null.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
                                                                typeof(string),
                                                                typeof(K2ActionItem),
                                                                new UIPropertyMetadata(""));
        /// <summary>
        /// Transparent by default; K2ActionSelector sets a fixed brush on every even-indexed item
        /// to stripe the list.
        /// </summary>
        public static readonly DependencyProperty BorderBackgroundProperty = DependencyProperty.Register(
                                                                         "BorderBackground",
                                                                         typeof(Brush),
                                                                         typeof(K2ActionItem),
                                                                         new UIPropertyMetadata(Brushes.Transparent));


        #endregion
        #region Events

        #region DoubleClick

        /// <summary>
        /// Occurs when [double click].
        /// </summary>
        public event MouseButtonEventHandler DoubleClick;

        #endregion

        #endregion
        #region C'tor

        static K2ActionItem()
        {
            // Points the default style key at this type, so WPF looks up the K2ActionItem style
            // instead of the TreeViewItem one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(K2ActionItem),
                                                                      new FrameworkPropertyMetadata(
                                                                          typeof(K2ActionItem)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="K2ActionItem"/> class.
        /// </summary>
        public K2ActionItem()
        { }

        public K2ActionItem(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Chains to the text constructor, then converts the GDI bitmap through CommonMethods.
        /// </summary>
        public K2ActionItem(string text, Bitmap bitmap) 
            : this(text)
        {
            Icon = CommonMethods.CreateBitmapSourceFromBitmap(bitmap);
        }

        public K2ActionItem(string text, Icon icon)
            : this(text)
        {
            Icon = CommonMethods.CreateBitmapSourceFromBitmap(icon);
        }

        public K2ActionItem(string text, ImageSource source)
            : this(text)
        {
            Icon = source;
        }

        /// <summary>
        /// Does not chain to the text constructor and sets Text itself. Action types other than the
        /// five listed leave Icon unset.
        /// </summary>
        public K2ActionItem(string text, K2ActionType actionType)
        {
            Text = text;

            _type = actionType;

            System.Drawing.Bitmap bitmap = null;
            switch (actionType)
            {
                case K2ActionType.Add:
                    bitmap = SourceCode.Workflow.WizardFramework.Resources.Add;
                    break;
                case K2ActionType.Copy:
                    bitmap = SourceCode.Workflow.WizardFramework.Resources.Copy;
                    break;
                case K2ActionType.Delete:
                    bitmap = SourceCode.Workflow.WizardFramework.Resources.Delete;
                    break;
                case K2ActionType.Load:
                    bitmap = SourceCode.Workflow.WizardFramework.Resources.Load;
                    break;
                case K2ActionType.Update:
                    bitmap = SourceCode.Workflow.WizardFramework.Resources.Update;
                    break;
            }

            if (bitmap != null)
            {
                Icon = CommonMethods.CreateBitmapSourceFromBitmap(bitmap);
            }
        }
        #endregion
        #region Overridden Methods

        /// <summary>
        /// Called when [double click].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        public virtual void OnDoubleClick(MouseButtonEventArgs e)
        {
            // Raises DoubleClick with this item as sender, and does nothing when there are no
            // subscribers. It is public and virtual, so it can also be called directly or
            // overridden.
            if (DoubleClick != null)
                DoubleClick(this, e);
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.PreviewMouseDown"/> attached event is raised on this element. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> that contains the event data.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The base handler runs first, so normal selection handling happens before
            // DoubleClick. Example: the second press of a double click has ClickCount 2 and raises
            // DoubleClick; a third rapid press has ClickCount 3 and does not.
            base.OnMouseLeftButtonDown(e);

            if (e.ClickCount == 2)
            {
                OnDoubleClick(e);
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Builds three columns: a 20-pixel icon column, a 5-pixel gap and a star column that takes
        /// the remaining width for text. It needs _content to exist before it is called.
        /// </summary>
        private void SetUpContentGrid()
        {
            ColumnDefinition cd = new ColumnDefinition();
            cd.Width = new GridLength(20);
            _content.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition();
            cd.Width = new GridLength(5);
            _content.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition();
            cd.Width = new GridLength(1, GridUnitType.Star);
            _content.ColumnDefinitions.Add(cd);
        }


        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public ImageSource Icon
        {
            get
            {
                return (ImageSource)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the border background.
        /// </summary>
        /// <value>The border background.</value>
        public Brush BorderBackground
        {
            get
            {
                return (Brush)GetValue(BorderBackgroundProperty);
            }
            set
            {
                SetValue(BorderBackgroundProperty, value);
            }
        }

        #endregion

        #region IDisposeable

        /// <summary>
        /// Indicates whether the object has been disposed.
        /// </summary>
        private bool _isDisposed;

        ~K2ActionItem()
        {
            // On the finalizer path Dispose(false) skips the managed fields but still clears the
            // DoubleClick subscribers.
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            // A second call returns here, and SuppressFinalize stops the finalizer from running
            // the cleanup again.
            if (_isDisposed)
                return;

            Dispose(true);

            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _content = null;
                _icon = null;
                _text = null;
            }

            DoubleClick = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
