/*
 * Ribbon-style content control whose template supplies a header button, a path button and a
 * content border. Clicking the header button raises Click. Clicking the path button opens the
 * assigned ContextMenu below that button and sets Tag to "true" until the menu closes. SetHeader,
 * SetIcon and SetContent build the Header visual, usually a Grid made by CreateVisual, and
 * GetContentString reads the text back from that Grid. Dispose unhooks the button and menu
 * handlers and clears the Tag of every MenuItem in the menu tree.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    #region Namespaces

    using System;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Automation;

    using System.Drawing;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Drawing.Imaging;

    using Image = System.Windows.Controls.Image;

    #endregion

    public class K2RibbonItem : ContentControl,IDisposable 
    {
        #region Global Variables

        /// <summary>
        /// Template parts found in OnApplyTemplate; each may be null when the template lacks it.
        /// </summary>
        private Button _contentButton;
        private Button _pathButton;
        private Border _contentBorder;

        /// <summary>
        /// Holds whatever visual the Set methods build; null by default.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object),
                                                                  typeof(K2RibbonItem),
                                                                  new UIPropertyMetadata(null));
        #endregion
        #region Events

        public event RoutedEventHandler Click;
        #endregion
        #region C'tor

        static K2RibbonItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(K2RibbonItem),
                                                                      new FrameworkPropertyMetadata(
                                                                          typeof(K2RibbonItem)));
        }

        #endregion
        #region Overridden Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Parts are looked up by name and cast with as, so a missing or wrongly typed part
            // leaves its field null and no handler attached.
            _contentButton = GetTemplateChild("HeaderButton") as Button;
            if (_contentButton != null)
            {
                _contentButton.Click += new RoutedEventHandler(_contentButton_Click);
            }

            _pathButton = GetTemplateChild("PathButton") as Button;
            if (_pathButton != null)
            {
                _pathButton.Click += new RoutedEventHandler(_pathButton_Click);
            }

            _contentBorder = GetTemplateChild("ContentBorder") as Border;

        }

        void _contentButton_Click(object sender, RoutedEventArgs e)
        {
            // Click is raised with this control as sender and null event args, so handlers cannot
            // read the args.
            if (Click != null)
                Click(this, null);
        }

        void _pathButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a ContextMenu the path button does nothing.
            if (ContextMenu != null)
            {
                // Subscribing before opening lets ContextMenu_Closed set Tag back to "false" once
                // the menu is dismissed.
                ContextMenu.Closed += new RoutedEventHandler(ContextMenu_Closed);

                // The menu opens below the path button, shifted 10 pixels left.
                ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                ContextMenu.PlacementTarget = _pathButton;
                ContextMenu.HorizontalOffset = -10;

                ContextMenu.IsOpen = true;
                Tag = "true";
            }
        }

        void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            Tag = "false";
        }

        #endregion
        #region Public Methods

        public object Header
        {
            get
            { return GetValue(HeaderProperty); }
            set
            { SetValue(HeaderProperty, value); }
        }
        /// <summary>
        /// Builds the header layout. With an icon, a 16-pixel icon column and a 4-pixel gap come
        /// first, so the label goes to column 2; without one the label sits in column 0. A null or
        /// empty header adds no label and no star column. Example: an icon plus "Save" gives
        /// columns 16, 4 and * with the label in column 2.
        /// </summary>
        private Grid CreateVisual(string header, Image icon)
        {
            Grid contentPanel = new Grid();

            ColumnDefinition cd = new ColumnDefinition();

            if (icon != null)
            {
                cd.Width = new GridLength(16, GridUnitType.Pixel);
                contentPanel.ColumnDefinitions.Add(cd);

                cd = new ColumnDefinition();
                cd.Width = new GridLength(4, GridUnitType.Pixel);
                contentPanel.ColumnDefinitions.Add(cd);
            }

            if (icon != null)
            {
                contentPanel.Children.Add(icon);
                Grid.SetColumn(icon, 0);
            }

            if (!String.IsNullOrEmpty(header))
            {
                cd = new ColumnDefinition();
                cd.Width = new GridLength(1, GridUnitType.Star);
                contentPanel.ColumnDefinitions.Add(cd);

                TextBlock label = new TextBlock();

                // With access text on, an underscore in the header marks the keyboard access key,
                // as AccessText handles it.
                if (_enableAccessText)
                {
                    AccessText at = new AccessText();
                    at.Text = header;
                    label.Inlines.Add(at);
                }
                else
                {
                    label.Text = header;
                }

                label.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                contentPanel.Children.Add(label);
                Grid.SetColumn(label, icon == null ? 0 : 2);
            }

            return contentPanel;
        }

        public void SetHeader(string header)
        {
            Header = CreateVisual(header, null);
        }
        /// <summary>
        /// Header becomes only the image, at the bitmap's own pixel size and unstretched;
        /// GetContentString then returns an empty string because the header is not a Grid.
        /// </summary>
        public void SetIcon(Bitmap icon)
        {
            Image img = new Image();
            img.Width = icon.Width;
            img.Height = icon.Height;

            img.Stretch = Stretch.None;
            img.SnapsToDevicePixels = true;
            img.Source = CommonMethods.CreateBitmapSourceFromBitmap(icon);

            Header = img;
        }
        /// <summary>
        /// iconPath must be an absolute URI or path that Uri accepts. Any failure while loading is
        /// swallowed and leaves an Image with no source, so the layout still reserves the icon
        /// columns.
        /// </summary>
        public void SetContent(string header, string iconPath)
        {
            Image icon = new Image();

            try
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(iconPath);
                bi.EndInit();

                icon.Source = bi;
            }
            catch
            { }

            Header = CreateVisual(header, icon);
        }

        public void SetContent(string header, ImageSource iconSource)
        {
            Image icon = new Image();
            icon.Source = iconSource;

            Header = CreateVisual(header, icon);
        }

        public void SetContent(string header, System.Drawing.Bitmap bitmap, ImageFormat format)
        {
            Image icon = new Image();

            icon.Source = CommonMethods.CreateBitmapFromSource(bitmap, format);

            Header = CreateVisual(header, icon);
        }

        public void SetContent(string header, Image icon)
        {
            Header = CreateVisual(header, icon);
        }

        /// <summary>
        /// Returns the Text of the first TextBlock child of a Grid header. A header that is not a
        /// Grid, or a Grid with no TextBlock, gives an empty string.
        /// </summary>
        public string GetContentString()
        {
            if (Header is Grid)
            {
                foreach (UIElement child in (Header as Grid).Children)
                {
                    if (child is TextBlock)
                        return (child as TextBlock).Text;
                }
            }
            return "";
        }

        /// <summary>
        /// Copies a MenuItem tree into K2MenuItem nodes. A leaf child copies Header and Icon, and a
        /// child with its own items recurses into a new node. Header is copied onto k2item only
        /// when item itself has no children, and children that are not MenuItem are skipped.
        /// </summary>
        private void AddMenuItems(K2MenuItem k2item, MenuItem item)
        {
            if (item.Items.Count > 0)
            {
                foreach (object obj in item.Items)
                {
                    K2MenuItem k2newItem = new K2MenuItem();

                    if(obj is MenuItem)
                    {
                        if ((obj as MenuItem).Items.Count > 0)
                        {
                            AddMenuItems(k2newItem, obj as MenuItem);
                        }
                        else
                        {
                            k2newItem.Header = (obj as MenuItem).Header;
                            k2newItem.Icon = (obj as MenuItem).Icon;
                        }
                        k2item.Items.Add(k2newItem);
                    }
                }
            }
            else
            {
                k2item.Header = item.Header;
            }

        }
        public void SetContextMenu(ContextMenu menu)
        {
            ContextMenu = menu;
        }

        private void newItem_Click(object sender, RoutedEventArgs e)
        {
            
        }
        #endregion
        #region Data Members

        /// <summary>
        /// On by default. It is read only while CreateVisual runs, so changing it later does not
        /// rebuild an existing header.
        /// </summary>
        private bool _enableAccessText = true;



        /// <summary>
        /// Gets or sets a value indicating whether the content can be searched for keyboard shortcuts.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is then content can be searched for keyboard shortcuts; otherwise, <c>false</c>.
        /// </value>
        public bool EnableAccessText
        {
            get { return _enableAccessText; }
            set { _enableAccessText = value; }
        }

        #endregion

        #region IDisposeable

        /// <summary>
        /// Indicates whether the object has been disposed.
        /// </summary>
        private bool _isDisposed;

        ~K2RibbonItem()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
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
                if (_contentButton != null)
                {
                    // A new delegate still removes the one added in OnApplyTemplate, because
                    // delegate equality compares the target and the method.
                    _contentButton.Click -= new RoutedEventHandler(_contentButton_Click);
                }

                if (_pathButton != null)
                {
                    _pathButton.Click -= new RoutedEventHandler(_pathButton_Click);
                }

                if (ContextMenu != null)
                {
                    ContextMenu.Closed -= new RoutedEventHandler(ContextMenu_Closed);

                    // Clears Tag on each top-level MenuItem and, through DisposeMenuItems, on
                    // every nested MenuItem; entries that are not MenuItem are skipped along with
                    // their children.
                    foreach (object obj in ContextMenu.Items)
                    {
                        if (obj is MenuItem)
                        {
                            ((MenuItem)obj).Tag = null;
                            DisposeMenuItems((MenuItem)obj);
                        }
                    }
                }
            }

            // These lines run on both paths, so the finalizer also drops the template references
            // and the Click subscribers.
            _contentBorder = null;
            _pathButton = null;
            _contentButton = null;
            Click = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        private void DisposeMenuItems(MenuItem parent)
        {
            foreach (object obj in parent.Items)
            {
                if (obj is MenuItem)
                {
                    ((MenuItem)obj).Tag = null;
                    DisposeMenuItems((MenuItem)obj);
                }
            }
        }
        #endregion
    }
}
