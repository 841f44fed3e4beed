/*
 * Icon user control made of one rectangle on a canvas inside a grid, loaded from its XAML resource
 * when the control is built.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Designer.Events.EventsIcons {
    
    
    public class RequiredField : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
        /// <summary>
        /// Stops InitializeComponent from loading the markup more than once.
        /// </summary>
        private bool _contentLoaded;
        
        public RequiredField() {
            InitializeComponent();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.Designer.Events.CallSubProcess;component/EventsIcons/Requ" +
                        "iredField.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
        }
    }
}

#pragma warning restore 1591
