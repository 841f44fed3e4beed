/*
 * Draws the delete-all button icon. The constructor runs InitializeComponent, which loads the
 * control's XAML resource once and then binds the root grid, the canvas and 39 Path shapes to
 * fields by their names, so code can reach the drawing parts.
 */
namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    
    
    /// <summary>
    /// DeleteAllIcon
    /// </summary>
    public partial class DeleteAllIcon : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// Grid at the root of the loaded XAML; like every field here, it is null until
        /// InitializeComponent has looked it up with FindName.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        /// <summary>
        /// The Path fields from here through r4 each hold the shape of the same name in the XAML;
        /// if a name is absent, FindName returns null and the field stays null.
        /// </summary>
        internal System.Windows.Shapes.Path p2;
        
        internal System.Windows.Shapes.Path p3;
        
        internal System.Windows.Shapes.Path p4;
        
        internal System.Windows.Shapes.Path p5;
        
        internal System.Windows.Shapes.Path p6;
        
        internal System.Windows.Shapes.Path p7;
        
        internal System.Windows.Shapes.Path p8;
        
        internal System.Windows.Shapes.Path p9;
        
        internal System.Windows.Shapes.Path q1;
        
        internal System.Windows.Shapes.Path q2;
        
        internal System.Windows.Shapes.Path q3;
        
        internal System.Windows.Shapes.Path q4;
        
        internal System.Windows.Shapes.Path q5;
        
        internal System.Windows.Shapes.Path q6;
        
        internal System.Windows.Shapes.Path q7;
        
        internal System.Windows.Shapes.Path q8;
        
        internal System.Windows.Shapes.Path q9;
        
        internal System.Windows.Shapes.Path w1;
        
        internal System.Windows.Shapes.Path w2;
        
        internal System.Windows.Shapes.Path w3;
        
        internal System.Windows.Shapes.Path w4;
        
        internal System.Windows.Shapes.Path w5;
        
        internal System.Windows.Shapes.Path w6;
        
        internal System.Windows.Shapes.Path w7;
        
        internal System.Windows.Shapes.Path w8;
        
        internal System.Windows.Shapes.Path w9;
        
        internal System.Windows.Shapes.Path e1;
        
        internal System.Windows.Shapes.Path e2;
        
        internal System.Windows.Shapes.Path e3;
        
        internal System.Windows.Shapes.Path e4;
        
        internal System.Windows.Shapes.Path e5;
        
        internal System.Windows.Shapes.Path e6;
        
        internal System.Windows.Shapes.Path e7;
        
        internal System.Windows.Shapes.Path e8;
        
        internal System.Windows.Shapes.Path e9;
        
        internal System.Windows.Shapes.Path r1;
        
        internal System.Windows.Shapes.Path r2;
        
        internal System.Windows.Shapes.Path r3;
        
        internal System.Windows.Shapes.Path r4;
        
        /// <summary>
        /// Set on the first InitializeComponent call, so the XAML is loaded only once per instance
        /// and any later call returns immediately.
        /// </summary>
        private bool _contentLoaded;
        
        /// <summary>
        /// DeleteAllIcon constructor
        /// </summary>
        public DeleteAllIcon() {
            // Loads the XAML from the component resource inside the
            // Sourcecode.WebDesigner.Designer assembly and fills the fields; this must happen
            // before any field is used.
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/DeleteAllIco" +
                        "n.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.p2 = ((System.Windows.Shapes.Path)(this.FindName("p2")));
            this.p3 = ((System.Windows.Shapes.Path)(this.FindName("p3")));
            this.p4 = ((System.Windows.Shapes.Path)(this.FindName("p4")));
            this.p5 = ((System.Windows.Shapes.Path)(this.FindName("p5")));
            this.p6 = ((System.Windows.Shapes.Path)(this.FindName("p6")));
            this.p7 = ((System.Windows.Shapes.Path)(this.FindName("p7")));
            this.p8 = ((System.Windows.Shapes.Path)(this.FindName("p8")));
            this.p9 = ((System.Windows.Shapes.Path)(this.FindName("p9")));
            this.q1 = ((System.Windows.Shapes.Path)(this.FindName("q1")));
            this.q2 = ((System.Windows.Shapes.Path)(this.FindName("q2")));
            this.q3 = ((System.Windows.Shapes.Path)(this.FindName("q3")));
            this.q4 = ((System.Windows.Shapes.Path)(this.FindName("q4")));
            this.q5 = ((System.Windows.Shapes.Path)(this.FindName("q5")));
            this.q6 = ((System.Windows.Shapes.Path)(this.FindName("q6")));
            this.q7 = ((System.Windows.Shapes.Path)(this.FindName("q7")));
            this.q8 = ((System.Windows.Shapes.Path)(this.FindName("q8")));
            this.q9 = ((System.Windows.Shapes.Path)(this.FindName("q9")));
            this.w1 = ((System.Windows.Shapes.Path)(this.FindName("w1")));
            this.w2 = ((System.Windows.Shapes.Path)(this.FindName("w2")));
            this.w3 = ((System.Windows.Shapes.Path)(this.FindName("w3")));
            this.w4 = ((System.Windows.Shapes.Path)(this.FindName("w4")));
            this.w5 = ((System.Windows.Shapes.Path)(this.FindName("w5")));
            this.w6 = ((System.Windows.Shapes.Path)(this.FindName("w6")));
            this.w7 = ((System.Windows.Shapes.Path)(this.FindName("w7")));
            this.w8 = ((System.Windows.Shapes.Path)(this.FindName("w8")));
            this.w9 = ((System.Windows.Shapes.Path)(this.FindName("w9")));
            this.e1 = ((System.Windows.Shapes.Path)(this.FindName("e1")));
            this.e2 = ((System.Windows.Shapes.Path)(this.FindName("e2")));
            this.e3 = ((System.Windows.Shapes.Path)(this.FindName("e3")));
            this.e4 = ((System.Windows.Shapes.Path)(this.FindName("e4")));
            this.e5 = ((System.Windows.Shapes.Path)(this.FindName("e5")));
            this.e6 = ((System.Windows.Shapes.Path)(this.FindName("e6")));
            this.e7 = ((System.Windows.Shapes.Path)(this.FindName("e7")));
            this.e8 = ((System.Windows.Shapes.Path)(this.FindName("e8")));
            this.e9 = ((System.Windows.Shapes.Path)(this.FindName("e9")));
            this.r1 = ((System.Windows.Shapes.Path)(this.FindName("r1")));
            this.r2 = ((System.Windows.Shapes.Path)(this.FindName("r2")));
            this.r3 = ((System.Windows.Shapes.Path)(this.FindName("r3")));
            this.r4 = ((System.Windows.Shapes.Path)(this.FindName("r4")));
        }
    }
}
