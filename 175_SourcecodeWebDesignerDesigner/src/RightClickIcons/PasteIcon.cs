/*
 * Defines an icon control loaded from a compiled XAML resource, with LayoutRoot as its single
 * reachable element.
 */
#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.RightClickIcons {
    /// <summary>
    /// PasteIcon control
    /// </summary>
    public class PasteIcon : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// LayoutRoot.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        private bool _contentLoaded;

        /// <summary>
        /// PasteIcon.
        /// </summary>
        public PasteIcon() {
            // Runs the one-time XAML load; a later direct call to InitializeComponent then returns
            // early because the flag is set.
            this.InitializeComponent();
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/RightClickIcons/PasteIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
        }
    }
}
