#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Shapes;
    
    
    public partial class DeleteAllIcon14 : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Controls.Canvas Group;
        
        internal System.Windows.Shapes.Path Path;
        
        internal System.Windows.Shapes.Path Path_0;
        
        internal System.Windows.Shapes.Ellipse Ellipse;
        
        internal System.Windows.Controls.Canvas Group_1;
        
        internal System.Windows.Shapes.Path Path_2;
        
        internal System.Windows.Shapes.Path Path_3;
        
        internal System.Windows.Controls.Canvas Group_4;
        
        internal System.Windows.Shapes.Path Path_5;
        
        internal System.Windows.Shapes.Path Path_6;
        
        internal System.Windows.Shapes.Path Path_7;
        
        internal System.Windows.Shapes.Path Path_8;
        
        internal System.Windows.Shapes.Path Path_9;
        
        internal System.Windows.Shapes.Path Path_10;
        
        internal System.Windows.Shapes.Path Path_11;
        
        internal System.Windows.Shapes.Path Path_12;
        
        internal System.Windows.Shapes.Path Path_13;
        
        internal System.Windows.Controls.Canvas Group_14;
        
        internal System.Windows.Shapes.Path Path_15;
        
        internal System.Windows.Shapes.Path Path_16;
        
        internal System.Windows.Shapes.Path Path_17;
        
        internal System.Windows.Shapes.Path Path_18;
        
        internal System.Windows.Shapes.Path Path_19;
        
        internal System.Windows.Shapes.Path Path_20;
        
        internal System.Windows.Shapes.Path Path_21;
        
        internal System.Windows.Shapes.Path Path_22;
        
        internal System.Windows.Shapes.Path Path_23;
        
        internal System.Windows.Shapes.Path Path_24;
        
        internal System.Windows.Shapes.Path Path_25;
        
        internal System.Windows.Shapes.Path Path_26;
        
        internal System.Windows.Shapes.Path Path_27;
        
        internal System.Windows.Shapes.Path Path_28;
        
        internal System.Windows.Controls.Canvas Group_29;
        
        internal System.Windows.Shapes.Path Path_30;
        
        internal System.Windows.Shapes.Path Path_31;
        
        internal System.Windows.Shapes.Path Path_32;
        
        internal System.Windows.Shapes.Path Path_33;
        
        internal System.Windows.Shapes.Path Path_34;
        
        internal System.Windows.Shapes.Path Path_35;
        
        internal System.Windows.Shapes.Path Path_36;
        
        internal System.Windows.Shapes.Path Path_37;
        
        internal System.Windows.Controls.Canvas Group_38;
        
        internal System.Windows.Shapes.Path Path_39;
        
        internal System.Windows.Shapes.Path Path_40;
        
        internal System.Windows.Shapes.Path Path_41;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/DeleteAllIcon14." +
                        "xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_0 = ((System.Windows.Shapes.Path)(this.FindName("Path_0")));
            this.Ellipse = ((System.Windows.Shapes.Ellipse)(this.FindName("Ellipse")));
            this.Group_1 = ((System.Windows.Controls.Canvas)(this.FindName("Group_1")));
            this.Path_2 = ((System.Windows.Shapes.Path)(this.FindName("Path_2")));
            this.Path_3 = ((System.Windows.Shapes.Path)(this.FindName("Path_3")));
            this.Group_4 = ((System.Windows.Controls.Canvas)(this.FindName("Group_4")));
            this.Path_5 = ((System.Windows.Shapes.Path)(this.FindName("Path_5")));
            this.Path_6 = ((System.Windows.Shapes.Path)(this.FindName("Path_6")));
            this.Path_7 = ((System.Windows.Shapes.Path)(this.FindName("Path_7")));
            this.Path_8 = ((System.Windows.Shapes.Path)(this.FindName("Path_8")));
            this.Path_9 = ((System.Windows.Shapes.Path)(this.FindName("Path_9")));
            this.Path_10 = ((System.Windows.Shapes.Path)(this.FindName("Path_10")));
            this.Path_11 = ((System.Windows.Shapes.Path)(this.FindName("Path_11")));
            this.Path_12 = ((System.Windows.Shapes.Path)(this.FindName("Path_12")));
            this.Path_13 = ((System.Windows.Shapes.Path)(this.FindName("Path_13")));
            this.Group_14 = ((System.Windows.Controls.Canvas)(this.FindName("Group_14")));
            this.Path_15 = ((System.Windows.Shapes.Path)(this.FindName("Path_15")));
            this.Path_16 = ((System.Windows.Shapes.Path)(this.FindName("Path_16")));
            this.Path_17 = ((System.Windows.Shapes.Path)(this.FindName("Path_17")));
            this.Path_18 = ((System.Windows.Shapes.Path)(this.FindName("Path_18")));
            this.Path_19 = ((System.Windows.Shapes.Path)(this.FindName("Path_19")));
            this.Path_20 = ((System.Windows.Shapes.Path)(this.FindName("Path_20")));
            this.Path_21 = ((System.Windows.Shapes.Path)(this.FindName("Path_21")));
            this.Path_22 = ((System.Windows.Shapes.Path)(this.FindName("Path_22")));
            this.Path_23 = ((System.Windows.Shapes.Path)(this.FindName("Path_23")));
            this.Path_24 = ((System.Windows.Shapes.Path)(this.FindName("Path_24")));
            this.Path_25 = ((System.Windows.Shapes.Path)(this.FindName("Path_25")));
            this.Path_26 = ((System.Windows.Shapes.Path)(this.FindName("Path_26")));
            this.Path_27 = ((System.Windows.Shapes.Path)(this.FindName("Path_27")));
            this.Path_28 = ((System.Windows.Shapes.Path)(this.FindName("Path_28")));
            this.Group_29 = ((System.Windows.Controls.Canvas)(this.FindName("Group_29")));
            this.Path_30 = ((System.Windows.Shapes.Path)(this.FindName("Path_30")));
            this.Path_31 = ((System.Windows.Shapes.Path)(this.FindName("Path_31")));
            this.Path_32 = ((System.Windows.Shapes.Path)(this.FindName("Path_32")));
            this.Path_33 = ((System.Windows.Shapes.Path)(this.FindName("Path_33")));
            this.Path_34 = ((System.Windows.Shapes.Path)(this.FindName("Path_34")));
            this.Path_35 = ((System.Windows.Shapes.Path)(this.FindName("Path_35")));
            this.Path_36 = ((System.Windows.Shapes.Path)(this.FindName("Path_36")));
            this.Path_37 = ((System.Windows.Shapes.Path)(this.FindName("Path_37")));
            this.Group_38 = ((System.Windows.Controls.Canvas)(this.FindName("Group_38")));
            this.Path_39 = ((System.Windows.Shapes.Path)(this.FindName("Path_39")));
            this.Path_40 = ((System.Windows.Shapes.Path)(this.FindName("Path_40")));
            this.Path_41 = ((System.Windows.Shapes.Path)(this.FindName("Path_41")));
        }
    }
}

#pragma warning restore 1591
