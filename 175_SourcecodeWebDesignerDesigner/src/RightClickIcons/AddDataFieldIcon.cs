#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.RightClickIcons {
    /// <summary>
    /// AddDataFieldIcon control.
    /// </summary>
    public class AddDataFieldIcon : System.Windows.Controls.UserControl {
        /// <summary>
        /// LayoutRoot.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        /// <summary>
        /// Layer_1.
        /// </summary>
        internal System.Windows.Controls.Canvas Layer_1;
        /// <summary>
        /// Group.
        /// </summary>
        internal System.Windows.Controls.Canvas Group;
        /// <summary>
        /// Path.
        /// </summary>
        internal System.Windows.Shapes.Path Path;
        /// <summary>
        /// Path_0.
        /// </summary>
        internal System.Windows.Shapes.Path Path_0;
        /// <summary>
        /// Path_1.
        /// </summary>
        internal System.Windows.Shapes.Path Path_1;
        /// <summary>
        /// Path_2.
        /// </summary>
        internal System.Windows.Shapes.Path Path_2;
        /// <summary>
        /// Path_3.
        /// </summary>
        internal System.Windows.Shapes.Path Path_3;
        /// <summary>
        /// Path_4.
        /// </summary>
        internal System.Windows.Shapes.Path Path_4;
        /// <summary>
        /// Path_5.
        /// </summary>
        internal System.Windows.Shapes.Path Path_5;
        /// <summary>
        /// Path_6.
        /// </summary>
        internal System.Windows.Shapes.Path Path_6;
        /// <summary>
        /// Path_7.
        /// </summary>
        internal System.Windows.Shapes.Path Path_7;
        /// <summary>
        /// Path_8.
        /// </summary>
        internal System.Windows.Shapes.Path Path_8;
        /// <summary>
        /// Path_9.
        /// </summary>
        internal System.Windows.Shapes.Path Path_9;
        /// <summary>
        /// Path_10.
        /// </summary>
        internal System.Windows.Shapes.Path Path_10;
        /// <summary>
        /// Path_11.
        /// </summary>
        internal System.Windows.Shapes.Path Path_11;
        /// <summary>
        /// Path_12.
        /// </summary>
        internal System.Windows.Shapes.Path Path_12;
        /// <summary>
        /// Path_13.
        /// </summary>
        internal System.Windows.Shapes.Path Path_13;
        /// <summary>
        /// Group_14.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_14;
        /// <summary>
        /// Group_15.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_15;
        /// <summary>
        /// Group_16.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_16;
        /// <summary>
        /// Path_17.
        /// </summary>
        internal System.Windows.Shapes.Path Path_17;
        /// <summary>
        /// Path_18.
        /// </summary>
        internal System.Windows.Shapes.Path Path_18;
        /// <summary>
        /// Ellipse.
        /// </summary>
        internal System.Windows.Shapes.Ellipse Ellipse;
        /// <summary>
        /// Group_19.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_19;
        /// <summary>
        /// Path_20.
        /// </summary>
        internal System.Windows.Shapes.Path Path_20;
        /// <summary>
        /// Path_21.
        /// </summary>
        internal System.Windows.Shapes.Path Path_21;
        /// <summary>
        /// Ellipse_22.
        /// </summary>
        internal System.Windows.Shapes.Ellipse Ellipse_22;
        /// <summary>
        /// Group_23.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_23;
        /// <summary>
        /// Path_24.
        /// </summary>
        internal System.Windows.Shapes.Path Path_24;
        /// <summary>
        /// Path_25.
        /// </summary>
        internal System.Windows.Shapes.Path Path_25;
        /// <summary>
        /// Ellipse_26.
        /// </summary>
        internal System.Windows.Shapes.Ellipse Ellipse_26;
        /// <summary>
        /// Group_27.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_27;
        /// <summary>
        /// Path_28.
        /// </summary>
        internal System.Windows.Shapes.Path Path_28;
        /// <summary>
        /// Path_29.
        /// </summary>
        internal System.Windows.Shapes.Path Path_29;
        /// <summary>
        /// Ellipse_30.
        /// </summary>
        internal System.Windows.Shapes.Ellipse Ellipse_30;
        /// <summary>
        /// Ellipse_31.
        /// </summary>
        internal System.Windows.Shapes.Ellipse Ellipse_31;
        /// <summary>
        /// Path_32.
        /// </summary>
        internal System.Windows.Shapes.Path Path_32;
        /// <summary>
        /// Path_33.
        /// </summary>
        internal System.Windows.Shapes.Path Path_33;
        /// <summary>
        /// Group_34.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_34;
        /// <summary>
        /// Group_35.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_35;
        /// <summary>
        /// Group_36.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_36;
        /// <summary>
        /// Path_37.
        /// </summary>
        internal System.Windows.Shapes.Path Path_37;
        /// <summary>
        /// Group_38.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_38;
        /// <summary>
        /// Rectangle.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Rectangle;
        /// <summary>
        /// Group_39.
        /// </summary>
        internal System.Windows.Controls.Canvas Group_39;
        /// <summary>
        /// Path_40.
        /// </summary>
        internal System.Windows.Shapes.Path Path_40;
        /// <summary>
        /// Rectangle_41.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Rectangle_41;
        /// <summary>
        /// Path_42.
        /// </summary>
        internal System.Windows.Shapes.Path Path_42;
        /// <summary>
        /// Rectangle_43.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Rectangle_43;
        /// <summary>
        /// Rectangle_44.
        /// </summary>
        internal System.Windows.Shapes.Rectangle Rectangle_44;
        /// <summary>
        /// Path_45.
        /// </summary>
        internal System.Windows.Shapes.Path Path_45;
        
        /// <summary>
        /// Guard flag for InitializeComponent, which is public and is already called by the
        /// constructor. The first call sets it before loading, so any later call returns without
        /// loading the XAML a second time or replacing the references already stored in the fields.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// AddDataFieldIcon.
        /// </summary>
        public AddDataFieldIcon() {
            // Loads the drawing from the component resource URI built in InitializeComponent,
            // which names the assembly and the XAML path inside it, and then binds the fields in
            // declaration order. Each lookup uses FindName with a direct cast. A name missing from
            // the XAML leaves its field null, while an element of another type throws
            // InvalidCastException, stops the constructor and leaves the later fields unassigned.
            // Renaming or retyping an element in the XAML therefore needs the matching field and
            // lookup changed too, and no field such as Path_45 can be relied on before
            // construction finishes.
            this.InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/RightClickIcons/AddDataFieldIcon.xaml" +
                        "", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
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
            this.Path_9 = ((System.Windows.Shapes.Path)(this.FindName("Path_9")));
            this.Path_10 = ((System.Windows.Shapes.Path)(this.FindName("Path_10")));
            this.Path_11 = ((System.Windows.Shapes.Path)(this.FindName("Path_11")));
            this.Path_12 = ((System.Windows.Shapes.Path)(this.FindName("Path_12")));
            this.Path_13 = ((System.Windows.Shapes.Path)(this.FindName("Path_13")));
            this.Group_14 = ((System.Windows.Controls.Canvas)(this.FindName("Group_14")));
            this.Group_15 = ((System.Windows.Controls.Canvas)(this.FindName("Group_15")));
            this.Group_16 = ((System.Windows.Controls.Canvas)(this.FindName("Group_16")));
            this.Path_17 = ((System.Windows.Shapes.Path)(this.FindName("Path_17")));
            this.Path_18 = ((System.Windows.Shapes.Path)(this.FindName("Path_18")));
            this.Ellipse = ((System.Windows.Shapes.Ellipse)(this.FindName("Ellipse")));
            this.Group_19 = ((System.Windows.Controls.Canvas)(this.FindName("Group_19")));
            this.Path_20 = ((System.Windows.Shapes.Path)(this.FindName("Path_20")));
            this.Path_21 = ((System.Windows.Shapes.Path)(this.FindName("Path_21")));
            this.Ellipse_22 = ((System.Windows.Shapes.Ellipse)(this.FindName("Ellipse_22")));
            this.Group_23 = ((System.Windows.Controls.Canvas)(this.FindName("Group_23")));
            this.Path_24 = ((System.Windows.Shapes.Path)(this.FindName("Path_24")));
            this.Path_25 = ((System.Windows.Shapes.Path)(this.FindName("Path_25")));
            this.Ellipse_26 = ((System.Windows.Shapes.Ellipse)(this.FindName("Ellipse_26")));
            this.Group_27 = ((System.Windows.Controls.Canvas)(this.FindName("Group_27")));
            this.Path_28 = ((System.Windows.Shapes.Path)(this.FindName("Path_28")));
            this.Path_29 = ((System.Windows.Shapes.Path)(this.FindName("Path_29")));
            this.Ellipse_30 = ((System.Windows.Shapes.Ellipse)(this.FindName("Ellipse_30")));
            this.Ellipse_31 = ((System.Windows.Shapes.Ellipse)(this.FindName("Ellipse_31")));
            this.Path_32 = ((System.Windows.Shapes.Path)(this.FindName("Path_32")));
            this.Path_33 = ((System.Windows.Shapes.Path)(this.FindName("Path_33")));
            this.Group_34 = ((System.Windows.Controls.Canvas)(this.FindName("Group_34")));
            this.Group_35 = ((System.Windows.Controls.Canvas)(this.FindName("Group_35")));
            this.Group_36 = ((System.Windows.Controls.Canvas)(this.FindName("Group_36")));
            this.Path_37 = ((System.Windows.Shapes.Path)(this.FindName("Path_37")));
            this.Group_38 = ((System.Windows.Controls.Canvas)(this.FindName("Group_38")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Group_39 = ((System.Windows.Controls.Canvas)(this.FindName("Group_39")));
            this.Path_40 = ((System.Windows.Shapes.Path)(this.FindName("Path_40")));
            this.Rectangle_41 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_41")));
            this.Path_42 = ((System.Windows.Shapes.Path)(this.FindName("Path_42")));
            this.Rectangle_43 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_43")));
            this.Rectangle_44 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_44")));
            this.Path_45 = ((System.Windows.Shapes.Path)(this.FindName("Path_45")));
        }
    }
}
