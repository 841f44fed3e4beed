#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Shapes;
    
    
    public partial class MoveDownIcon14 : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Shapes.Path Path_65;
        
        internal System.Windows.Shapes.Path Path_66;
        
        internal System.Windows.Shapes.Path Path_67;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/MoveDownIcon14." +
                        "xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Path_65 = ((System.Windows.Shapes.Path)(this.FindName("Path_65")));
            this.Path_66 = ((System.Windows.Shapes.Path)(this.FindName("Path_66")));
            this.Path_67 = ((System.Windows.Shapes.Path)(this.FindName("Path_67")));
        }
    }
}

#pragma warning restore 1591
