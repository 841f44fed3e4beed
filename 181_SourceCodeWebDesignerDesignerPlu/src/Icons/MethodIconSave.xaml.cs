/*
 * Supplies an icon control whose visuals come from a XAML resource. Loading happens once in
 * InitializeComponent, which is called from the constructor, and the named elements are then
 * looked up one by one into internal fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Icons
{
    public class MethodIconSave : UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Canvas Layer_1;
        /// <summary>
        /// FindName gives back an object, and the cast to Canvas throws InvalidCastException if the
        /// element named Group has another type. If no element has that name, the field stays null.
        /// </summary>
        internal System.Windows.Controls.Canvas Group;
        internal System.Windows.Shapes.Path Path;
        internal System.Windows.Shapes.Path Path_0;
        internal System.Windows.Shapes.Path Path_1;
        internal System.Windows.Shapes.Rectangle Rectangle;
        internal System.Windows.Shapes.Rectangle Rectangle_2;
        internal System.Windows.Shapes.Path Path_3;
        internal System.Windows.Shapes.Rectangle Rectangle_4;
        internal System.Windows.Shapes.Rectangle Rectangle_5;
        internal System.Windows.Shapes.Path Path_6;
        internal System.Windows.Shapes.Path Path_7;
        internal System.Windows.Shapes.Path Path_8;
        internal System.Windows.Shapes.Path Path_9;
        internal System.Windows.Shapes.Path Path_10;
        internal System.Windows.Shapes.Rectangle Rectangle_11;
        internal System.Windows.Shapes.Path Path_12;
        internal System.Windows.Shapes.Rectangle Rectangle_13;
        internal System.Windows.Shapes.Rectangle Rectangle_14;

        private bool _contentLoaded;

        /// <summary>
        /// The resource is loaded right away, so every field below is already looked up by the time
        /// the constructor returns.
        /// </summary>
        public MethodIconSave()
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.Forms;component/Icons/MethodIconSave.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_0 = ((System.Windows.Shapes.Path)(this.FindName("Path_0")));
            this.Path_1 = ((System.Windows.Shapes.Path)(this.FindName("Path_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Rectangle_2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_2")));
            this.Path_3 = ((System.Windows.Shapes.Path)(this.FindName("Path_3")));
            this.Rectangle_4 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_4")));
            this.Rectangle_5 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_5")));
            this.Path_6 = ((System.Windows.Shapes.Path)(this.FindName("Path_6")));
            this.Path_7 = ((System.Windows.Shapes.Path)(this.FindName("Path_7")));
            this.Path_8 = ((System.Windows.Shapes.Path)(this.FindName("Path_8")));
            this.Path_9 = ((System.Windows.Shapes.Path)(this.FindName("Path_9")));
            this.Path_10 = ((System.Windows.Shapes.Path)(this.FindName("Path_10")));
            this.Rectangle_11 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_11")));
            this.Path_12 = ((System.Windows.Shapes.Path)(this.FindName("Path_12")));
            this.Rectangle_13 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_13")));
            this.Rectangle_14 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_14")));
        }
    }
}
