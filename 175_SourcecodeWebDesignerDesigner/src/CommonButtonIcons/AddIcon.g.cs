#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Shapes;
    
    
    public partial class AddIcon : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Shapes.Path Path;
        
        internal System.Windows.Shapes.Path Path_0;
        
        internal System.Windows.Shapes.Path Path_1;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
        internal System.Windows.Shapes.Path Path_2;
        
        internal System.Windows.Shapes.Rectangle Rectangle_3;
        
        internal System.Windows.Shapes.Rectangle Rectangle_4;
        
        internal System.Windows.Shapes.Path Path_5;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/AddIcon.xaml" +
                        "", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_0 = ((System.Windows.Shapes.Path)(this.FindName("Path_0")));
            this.Path_1 = ((System.Windows.Shapes.Path)(this.FindName("Path_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Path_2 = ((System.Windows.Shapes.Path)(this.FindName("Path_2")));
            this.Rectangle_3 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_3")));
            this.Rectangle_4 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_4")));
            this.Path_5 = ((System.Windows.Shapes.Path)(this.FindName("Path_5")));
        }
    }
}

#pragma warning restore 1591
