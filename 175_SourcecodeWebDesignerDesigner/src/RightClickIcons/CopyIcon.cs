#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.RightClickIcons {
    /// <summary>
    /// CopyIcon control
    /// </summary>
    public class CopyIcon : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// LayoutRoot.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        /// <summary>
        /// Lets only the first InitializeComponent call load the XAML and bind LayoutRoot.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// CopyIcon.
        /// </summary>
        public CopyIcon() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/RightClickIcons/CopyIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
        }
    }
}
