/*
 * Defines the FormIcon control, whose InitializeComponent loads the resource at
 * Icons/PageIcon.xaml into itself and then fills its Grid, Canvas, Path and Rectangle fields by
 * element name. The class name and the resource name differ, so searching for one will not turn up
 * the other.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Icons
{
    public class FormIcon : UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Canvas Layer_1;
        internal System.Windows.Controls.Canvas Group;
        internal System.Windows.Controls.Canvas Group_0;
        internal System.Windows.Shapes.Path Path;
        internal System.Windows.Shapes.Path Path_1;
        internal System.Windows.Shapes.Path Path_2;
        internal System.Windows.Shapes.Rectangle Rectangle;
        internal System.Windows.Shapes.Path Path_3;
        internal System.Windows.Shapes.Rectangle Rectangle_4;
        internal System.Windows.Shapes.Rectangle Rectangle_5;
        internal System.Windows.Shapes.Rectangle Rectangle_6;
        internal System.Windows.Shapes.Rectangle Rectangle_7;
        internal System.Windows.Shapes.Rectangle Rectangle_8;
        internal System.Windows.Shapes.Rectangle Rectangle_9;
        internal System.Windows.Shapes.Rectangle Rectangle_10;
        internal System.Windows.Shapes.Rectangle Rectangle_11;

        /// <summary>
        /// Marks that the resource has been loaded. It is set before loading starts, so a second
        /// InitializeComponent call does nothing.
        /// </summary>
        private bool _contentLoaded;

        public FormIcon()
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.Forms;component/Icons/PageIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Group_0 = ((System.Windows.Controls.Canvas)(this.FindName("Group_0")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_1 = ((System.Windows.Shapes.Path)(this.FindName("Path_1")));
            this.Path_2 = ((System.Windows.Shapes.Path)(this.FindName("Path_2")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Path_3 = ((System.Windows.Shapes.Path)(this.FindName("Path_3")));
            this.Rectangle_4 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_4")));
            this.Rectangle_5 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_5")));
            this.Rectangle_6 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_6")));
            this.Rectangle_7 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_7")));
            this.Rectangle_8 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_8")));
            this.Rectangle_9 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_9")));
            this.Rectangle_10 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_10")));
            this.Rectangle_11 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_11")));
            
        }
    }
}
