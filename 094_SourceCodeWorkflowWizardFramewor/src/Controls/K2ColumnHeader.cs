/*
 * Implements a WPF column header control that a templated grid view uses to show a title, raise
 * click, sort and search events, and offer a drop-down context menu of sort, custom, reset and
 * search items. OnApplyTemplate wires the named template buttons, and OnInitialized builds the
 * context menu once from CustomActions and DataField as they stand at that moment. Sort, search
 * and reset requests go out through the OnSorting and OnSearching events, carrying DataField, so
 * the host does the actual work. The Header property holds either plain content or a Grid built by
 * CreateVisual and AddIcon, and GetContentString reads the text back out of that Grid. Dispose
 * unhooks the button and menu handlers and clears menu item tags throughout the menu tree.
 */
using System;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class K2ColumnHeader : ContentControl, IDisposable
    {
        #region Members

        /// <summary>
        /// Template parts found by name in OnApplyTemplate; each stays null when the template lacks
        /// that part, so every use checks for null first.
        /// </summary>
        private Button _contentButton;
        private Button _pathButton;
        private Border _contentBorder;
        /// <summary>
        /// Menu items created in OnInitialized; they stay null until initialization has run.
        /// </summary>
        protected K2SearchMenuItem sBox;
        protected K2MenuItem sortAZ;
        protected K2MenuItem sortZA;
        protected K2MenuItem required;
        protected K2MenuItem clear;
        /// <summary>
        /// Set by Dispose or the finalizer so a second Dispose call returns at once.
        /// </summary>
        bool _isDisposed;
        string _defaultSearchText = "";
        #endregion

        #region Events

        /// <summary>
        /// Every event below is raised only when it has subscribers; Click and OnLoad pass null
        /// event args, so handlers must not read them.
        /// </summary>
        public event RoutedEventHandler Click;
        public event RoutedEventHandler OnLoad;
        public event SearchEventHandler OnSearching;
        public event SortEventHandler OnSorting;

        #endregion

        #region Constructor

        static K2ColumnHeader()
        {
            // Makes WPF look up the theme style keyed by this type, which supplies the template
            // holding HeaderButton, PathButton and ContentBorder.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(K2ColumnHeader), new FrameworkPropertyMetadata(typeof(K2ColumnHeader)));
        }

        #endregion

        #region Overrides

        /// <summary>
        /// This can run again when the template is replaced, and each run hooks the click handlers
        /// to the newly created parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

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

            //Deal with stupid CALRELIO grid column update problem
            if (this.VisualParent != null)
            {
                // Goes two levels up the visual tree and continues only if that ancestor is a
                // Border, so the control works unchanged outside a grid view.
                var contentBorderParent = VisualTreeHelper.GetParent(this.VisualParent) as Border;
                if (contentBorderParent != null)
                {
                    var header = Helpers.FindElementOfTypeUp(contentBorderParent, typeof(GridViewColumnHeader)) as GridViewColumnHeader;
                    if (header != null && header.Content != null)
                    {
                        // Copies the enclosing GridViewColumnHeader's content as a string into
                        // Header, which replaces any Grid built by SetHeader or SetContent.
                        this.Header = header.Content.ToString();
                    }
                }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // OnLoad is raised before the menu is built, so handlers that call ClearSearch at this
            // point find sBox still null and nothing happens.
            if (OnLoad != null)
            {
                OnLoad(this, null);
            }

            //Context Menu
            var menu = new K2ContextMenu();
            // Menu order is: Sort A to Z, Sort Z to A, each custom action, a separator, Reset
            // Current, then the search box.
            sortAZ = new K2MenuItem();
            sortAZ.Header = "Sort A to Z";
            sortAZ.SetIcon(SourceCode.Workflow.WizardFramework.Resources.Sort_A_to_Z16);
            sortAZ.Click += new RoutedEventHandler(sortAZ_Click);
            menu.Items.Add(sortAZ);
            var az = new K2MenuItem();
            az.Header = "Sort Z to A";
            az.SetIcon(SourceCode.Workflow.WizardFramework.Resources.Sort_Z_to_A16);
            az.Click += new RoutedEventHandler(sortZA_Click);
            menu.Items.Add(az);

            //Add the custom menu Items.
            if (CustomActions != null)
            {
                foreach (var ci in CustomActions)
                {
                    menu.Items.Add(ci);
                }
            }

            var sep = new K2Separator();

            menu.Items.Add(sep);



            clear = new K2MenuItem();
            clear.Header = "Reset Current";
            clear.SetIcon(SourceCode.Workflow.WizardFramework.Resources.Reset16);
            clear.Click += new RoutedEventHandler(clear_Click);
            menu.Items.Add(clear);

            //Search Box
            sBox = new K2SearchMenuItem();
            sBox.OnSearching += new SearchEventHandler(sBox_OnSearching);
            // DataField is copied once, so later changes to this control's DataField do not reach
            // the search box.
            sBox.DataField = DataField;
            menu.Items.Add(sBox);


            SetContextMenu(menu);
        }



        /// <summary>
        /// Does nothing until OnInitialized has created the search box.
        /// </summary>
        public void ClearSearch()
        {
            if (sBox != null)
                sBox.ClearSearch();
        }

        /// <summary>
        /// Shared by the reset path; a header without OnSorting subscribers ignores sort requests.
        /// </summary>
        public void Sort(ListSortDirection sortDirection)
        {
            if (OnSorting != null)
            {
                OnSorting(this, new SortEventArgs(DataField, sortDirection));
            }
        }

        #endregion

        #region Clicks

        /// <summary>
        /// Reset Current unchecks every checkable custom action, clears the search, then re-sorts
        /// in DefaultSortDirection, which is Ascending unless set, because Ascending is the enum's
        /// zero value.
        /// </summary>
        void clear_Click(object sender, RoutedEventArgs e)
        {
            if (CustomActions != null)
            {
                foreach (var i in CustomActions)
                {
                    if (i.IsCheckable)
                        i.IsChecked = false;
                }
            }
            ClearSearch();
            Sort(DefaultSortDirection);
        }

        /// <summary>
        /// Re-raises the search box's event with this header as sender and the same args, so
        /// listeners can tell which column is searching.
        /// </summary>
        void sBox_OnSearching(object sender, SearchEventArgs args)
        {
            if (OnSearching != null)
            {
                OnSearching(this, args);
            }
        }

        void sortZA_Click(object sender, RoutedEventArgs e)
        {
            if (OnSorting != null)
            {
                OnSorting(this, new SortEventArgs(DataField, ListSortDirection.Descending));
            }
        }

        void sortAZ_Click(object sender, RoutedEventArgs e)
        {
            if (OnSorting != null)
            {
                OnSorting(this, new SortEventArgs(DataField, ListSortDirection.Ascending));
            }
        }

        public List<K2MenuItem> CustomActions
        {
            get { return (List<K2MenuItem>)GetValue(CustomActionsProperty); }
            set { SetValue(CustomActionsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CustomActions.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CustomActionsProperty =
            DependencyProperty.Register("CustomActions", typeof(List<K2MenuItem>), typeof(K2ColumnHeader));

        /// <summary>
        /// Field name sent with every sort request and given to the search box.
        /// </summary>
        public string DataField
        {
            get { return (string)GetValue(DataFieldProperty); }
            set { SetValue(DataFieldProperty, value); }
        }

        // Using a DependencyProperty as the backing store for DataField.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataFieldProperty =
            DependencyProperty.Register("DataField", typeof(string), typeof(K2ColumnHeader));

        public ListSortDirection DefaultSortDirection { get; set; }

        /// <summary>
        /// Only stored and returned here.
        /// </summary>
        public string DefaultSearchText
        {
            get { return _defaultSearchText; }
            set { _defaultSearchText = value; }
        }
        

        /// <summary>
        /// Shows or selects the header
        /// </summary>
        private void _contentButton_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(this, null);
            }
        }
        /// <summary>
        /// Opens the context menu under the path button, shifted 10 pixels left, and sets Tag to
        /// the string "true" while it is open; the template or other code can read this flag.
        /// </summary>
        void _pathButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.ContextMenu != null)
            {
                this.ContextMenu.Closed += new RoutedEventHandler(ContextMenu_Closed);
                this.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                this.ContextMenu.PlacementTarget = _pathButton;
                this.ContextMenu.HorizontalOffset = -10;
                this.ContextMenu.IsOpen = true;
                this.Tag = "true";
            }
        }
        /// <summary>
        /// Resets the Tag flag to "false" when the menu closes.
        /// </summary>
        void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            this.Tag = "false";
        }

        #endregion

        #region Properties

        
        /// <summary>
        /// Holds whatever the header shows, a string, a Grid or an Image depending on which setter
        /// ran last; defaults to null.
        /// </summary>
        public object Header
        {
            get
            {
                return GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for Header.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(K2ColumnHeader), new UIPropertyMetadata(null));

        #endregion

        #region Methods

        #region Private

        /// <summary>
        /// For a non-empty header, returns a Grid with one star-width column that holds a
        /// left-aligned TextBlock; for null or "" it returns an empty Grid with no columns or
        /// children.
        /// </summary>
        private Grid CreateVisual(string header)
        {
            Grid grid = new Grid();
            grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            ColumnDefinition colDef1 = new ColumnDefinition();
            if (!String.IsNullOrEmpty(header))
            {
                colDef1 = new ColumnDefinition();
                colDef1.Width = new GridLength(1, GridUnitType.Star);
                grid.ColumnDefinitions.Add(colDef1);

                TextBlock txtBlock = new TextBlock();
                // When EnableAccessText is true, the text sits inside an AccessText, so an
                // underscore marks the next character as an access key instead of being shown.
                if (_enableAccessText)
                {
                    AccessText textBlock = new AccessText();
                    textBlock.Text = header;
                    txtBlock.Inlines.Add(textBlock);
                }
                else
                {
                    txtBlock.Text = header;
                }
                txtBlock.VerticalAlignment = VerticalAlignment.Center;
                txtBlock.HorizontalAlignment = HorizontalAlignment.Left;
                grid.Children.Add(txtBlock);
                Grid.SetColumn(txtBlock, 0);
            }



            return grid;
        }


        public void SetHeader(string header)
        {
            Header = CreateVisual(header);
        }

        /// <summary>
        /// Replaces any header text with the image alone, sized to the bitmap's pixel width and
        /// height with no stretching; a null bitmap throws at icon.Width.
        /// </summary>
        public void SetIcon(Bitmap icon)
        {
            var img = new System.Windows.Controls.Image();
            img.Width = icon.Width;
            img.Height = icon.Height;
            img.Stretch = System.Windows.Media.Stretch.None;
            img.SnapsToDevicePixels = true;
            img.Source = CommonMethods.CreateBitmapSourceFromBitmap(icon);
            Header = img;
        }
        public void SetContent(string header, string iconPath)
        {
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();

            // Any exception thrown while building the Uri or initializing the BitmapImage is
            // swallowed, so a bad path still gives a header with its text and an image without a
            // source.
            try
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(iconPath);
                bi.EndInit();

                img.Source = bi;
            }
            catch (Exception)
            {
            }

            // Every SetContent overload builds the text Grid first, then passes it to AddIcon so
            // the icon ends up to the left of the text.
            Header = AddIcon(CreateVisual(header), img);
        }
        public void SetContent(string header, ImageSource iconSource)
        {
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Source = iconSource;
            Header = AddIcon(CreateVisual(header), img);
        }
        public void SetContent(string header, Bitmap bitmap, ImageFormat format)
        {
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Source = CommonMethods.CreateBitmapFromSource(bitmap, format);
            Header = AddIcon(CreateVisual(header), img);
        }
        public void SetContent(string header, System.Windows.Controls.Image icon)
        {
            Header = AddIcon(CreateVisual(header), icon);
        }

        /// <summary>
        /// Inserts an Auto-width column at index 0 and moves every existing child one column right.
        /// Example: text in column 0 moves to column 1, and the image takes column 0. With an empty
        /// header Grid, the result is a single Auto column that holds only the image.
        /// </summary>
        private Grid AddIcon(Grid grid, System.Windows.Controls.Image img)
        {
            ColumnDefinition iconCol = new ColumnDefinition();
            iconCol.Width = GridLength.Auto;
            grid.ColumnDefinitions.Insert(0, iconCol);
            foreach (UIElement child in grid.Children)
            {
                Grid.SetColumn(child, Grid.GetColumn(child) + 1);
            }
            img.VerticalAlignment = VerticalAlignment.Center;
            grid.Children.Insert(0, img);
            Grid.SetColumn(img, 0);
            return grid;
        }

        /// <summary>
        /// Returns the Text of the first TextBlock in a Grid header, and "" when Header is a
        /// string, an Image, null, or a Grid with no TextBlock.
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
        /// Copies a MenuItem tree into K2MenuItems recursively. A child with sub-items gets only
        /// its sub-items copied through recursion, and a leaf gets its Header and Icon. Entries
        /// that are not MenuItems, such as separators, are skipped. If the source item has no
        /// children, only its Header is copied onto k2item.
        /// </summary>
        void AddMenuItems(K2MenuItem k2item, System.Windows.Controls.MenuItem item)
        {
            if (item.Items.Count > 0)
            {
                foreach (object o in item.Items)
                {
                    K2MenuItem newItem = new K2MenuItem();
                    if (o is System.Windows.Controls.MenuItem)
                    {
                        if ((o as System.Windows.Controls.MenuItem).Items.Count > 0)
                        {
                            AddMenuItems(newItem, o as System.Windows.Controls.MenuItem);
                        }
                        else
                        {
                            newItem.Header = (o as System.Windows.Controls.MenuItem).Header;
                            newItem.Icon = (o as System.Windows.Controls.MenuItem).Icon;
                        }
                        k2item.Items.Add(newItem);
                    }
                }
            }
            else
            {
                k2item.Header = item.Header;
            }
        }

        /// <summary>
        /// Any menu assigned here, including the one built in OnInitialized, is what the path
        /// button opens.
        /// </summary>
        public void SetContextMenu(ContextMenu menu)
        {
            ContextMenu = menu;
        }

        void newItem_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Public


        /// <summary>
        /// Enables the parsing of underscores in header text into AccessText tags.  Defaults to True
        /// </summary>
        public bool EnableAccessText
        {
            get
            {
                return _enableAccessText;
            }
            // Affects only headers built after the change; an existing Header Grid is not rebuilt.
            set
            {
                _enableAccessText = value;
            }
        }
        bool _enableAccessText = true;


        #endregion


        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so handlers and menu tags are left alone, and only the field
        /// references and the Click event are cleared.
        /// </summary>
        ~K2ColumnHeader()
        {
            Dispose(false);
            _isDisposed = true;
        }


        /// <summary>
        /// Idempotent: after the first call, later calls return before doing any work.
        /// SuppressFinalize stops the finalizer from running after a successful dispose.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            Dispose(true);

            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {

            // Managed cleanup runs only on an explicit Dispose, because other objects may already
            // have been finalized when the finalizer runs.
            if (disposing)
            {
                // Dispose managed resources.
                if (_contentButton != null)
                {
                    _contentButton.Click -= new RoutedEventHandler(_contentButton_Click);
                }
                if (_pathButton != null)
                {
                    _pathButton.Click -= new RoutedEventHandler(_pathButton_Click);
                }
                if (ContextMenu != null)
                {
                    ContextMenu.Closed -= new RoutedEventHandler(ContextMenu_Closed);
                    // Clears Tag on each top-level MenuItem, then on every nested one through
                    // DisposeMenuItems; items that are not MenuItems, such as the separator, are
                    // skipped.
                    foreach (var ni in ContextMenu.Items)
                    {
                        if (ni is MenuItem)
                        {
                            (ni as MenuItem).Tag = null;
                            DisposeMenuItems(ni as MenuItem);
                        }
                    }
                }
            }
            // These references are dropped whether or not disposing is true.
            _contentBorder = null;
            _pathButton = null;
            _contentButton = null;
            Click = null;
        }

        /// <summary>
        /// Reports whether Dispose or the finalizer has already run.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }

        /// <summary>
        /// Used to disset all of the children of the menu items.
        /// </summary>
        /// <param name="parent">The parent menu item</param>
        private void DisposeMenuItems(MenuItem parent)
        {
            // Depth-first walk that clears Tag on every nested MenuItem at any depth, and skips
            // entries that are not MenuItems.
            foreach (var ni in parent.Items)
            {
                if (ni is MenuItem)
                {
                    (ni as MenuItem).Tag = null;
                    DisposeMenuItems(ni as MenuItem);
                }
            }
        }

        #endregion
    }

    #endregion
}
