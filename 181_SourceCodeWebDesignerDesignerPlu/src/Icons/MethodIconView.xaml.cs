/*
 * Turns a XAML resource into an icon control and exposes its named parts through internal fields.
 * The constructor calls InitializeComponent, which loads the resource into this instance and then
 * looks up each name with FindName. The nested Canvas fields (Group through Group_20) and the
 * shapes are all fetched from one flat name lookup on the loaded tree, so their nesting in the
 * markup does not change how they are found.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Icons
{
    public class MethodIconView : UserControl
    {
        /// <summary>
        /// Each field matches an element name in the resource. If a name is renamed or removed
        /// there, the field keeps its default null value, and any code that touches it gets a
        /// NullReferenceException.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Canvas Layer_1;
        internal System.Windows.Shapes.Rectangle Rectangle;
        internal System.Windows.Controls.Canvas Group;
        internal System.Windows.Shapes.Rectangle Rectangle_0;
        internal System.Windows.Controls.Canvas Group_1;
        internal System.Windows.Shapes.Path Path;
        internal System.Windows.Shapes.Path Path_2;
        internal System.Windows.Shapes.Rectangle Rectangle_3;
        internal System.Windows.Shapes.Path Path_4;
        internal System.Windows.Shapes.Rectangle Rectangle_5;
        internal System.Windows.Shapes.Rectangle Rectangle_6;
        internal System.Windows.Shapes.Rectangle Rectangle_7;
        internal System.Windows.Shapes.Path Path_8;
        internal System.Windows.Controls.Canvas Group_9;
        internal System.Windows.Controls.Canvas Group_10;
        internal System.Windows.Shapes.Path Path_11;
        internal System.Windows.Shapes.Path Path_12;
        internal System.Windows.Shapes.Path Path_13;
        internal System.Windows.Shapes.Rectangle Rectangle_14;
        internal System.Windows.Shapes.Path Path_15;
        internal System.Windows.Controls.Canvas Group_16;
        internal System.Windows.Shapes.Path Path_17;
        internal System.Windows.Shapes.Rectangle Rectangle_18;
        internal System.Windows.Shapes.Path Path_19;
        internal System.Windows.Controls.Canvas Group_20;
        internal System.Windows.Shapes.Path Path_21;
        internal System.Windows.Shapes.Path Path_22;
        internal System.Windows.Shapes.Rectangle Rectangle_23;
        internal System.Windows.Shapes.Rectangle Rectangle_24;
        internal System.Windows.Shapes.Rectangle Rectangle_25;

        /// <summary>
        /// Guards InitializeComponent: the first call sets it and loads, and every later call
        /// returns before LoadComponent, so the element tree is built only once per instance.
        /// </summary>
        private bool _contentLoaded;

        public MethodIconView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.Forms;component/Icons/MethodIconView.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Rectangle_0 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_0")));
            this.Group_1 = ((System.Windows.Controls.Canvas)(this.FindName("Group_1")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_2 = ((System.Windows.Shapes.Path)(this.FindName("Path_2")));
            this.Rectangle_3 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_3")));
            this.Path_4 = ((System.Windows.Shapes.Path)(this.FindName("Path_4")));
            this.Rectangle_5 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_5")));
            this.Rectangle_6 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_6")));
            this.Rectangle_7 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_7")));
            this.Path_8 = ((System.Windows.Shapes.Path)(this.FindName("Path_8")));
            this.Group_9 = ((System.Windows.Controls.Canvas)(this.FindName("Group_9")));
            this.Group_10 = ((System.Windows.Controls.Canvas)(this.FindName("Group_10")));
            this.Path_11 = ((System.Windows.Shapes.Path)(this.FindName("Path_11")));
            this.Path_12 = ((System.Windows.Shapes.Path)(this.FindName("Path_12")));
            this.Path_13 = ((System.Windows.Shapes.Path)(this.FindName("Path_13")));
            this.Rectangle_14 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_14")));
            this.Path_15 = ((System.Windows.Shapes.Path)(this.FindName("Path_15")));
            this.Group_16 = ((System.Windows.Controls.Canvas)(this.FindName("Group_16")));
            this.Path_17 = ((System.Windows.Shapes.Path)(this.FindName("Path_17")));
            this.Rectangle_18 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_18")));
            this.Path_19 = ((System.Windows.Shapes.Path)(this.FindName("Path_19")));
            this.Group_20 = ((System.Windows.Controls.Canvas)(this.FindName("Group_20")));
            this.Path_21 = ((System.Windows.Shapes.Path)(this.FindName("Path_21")));
            this.Path_22 = ((System.Windows.Shapes.Path)(this.FindName("Path_22")));
            this.Rectangle_23 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_23")));
            this.Rectangle_24 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_24")));
            this.Rectangle_25 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_25")));
        }
    }
}
