/*
 * Builds one row of a ribbon menu from XAML in one of three shapes: a heading with a description
 * and an icon, a numbered heading, or a caption that cannot be clicked. Interactive rows are
 * highlighted while the pointer is over them. A row given a submenu through SetSubMenu asks its
 * main menu to show that submenu beside it, moved up if it would run past the bottom of
 * MainApplication.MainApplicationControl. A row with no submenu raises ItemClicked when the left
 * button is released.
 */
namespace Sourcecode.WebDesigner.Designer.Ribbon
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// Ribbon menu item.
    /// </summary>
    public class RibbonMenuItem : UserControl
    {
        /// <summary>
        /// LayoutRoot.
        /// </summary>
        internal Grid LayoutRoot;

        /// <summary>
        /// SelectionRectangle.
        /// </summary>
        internal Rectangle SelectionRectangle;

        /// <summary>
        /// _subMenu.
        /// </summary>
        private RibbonMenu _subMenu;

        /// <summary>
        /// Icon.
        /// </summary>
        internal ContentControl Icon;

        /// <summary>
        /// Heading.
        /// </summary>
        internal TextBlock Heading;

        /// <summary>
        /// Description.
        /// </summary>
        internal TextBlock Description;

        /// <summary>
        /// ItemNumber.
        /// </summary>
        internal TextBlock ItemNumber;

        /// <summary>
        /// _mainMenu.
        /// </summary>
        private RibbonMenu _mainMenu;

        /// <summary>
        /// _isInteractive.
        /// </summary>
        private bool _isInteractive;

        /// <summary>
        /// SubItemsArrow.
        /// </summary>
        internal Grid SubItemsArrow;

        /// <summary>
        /// path2.
        /// </summary>
        internal Path path2;

        /// <summary>
        /// path1.
        /// </summary>
        internal Path path1;

        /// <summary>
        /// path.
        /// </summary>
        internal Path path;

        /// <summary>
        /// Makes InitializeComponent load the XAML only once; later calls return at once.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// ItemClicked.
        /// </summary>
        public event EventHandler ItemClicked;

        /// <summary>
        /// RibbonMenuItem.
        /// </summary>
        public RibbonMenuItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Interactive item with a heading, a description and an icon.
        /// </summary>
        public RibbonMenuItem(RibbonMenu mainMenu, string heading, string description, UserControl icon)
        {
            // The XAML-backed fields are assigned only inside InitializeComponent, so it must run
            // before Heading, Description or Icon are touched; until then they are null.
            this._isInteractive = true;
            this._mainMenu = mainMenu;
            this.InitializeComponent();
            this.Heading.Text = heading;
            this.Description.Text = description;
            this.Icon.Content = icon;
            this._subMenu = null;
        }

        /// <summary>
        /// Interactive numbered item with a heading only.
        /// </summary>
        public RibbonMenuItem(RibbonMenu mainMenu, int itemNumber, string heading)
        {
            this._isInteractive = true;
            this._mainMenu = mainMenu;
            this.InitializeComponent();
            this.Heading.Text = heading;
            // With the icon and description collapsed, the heading is given 32 more units of width
            // and column 1 of the layout grid a minimum width 12 units larger.
            this.Heading.FontWeight = FontWeights.Normal;
            this.Heading.Width += 32;
            this.ItemNumber.Text = itemNumber.ToString();
            this.ItemNumber.Visibility = Visibility.Visible;
            this.LayoutRoot.ColumnDefinitions[1].MinWidth += 12;
            this.Description.Visibility = Visibility.Collapsed;
            this.Icon.Visibility = Visibility.Collapsed;
            this._subMenu = null;
        }

        /// <summary>
        /// Non-interactive heading item.
        /// </summary>
        public RibbonMenuItem(RibbonMenu mainMenu, string heading)
        {
            this._isInteractive = false;
            this._mainMenu = mainMenu;
            this.InitializeComponent();
            this.Heading.Text = heading;
            Thickness margin = this.Heading.Margin;
            // Moves the caption 3 units right and derives the bottom margin from the top margin,
            // not the old bottom: a top of 4 gives a bottom of 3.
            this.Heading.Margin = new Thickness(margin.Left + 3, margin.Top, margin.Right, margin.Top - 1);
            this.ItemNumber.Visibility = Visibility.Collapsed;
            this.Description.Visibility = Visibility.Collapsed;
            this.Icon.Visibility = Visibility.Collapsed;
            this._subMenu = null;
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Every row the pointer enters, caption rows included, first closes any submenu the
            // main menu shows, so moving to another row replaces the open submenu.
            this._mainMenu.HideSubMenus();
            if (this._isInteractive)
            {
                this.SelectionRectangle.Visibility = Visibility.Visible;
                if (this._subMenu != null)
                {
                    // The row's vertical offset inside the main menu becomes the submenu's top
                    // margin, so the submenu starts level with this row.
                    MatrixTransform transform = (MatrixTransform)this.TransformToVisual(this._mainMenu);
                    this._subMenu.Margin = new Thickness(0, transform.Matrix.OffsetY, 0, 0);
                    this._mainMenu.ShowSubMenu(this._subMenu);
                    // Forces a layout pass so that the submenu's ActualHeight and position reflect
                    // it being shown before the overflow check below.
                    this.UpdateLayout();

                    transform = (MatrixTransform)this._subMenu.TransformToVisual(MainApplication.MainApplicationControl);
                    // If the submenu would end below the main application control, it is pulled up
                    // by the overflow: offset 500 plus height 200 gives a bottom of 700, and with
                    // 600 available the top margin drops by 100.
                    double bottom = transform.Matrix.OffsetY + this._subMenu.ActualHeight;
                    double available = MainApplication.MainApplicationControl.ActualHeight;
                    if (bottom > available)
                    {
                        this._subMenu.Margin = new Thickness(0, this._subMenu.Margin.Top - (bottom - available), 0, 0);
                    }
                }
            }
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // While the main menu's submenu container is visible the highlight stays, so the row
            // that opened a submenu remains marked as the pointer moves into it.
            if (this._isInteractive && this._mainMenu.SubMenuContainer.Visibility == Visibility.Collapsed)
            {
                this.SelectionRectangle.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Rows with a submenu open it on hover instead, so clicking them raises nothing;
            // caption rows never raise the event.
            if (this._isInteractive && this._subMenu == null && this.ItemClicked != null)
            {
                this.ItemClicked(this, EventArgs.Empty);
            }
        }

        internal void SetSubMenu(RibbonMenu subMenu)
        {
            this._subMenu = subMenu;
            this.SubItemsArrow.Visibility = Visibility.Visible;
            // Narrows the description by 12 units to make room for the arrow; each call subtracts
            // another 12.
            this.Description.Width = this.Description.Width - 12;
        }

        internal void Unhighlight()
        {
            // Caption rows never show the highlight, so there is nothing for them to clear.
            if (this._isInteractive)
            {
                this.SelectionRectangle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// SetHeading.
        /// </summary>
        public void SetHeading(string heading)
        {
            this.Heading.Text = heading;
        }

        /// <summary>
        /// GetHeading.
        /// </summary>
        public string GetHeading()
        {
            return this.Heading.Text;
        }

        /// <summary>
        /// SetTooltip.
        /// </summary>
        public void SetTooltip(string tooltip)
        {
            ToolTipService.SetToolTip(this, tooltip);
        }

        /// <summary>
        /// InitializeComponent.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Application.LoadComponent(this, new Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/RibbonMenuItem.xaml", UriKind.Relative));
            this.LayoutRoot = (Grid)this.FindName("LayoutRoot");
            this.SelectionRectangle = (Rectangle)this.FindName("SelectionRectangle");
            this.Icon = (ContentControl)this.FindName("Icon");
            this.Heading = (TextBlock)this.FindName("Heading");
            this.Description = (TextBlock)this.FindName("Description");
            this.ItemNumber = (TextBlock)this.FindName("ItemNumber");
            this.SubItemsArrow = (Grid)this.FindName("SubItemsArrow");
            this.path2 = (Path)this.FindName("path2");
            this.path1 = (Path)this.FindName("path1");
            this.path = (Path)this.FindName("path");
        }
    }
}
