#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.PeopleIcons {
    
    
    public partial class UserErrorIconBig : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Shapes.Path Path;
        
        internal System.Windows.Shapes.Path Path_Copy;
        
        internal System.Windows.Shapes.Path Path_Copy1;
        
        internal System.Windows.Shapes.Path Path_Copy2;
        
        internal System.Windows.Shapes.Ellipse Ellipse;
        
        internal System.Windows.Shapes.Path Path_Copy3;
        
        internal System.Windows.Shapes.Path Path_Copy4;
        
        internal System.Windows.Shapes.Path Path_Copy5;
        
        internal System.Windows.Shapes.Path Path_Copy6;
        
        internal System.Windows.Shapes.Path Path_Copy7;
        
        internal System.Windows.Shapes.Path Path_Copy8;
        
        internal System.Windows.Shapes.Path Path_Copy9;
        
        internal System.Windows.Shapes.Path Path_Copy10;
        
        internal System.Windows.Shapes.Path Path_Copy11;
        
        internal System.Windows.Shapes.Path Path_Copy12;
        
        internal System.Windows.Shapes.Path Path_Copy13;
        
        internal System.Windows.Shapes.Path Path_Copy14;
        
        internal System.Windows.Shapes.Path Path_Copy15;
        
        internal System.Windows.Shapes.Path Path_Copy16;
        
        internal System.Windows.Shapes.Path Path_Copy17;
        
        internal System.Windows.Shapes.Path Path_Copy18;
        
        internal System.Windows.Shapes.Path Path_Copy19;
        
        internal System.Windows.Shapes.Path Path_Copy20;
        
        internal System.Windows.Shapes.Path Path_Copy21;
        
        internal System.Windows.Shapes.Path Path_Copy22;
        
        internal System.Windows.Shapes.Path Path_Copy23;
        
        internal System.Windows.Shapes.Path Path_Copy24;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/PeopleIcons/UserErrorIconBig.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_Copy = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy")));
            this.Path_Copy1 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy1")));
            this.Path_Copy2 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy2")));
            this.Ellipse = ((System.Windows.Shapes.Ellipse)(this.FindName("Ellipse")));
            this.Path_Copy3 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy3")));
            this.Path_Copy4 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy4")));
            this.Path_Copy5 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy5")));
            this.Path_Copy6 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy6")));
            this.Path_Copy7 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy7")));
            this.Path_Copy8 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy8")));
            this.Path_Copy9 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy9")));
            this.Path_Copy10 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy10")));
            this.Path_Copy11 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy11")));
            this.Path_Copy12 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy12")));
            this.Path_Copy13 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy13")));
            this.Path_Copy14 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy14")));
            this.Path_Copy15 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy15")));
            this.Path_Copy16 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy16")));
            this.Path_Copy17 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy17")));
            this.Path_Copy18 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy18")));
            this.Path_Copy19 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy19")));
            this.Path_Copy20 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy20")));
            this.Path_Copy21 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy21")));
            this.Path_Copy22 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy22")));
            this.Path_Copy23 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy23")));
            this.Path_Copy24 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy24")));
        }
    }
}

#pragma warning restore 1591
