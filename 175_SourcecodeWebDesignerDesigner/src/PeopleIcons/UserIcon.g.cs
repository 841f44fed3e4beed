#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    
    public partial class UserIcon : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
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
        
        internal System.Windows.Shapes.Path Path_9;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/PeopleIcons/UserIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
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
            this.Path_9 = ((System.Windows.Shapes.Path)(this.FindName("Path_9")));
        }
    }
}

#pragma warning restore 1591
