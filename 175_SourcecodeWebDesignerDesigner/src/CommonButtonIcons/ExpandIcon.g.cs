#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Shapes;
    
    
    public partial class ExpandIcon : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
        internal System.Windows.Shapes.Rectangle Rectangle_0;
        
        internal System.Windows.Shapes.Rectangle Rectangle_1;
        
        internal System.Windows.Shapes.Rectangle Rectangle_2;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/ExpandIcon.xaml" +
                        "", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Rectangle_0 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_0")));
            this.Rectangle_1 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_1")));
            this.Rectangle_2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_2")));
        }
    }
}

#pragma warning restore 1591
