/*
 * Code-behind for a vector icon user control whose parts are canvases, rectangles and paths. The
 * constructor calls InitializeComponent, which loads the XAML markup from this assembly's
 * component resource and then finds each named element with FindName, casting it into the internal
 * field of the same name. A field stays null until that load has run. A cast throws if the markup
 * holds an element of another type under that name. Warning 1591, for missing XML doc comments, is
 * off for this file.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Designer.Events.EventsIcons {
    
    
    public class Clear : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas Clear16_design;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Shapes.Path Path;
        
        internal System.Windows.Controls.Canvas Group;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
        internal System.Windows.Shapes.Rectangle Rectangle_0;
        
        internal System.Windows.Shapes.Rectangle Rectangle_1;
        
        internal System.Windows.Shapes.Rectangle Rectangle_2;
        
        internal System.Windows.Shapes.Rectangle Rectangle_3;
        
        internal System.Windows.Shapes.Rectangle Rectangle_4;
        
        internal System.Windows.Shapes.Rectangle Rectangle_5;
        
        internal System.Windows.Shapes.Rectangle Rectangle_6;
        
        internal System.Windows.Controls.Canvas Group_7;
        
        internal System.Windows.Shapes.Rectangle Rectangle_8;
        
        internal System.Windows.Shapes.Rectangle Rectangle_9;
        
        internal System.Windows.Shapes.Rectangle Rectangle_10;
        
        internal System.Windows.Shapes.Rectangle Rectangle_11;
        
        internal System.Windows.Shapes.Rectangle Rectangle_12;
        
        internal System.Windows.Shapes.Rectangle Rectangle_13;
        
        internal System.Windows.Shapes.Rectangle Rectangle_14;
        
        internal System.Windows.Shapes.Rectangle Rectangle_15;
        
        internal System.Windows.Shapes.Rectangle Rectangle_16;
        
        internal System.Windows.Shapes.Path Path_17;
        
        internal System.Windows.Shapes.Path Path_18;
        
        internal System.Windows.Shapes.Path Path_19;
        
        internal System.Windows.Shapes.Rectangle Rectangle_20;
        
        /// <summary>
        /// Set on the first InitializeComponent call, so that any later call returns at once
        /// instead of loading the markup again and reassigning the fields.
        /// </summary>
        private bool _contentLoaded;
        
        public Clear() {
            // Must run before any element field is used.
            InitializeComponent();
        }
        
        /// <summary>
        /// The relative URI joins into the path of Clear.xaml inside this assembly, so renaming or
        /// moving that file means changing this string too.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.Designer.Events.CallSubProcess;component/EventsIcons/Clear" +
                        ".xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Clear16_design = ((System.Windows.Controls.Canvas)(this.FindName("Clear16_design")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Rectangle_0 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_0")));
            this.Rectangle_1 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_1")));
            this.Rectangle_2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_2")));
            this.Rectangle_3 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_3")));
            this.Rectangle_4 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_4")));
            this.Rectangle_5 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_5")));
            this.Rectangle_6 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_6")));
            this.Group_7 = ((System.Windows.Controls.Canvas)(this.FindName("Group_7")));
            this.Rectangle_8 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_8")));
            this.Rectangle_9 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_9")));
            this.Rectangle_10 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_10")));
            this.Rectangle_11 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_11")));
            this.Rectangle_12 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_12")));
            this.Rectangle_13 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_13")));
            this.Rectangle_14 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_14")));
            this.Rectangle_15 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_15")));
            this.Rectangle_16 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_16")));
            this.Path_17 = ((System.Windows.Shapes.Path)(this.FindName("Path_17")));
            this.Path_18 = ((System.Windows.Shapes.Path)(this.FindName("Path_18")));
            this.Path_19 = ((System.Windows.Shapes.Path)(this.FindName("Path_19")));
            this.Rectangle_20 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_20")));
        }
    }
}

#pragma warning restore 1591
