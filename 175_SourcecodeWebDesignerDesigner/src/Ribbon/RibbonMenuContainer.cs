/*
 * Lays out ribbon menus side by side in a grid loaded from XAML, and sets the control's width to
 * fit one menu (277) or two (557).
 */
#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.Ribbon {
    
    
    /// <summary>
    /// Holds one or two ribbon menus.
    /// </summary>
    public class RibbonMenuContainer : System.Windows.Controls.UserControl {
        /// <summary>
        /// LayoutRoot.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;

        /// <summary>
        /// Set by InitializeComponent so that a second call returns before the XAML is loaded
        /// again.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// RibbonMenuContainer.
        /// </summary>
        public RibbonMenuContainer() {
            this.InitializeComponent();
        }

        internal void AddMenu(RibbonMenu menu) {
            if (this.LayoutRoot.Children.Count == 0)
            {
                this.LayoutRoot.Children.Add(menu);
                this.Width = 277;
            }
            else
            {
                // Reached whenever the grid already holds a child, so every menu after the first
                // goes into column 1, 3 units to the right.
                System.Windows.Controls.Grid.SetColumn(menu, 1);
                menu.Margin = new System.Windows.Thickness(3, 0, 0, 0);
                this.LayoutRoot.Children.Insert(0, menu);
                this.Width = 557;
            }
        }

        /// <summary>
        /// InitializeComponent.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/Ribbon/RibbonMenuContainer.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
        }
    }
}
