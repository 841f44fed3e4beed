/*
 * Creates an icon control from a XAML resource loaded into this instance. InitializeComponent then
 * copies each named element of the loaded tree into a matching internal field, so other code in
 * the assembly can reach those shapes and canvases.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Icons
{
    public class MethodIconSMO : UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Canvas Layer_1;
        internal System.Windows.Shapes.Rectangle Rectangle;
        /// <summary>
        /// Typed as a Canvas, like Layer_1 and Group_9. If the element named Group in the resource
        /// is not a Canvas, the cast in InitializeComponent throws InvalidCastException.
        /// </summary>
        internal System.Windows.Controls.Canvas Group;
        internal System.Windows.Shapes.Path Path;
        internal System.Windows.Shapes.Path Path_0;
        internal System.Windows.Shapes.Rectangle Rectangle_1;
        internal System.Windows.Shapes.Path Path_2;
        internal System.Windows.Shapes.Rectangle Rectangle_3;
        internal System.Windows.Shapes.Rectangle Rectangle_4;
        internal System.Windows.Shapes.Rectangle Rectangle_5;
        internal System.Windows.Shapes.Path Path_6;
        internal System.Windows.Shapes.Rectangle Rectangle_7;
        internal System.Windows.Shapes.Rectangle Rectangle_8;
        internal System.Windows.Controls.Canvas Group_9;
        internal System.Windows.Shapes.Rectangle Rectangle_10;
        internal System.Windows.Shapes.Rectangle Rectangle_11;

        /// <summary>
        /// Set before LoadComponent runs, so a repeated InitializeComponent call returns at once
        /// and the resource is never parsed into the same instance twice.
        /// </summary>
        private bool _contentLoaded;

        public MethodIconSMO()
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.Forms;component/Icons/MethodIconSMO.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_0 = ((System.Windows.Shapes.Path)(this.FindName("Path_0")));
            this.Rectangle_1 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_1")));
            this.Path_2 = ((System.Windows.Shapes.Path)(this.FindName("Path_2")));
            this.Rectangle_3 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_3")));
            this.Rectangle_4 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_4")));
            this.Rectangle_5 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_5")));
            this.Path_6 = ((System.Windows.Shapes.Path)(this.FindName("Path_6")));
            this.Rectangle_7 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_7")));
            this.Rectangle_8 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_8")));
            this.Group_9 = ((System.Windows.Controls.Canvas)(this.FindName("Group_9")));
            this.Rectangle_10 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_10")));
            this.Rectangle_11 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_11")));
        }
    }
}
