/*
 * Builds an icon control by loading its markup into this instance and caching its named elements
 * as internal fields. All the work happens in InitializeComponent, which the constructor calls and
 * which a guard flag keeps from running its body twice.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Icons
{
    public class ViewIconList : UserControl
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Canvas Layer_1;
        internal System.Windows.Controls.Canvas Group;
        internal System.Windows.Shapes.Path Path;
        internal System.Windows.Shapes.Path Path_0;
        internal System.Windows.Shapes.Path Path_1;
        internal System.Windows.Shapes.Rectangle Rectangle;
        internal System.Windows.Shapes.Path Path_2;
        internal System.Windows.Controls.Canvas Group_3;
        internal System.Windows.Shapes.Path Path_4;
        internal System.Windows.Shapes.Rectangle Rectangle_5;
        internal System.Windows.Shapes.Path Path_6;
        internal System.Windows.Controls.Canvas Group_7;
        internal System.Windows.Shapes.Path Path_8;
        internal System.Windows.Shapes.Path Path_9;
        internal System.Windows.Shapes.Rectangle Rectangle_10;
        internal System.Windows.Shapes.Rectangle Rectangle_11;
        internal System.Windows.Shapes.Rectangle Rectangle_12;
        internal System.Windows.Shapes.Rectangle Rectangle_13;
        internal System.Windows.Shapes.Rectangle Rectangle_14;
        internal System.Windows.Shapes.Rectangle Rectangle_15;
        internal System.Windows.Shapes.Rectangle Rectangle_16;

        /// <summary>
        /// Set just before LoadComponent, so the flag is already true even if loading throws. Later
        /// calls then skip the load instead of retrying it.
        /// </summary>
        private bool _contentLoaded;

        public ViewIconList()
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.Forms;component/Icons/ViewIconList.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((System.Windows.Controls.Canvas)(this.FindName("Layer_1")));
            this.Group = ((System.Windows.Controls.Canvas)(this.FindName("Group")));
            this.Path = ((System.Windows.Shapes.Path)(this.FindName("Path")));
            this.Path_0 = ((System.Windows.Shapes.Path)(this.FindName("Path_0")));
            this.Path_1 = ((System.Windows.Shapes.Path)(this.FindName("Path_1")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Path_2 = ((System.Windows.Shapes.Path)(this.FindName("Path_2")));
            this.Group_3 = ((System.Windows.Controls.Canvas)(this.FindName("Group_3")));
            this.Path_4 = ((System.Windows.Shapes.Path)(this.FindName("Path_4")));
            this.Rectangle_5 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_5")));
            this.Path_6 = ((System.Windows.Shapes.Path)(this.FindName("Path_6")));
            this.Group_7 = ((System.Windows.Controls.Canvas)(this.FindName("Group_7")));
            this.Path_8 = ((System.Windows.Shapes.Path)(this.FindName("Path_8")));
            this.Path_9 = ((System.Windows.Shapes.Path)(this.FindName("Path_9")));
            this.Rectangle_10 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_10")));
            this.Rectangle_11 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_11")));
            this.Rectangle_12 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_12")));
            this.Rectangle_13 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_13")));
            this.Rectangle_14 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_14")));
            this.Rectangle_15 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_15")));
            this.Rectangle_16 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_16")));
        }
    }
}
