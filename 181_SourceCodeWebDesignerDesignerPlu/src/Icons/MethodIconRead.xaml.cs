/*
 * Builds a vector icon control by loading a XAML resource into itself and then keeping references
 * to its named Grid, Canvas, Path and Rectangle elements in internal fields. The constructor does
 * the loading, so each field already holds whatever FindName returned for its name when
 * construction ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Icons
{
    public class MethodIconRead : UserControl
    {
        /// <summary>
        /// Every field below is set only by InitializeComponent from the element of the same name.
        /// A name missing from the resource leaves its field null, and an element of another type
        /// makes the cast throw.
        /// </summary>
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Canvas Layer_1;
        internal System.Windows.Shapes.Path Path;
        internal System.Windows.Shapes.Path Path_0;
        internal System.Windows.Shapes.Rectangle Rectangle;
        internal System.Windows.Shapes.Path Path_1;
        internal System.Windows.Shapes.Rectangle Rectangle_2;
        internal System.Windows.Shapes.Rectangle Rectangle_3;
        internal System.Windows.Shapes.Rectangle Rectangle_4;
        internal System.Windows.Shapes.Path Path_5;
        internal System.Windows.Shapes.Path Path_6;
        internal System.Windows.Shapes.Path Path_7;
        internal System.Windows.Shapes.Path Path_8;
        internal System.Windows.Shapes.Path Path_9;
        internal System.Windows.Shapes.Path Path_10;
        internal System.Windows.Shapes.Path Path_11;
        internal System.Windows.Shapes.Rectangle Rectangle_12;

        private bool _contentLoaded;

        public MethodIconRead()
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.Forms;component/Icons/MethodIconRead.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_0 = ((System.Windows.Shapes.Path)(this.FindName("Path_0")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Path_1 = ((System.Windows.Shapes.Path)(this.FindName("Path_1")));
            this.Rectangle_2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_2")));
            this.Rectangle_3 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_3")));
            this.Rectangle_4 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_4")));
            this.Path_5 = ((System.Windows.Shapes.Path)(this.FindName("Path_5")));
            this.Path_6 = ((System.Windows.Shapes.Path)(this.FindName("Path_6")));
            this.Path_7 = ((System.Windows.Shapes.Path)(this.FindName("Path_7")));
            this.Path_8 = ((System.Windows.Shapes.Path)(this.FindName("Path_8")));
            this.Path_9 = ((System.Windows.Shapes.Path)(this.FindName("Path_9")));
            this.Path_10 = ((System.Windows.Shapes.Path)(this.FindName("Path_10")));
            this.Path_11 = ((System.Windows.Shapes.Path)(this.FindName("Path_11")));
            this.Rectangle_12 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_12")));
        }
    }
}
