/*
 * Delete button icon: the constructor loads DeleteIcon.xaml from the assembly resources and binds
 * the root grid, the canvas and three Path shapes to fields by name.
 */
namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    
    
    /// <summary>
    /// DeleteIcon
    /// </summary>
    public partial class DeleteIcon : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Shapes.Path p2;
        
        internal System.Windows.Shapes.Path p3;
        
        internal System.Windows.Shapes.Path p4;
        
        /// <summary>
        /// Guards InitializeComponent so that the XAML is loaded only once per instance.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// DeleteIcon constructor
        /// </summary>
        public DeleteIcon() {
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/DeleteIcon.x" +
                        "aml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.p2 = ((System.Windows.Shapes.Path)(this.FindName("p2")));
            this.p3 = ((System.Windows.Shapes.Path)(this.FindName("p3")));
            this.p4 = ((System.Windows.Shapes.Path)(this.FindName("p4")));
        }
    }
}
