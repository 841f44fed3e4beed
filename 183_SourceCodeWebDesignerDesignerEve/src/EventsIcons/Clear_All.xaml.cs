/*
 * Code-behind for a second icon user control, built from nested canvases plus many rectangles and
 * paths. Construction loads the control's XAML resource once and then binds each named element to
 * its internal field through FindName and a cast. The field names match the element names in the
 * markup exactly, so renaming one side without the other leaves that field null. If the markup
 * holds a different element type under one of these names, the cast throws instead. Warning 1591
 * is off for the file.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Designer.Events.EventsIcons {
    
    
    public class Clear_All : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Canvas ClearAll16_design;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Controls.Canvas Group;
        
        internal System.Windows.Shapes.Path Path;
        
        internal System.Windows.Shapes.Path Path_0;
        
        internal System.Windows.Shapes.Path Path_1;
        
        internal System.Windows.Controls.Canvas Group_2;
        
        internal System.Windows.Controls.Canvas Group_3;
        
        internal System.Windows.Controls.Canvas Group_4;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
        internal System.Windows.Shapes.Rectangle Rectangle_5;
        
        internal System.Windows.Controls.Canvas Group_6;
        
        internal System.Windows.Shapes.Rectangle Rectangle_7;
        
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
        
        internal System.Windows.Shapes.Path Path_20;
        
        internal System.Windows.Shapes.Rectangle Rectangle_21;
        
        internal System.Windows.Shapes.Rectangle Rectangle_22;
        
        internal System.Windows.Shapes.Rectangle Rectangle_23;
        
        internal System.Windows.Shapes.Rectangle Rectangle_24;
        
        internal System.Windows.Shapes.Rectangle Rectangle_25;
        
        internal System.Windows.Shapes.Rectangle Rectangle_26;
        
        internal System.Windows.Shapes.Rectangle Rectangle_27;
        
        internal System.Windows.Shapes.Rectangle Rectangle_28;
        
        internal System.Windows.Shapes.Rectangle Rectangle_29;
        
        internal System.Windows.Shapes.Rectangle Rectangle_30;
        
        internal System.Windows.Shapes.Rectangle Rectangle_31;
        
        internal System.Windows.Shapes.Rectangle Rectangle_32;
        
        internal System.Windows.Shapes.Rectangle Rectangle_33;
        
        internal System.Windows.Shapes.Rectangle Rectangle_34;
        
        /// <summary>
        /// A one-shot guard: once it is true, InitializeComponent returns at once, so the resource
        /// is never loaded twice into the same instance.
        /// </summary>
        private bool _contentLoaded;
        
        public Clear_All() {
            // Loads the markup and fills every element field, so the icon can be drawn right after
            // construction.
            InitializeComponent();
        }
        
        /// <summary>
        /// The resource path encodes the space in the file name as %20, so the URI points at "Clear
        /// All.xaml" while the class is named Clear_All. A rename on either side must keep this URI
        /// in step with the actual file name.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.Designer.Events.CallSubProcess;component/EventsIcons/Clear%" +
                        "20All.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.ClearAll16_design = ((System.Windows.Controls.Canvas)(this.FindName("ClearAll16_design")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_0 = ((System.Windows.Shapes.Path)(this.FindName("Path_0")));
            this.Path_1 = ((System.Windows.Shapes.Path)(this.FindName("Path_1")));
            this.Group_2 = ((System.Windows.Controls.Canvas)(this.FindName("Group_2")));
            this.Group_3 = ((System.Windows.Controls.Canvas)(this.FindName("Group_3")));
            this.Group_4 = ((System.Windows.Controls.Canvas)(this.FindName("Group_4")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Rectangle_5 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_5")));
            this.Group_6 = ((System.Windows.Controls.Canvas)(this.FindName("Group_6")));
            this.Rectangle_7 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_7")));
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
            this.Path_20 = ((System.Windows.Shapes.Path)(this.FindName("Path_20")));
            this.Rectangle_21 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_21")));
            this.Rectangle_22 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_22")));
            this.Rectangle_23 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_23")));
            this.Rectangle_24 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_24")));
            this.Rectangle_25 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_25")));
            this.Rectangle_26 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_26")));
            this.Rectangle_27 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_27")));
            this.Rectangle_28 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_28")));
            this.Rectangle_29 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_29")));
            this.Rectangle_30 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_30")));
            this.Rectangle_31 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_31")));
            this.Rectangle_32 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_32")));
            this.Rectangle_33 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_33")));
            this.Rectangle_34 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_34")));
        }
    }
}

#pragma warning restore 1591
