#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Shapes;
    
    
    public partial class RefreshIcon : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Controls.Canvas Group;
        
        internal System.Windows.Controls.Canvas Group_0;
        
        internal System.Windows.Shapes.Path Path;
        
        internal System.Windows.Shapes.Path Path_1;
        
        internal System.Windows.Shapes.Path Path_2;
        
        internal System.Windows.Shapes.Path Path_3;
        
        internal System.Windows.Shapes.Path Path_4;
        
        internal System.Windows.Shapes.Path Path_5;
        
        internal System.Windows.Shapes.Path Path_6;
        
        internal System.Windows.Shapes.Path Path_7;
        
        internal System.Windows.Shapes.Path Path_8;
        
        internal System.Windows.Shapes.Path Path_9;
        
        internal System.Windows.Shapes.Path Path_10;
        
        internal System.Windows.Shapes.Path Path_11;
        
        internal System.Windows.Shapes.Path Path_12;
        
        internal System.Windows.Shapes.Path Path_13;
        
        internal System.Windows.Shapes.Path Path_14;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/RefreshIcon.xaml" +
                        "", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Group_0 = ((System.Windows.Controls.Canvas)(this.FindName("Group_0")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_1 = ((System.Windows.Shapes.Path)(this.FindName("Path_1")));
            this.Path_2 = ((System.Windows.Shapes.Path)(this.FindName("Path_2")));
            this.Path_3 = ((System.Windows.Shapes.Path)(this.FindName("Path_3")));
            this.Path_4 = ((System.Windows.Shapes.Path)(this.FindName("Path_4")));
            this.Path_5 = ((System.Windows.Shapes.Path)(this.FindName("Path_5")));
            this.Path_6 = ((System.Windows.Shapes.Path)(this.FindName("Path_6")));
            this.Path_7 = ((System.Windows.Shapes.Path)(this.FindName("Path_7")));
            this.Path_8 = ((System.Windows.Shapes.Path)(this.FindName("Path_8")));
            this.Path_9 = ((System.Windows.Shapes.Path)(this.FindName("Path_9")));
            this.Path_10 = ((System.Windows.Shapes.Path)(this.FindName("Path_10")));
            this.Path_11 = ((System.Windows.Shapes.Path)(this.FindName("Path_11")));
            this.Path_12 = ((System.Windows.Shapes.Path)(this.FindName("Path_12")));
            this.Path_13 = ((System.Windows.Shapes.Path)(this.FindName("Path_13")));
            this.Path_14 = ((System.Windows.Shapes.Path)(this.FindName("Path_14")));
        }
    }
}

#pragma warning restore 1591
