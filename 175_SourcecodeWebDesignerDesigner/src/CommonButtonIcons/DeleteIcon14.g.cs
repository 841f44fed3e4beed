#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Shapes;
    
    
    public partial class DeleteIcon14 : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Shapes.Path a;
        
        internal System.Windows.Shapes.Path aa;
        
        internal System.Windows.Shapes.Path aaa;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/DeleteIcon14.xam" +
                        "l", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.a = ((System.Windows.Shapes.Path)(this.FindName("a")));
            this.aa = ((System.Windows.Shapes.Path)(this.FindName("aa")));
            this.aaa = ((System.Windows.Shapes.Path)(this.FindName("aaa")));
        }
    }
}

#pragma warning restore 1591
