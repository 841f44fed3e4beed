#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    
    public partial class UserGroupAngledIcon : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
        internal System.Windows.Controls.Canvas Group;
        
        internal System.Windows.Shapes.Path Path;
        
        internal System.Windows.Shapes.Path Path_0;
        
        internal System.Windows.Shapes.Path Path_1;
        
        internal System.Windows.Shapes.Path Path_2;
        
        internal System.Windows.Shapes.Path Path_3;
        
        internal System.Windows.Shapes.Path Path_4;
        
        internal System.Windows.Shapes.Path Path_5;
        
        internal System.Windows.Shapes.Path Path_6;
        
        internal System.Windows.Shapes.Path Path_7;
        
        internal System.Windows.Shapes.Path Path_8;
        
        internal System.Windows.Controls.Canvas Group_9;
        
        internal System.Windows.Shapes.Path Path_10;
        
        internal System.Windows.Shapes.Path Path_11;
        
        internal System.Windows.Shapes.Path Path_12;
        
        internal System.Windows.Shapes.Path Path_13;
        
        internal System.Windows.Shapes.Path Path_14;
        
        internal System.Windows.Shapes.Path Path_15;
        
        internal System.Windows.Shapes.Path Path_16;
        
        internal System.Windows.Shapes.Path Path_17;
        
        internal System.Windows.Shapes.Path Path_18;
        
        internal System.Windows.Shapes.Path Path_19;
        
        internal System.Windows.Shapes.Path Path_20;
        
        internal System.Windows.Shapes.Path Path_21;
        
        internal System.Windows.Shapes.Path Path_22;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/PeopleIcons/UserGroupAngledIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_0 = ((System.Windows.Shapes.Path)(this.FindName("Path_0")));
            this.Path_1 = ((System.Windows.Shapes.Path)(this.FindName("Path_1")));
            this.Path_2 = ((System.Windows.Shapes.Path)(this.FindName("Path_2")));
            this.Path_3 = ((System.Windows.Shapes.Path)(this.FindName("Path_3")));
            this.Path_4 = ((System.Windows.Shapes.Path)(this.FindName("Path_4")));
            this.Path_5 = ((System.Windows.Shapes.Path)(this.FindName("Path_5")));
            this.Path_6 = ((System.Windows.Shapes.Path)(this.FindName("Path_6")));
            this.Path_7 = ((System.Windows.Shapes.Path)(this.FindName("Path_7")));
            this.Path_8 = ((System.Windows.Shapes.Path)(this.FindName("Path_8")));
            this.Group_9 = ((System.Windows.Controls.Canvas)(this.FindName("Group_9")));
            this.Path_10 = ((System.Windows.Shapes.Path)(this.FindName("Path_10")));
            this.Path_11 = ((System.Windows.Shapes.Path)(this.FindName("Path_11")));
            this.Path_12 = ((System.Windows.Shapes.Path)(this.FindName("Path_12")));
            this.Path_13 = ((System.Windows.Shapes.Path)(this.FindName("Path_13")));
            this.Path_14 = ((System.Windows.Shapes.Path)(this.FindName("Path_14")));
            this.Path_15 = ((System.Windows.Shapes.Path)(this.FindName("Path_15")));
            this.Path_16 = ((System.Windows.Shapes.Path)(this.FindName("Path_16")));
            this.Path_17 = ((System.Windows.Shapes.Path)(this.FindName("Path_17")));
            this.Path_18 = ((System.Windows.Shapes.Path)(this.FindName("Path_18")));
            this.Path_19 = ((System.Windows.Shapes.Path)(this.FindName("Path_19")));
            this.Path_20 = ((System.Windows.Shapes.Path)(this.FindName("Path_20")));
            this.Path_21 = ((System.Windows.Shapes.Path)(this.FindName("Path_21")));
            this.Path_22 = ((System.Windows.Shapes.Path)(this.FindName("Path_22")));
        }
    }
}

#pragma warning restore 1591
