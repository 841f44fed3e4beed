/*
 * Edit button icon defined in XAML: the constructor loads EditIcon.xaml from the assembly
 * resources once, then looks up the root grid and 21 Path shapes by name and stores them in fields
 * so code can reach them.
 */
namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    
    
    /// <summary>
    /// EditIcon
    /// </summary>
    public partial class EditIcon : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        /// <summary>
        /// Path_Copy48 through Path_Copy68 each hold the Path of the same name; a name missing from
        /// the XAML leaves its field null.
        /// </summary>
        internal System.Windows.Shapes.Path Path_Copy48;
        
        internal System.Windows.Shapes.Path Path_Copy49;
        
        internal System.Windows.Shapes.Path Path_Copy50;
        
        internal System.Windows.Shapes.Path Path_Copy51;
        
        internal System.Windows.Shapes.Path Path_Copy52;
        
        internal System.Windows.Shapes.Path Path_Copy53;
        
        internal System.Windows.Shapes.Path Path_Copy54;
        
        internal System.Windows.Shapes.Path Path_Copy55;
        
        internal System.Windows.Shapes.Path Path_Copy56;
        
        internal System.Windows.Shapes.Path Path_Copy57;
        
        internal System.Windows.Shapes.Path Path_Copy58;
        
        internal System.Windows.Shapes.Path Path_Copy59;
        
        internal System.Windows.Shapes.Path Path_Copy60;
        
        internal System.Windows.Shapes.Path Path_Copy61;
        
        internal System.Windows.Shapes.Path Path_Copy62;
        
        internal System.Windows.Shapes.Path Path_Copy63;
        
        internal System.Windows.Shapes.Path Path_Copy64;
        
        internal System.Windows.Shapes.Path Path_Copy65;
        
        internal System.Windows.Shapes.Path Path_Copy66;
        
        internal System.Windows.Shapes.Path Path_Copy67;
        
        internal System.Windows.Shapes.Path Path_Copy68;
        
        /// <summary>
        /// True after the first InitializeComponent call, which makes any repeated call return
        /// before the XAML is loaded again.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// EditIcon constructor
        /// </summary>
        public EditIcon() {
            // Runs the one-time load, so every field has been looked up by the time construction
            // finishes.
            this.InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/EditIcon.x" +
                        "aml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Path_Copy48 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy48")));
            this.Path_Copy49 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy49")));
            this.Path_Copy50 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy50")));
            this.Path_Copy51 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy51")));
            this.Path_Copy52 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy52")));
            this.Path_Copy53 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy53")));
            this.Path_Copy54 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy54")));
            this.Path_Copy55 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy55")));
            this.Path_Copy56 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy56")));
            this.Path_Copy57 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy57")));
            this.Path_Copy58 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy58")));
            this.Path_Copy59 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy59")));
            this.Path_Copy60 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy60")));
            this.Path_Copy61 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy61")));
            this.Path_Copy62 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy62")));
            this.Path_Copy63 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy63")));
            this.Path_Copy64 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy64")));
            this.Path_Copy65 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy65")));
            this.Path_Copy66 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy66")));
            this.Path_Copy67 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy67")));
            this.Path_Copy68 = ((System.Windows.Shapes.Path)(this.FindName("Path_Copy68")));
        }
    }
}
