/*
 * Draws an icon from its XAML resource and holds its paths, canvases, one rectangle and two
 * ellipses as fields filled by name. Construction triggers the single load, and the guard flag
 * keeps any later InitializeComponent call from loading again.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

#endregion

namespace Sourcecode.WebDesigner.Designer.MenuIcons
{
    public class StartOutcomesIcon : UserControl
    {
        internal Grid LayoutRoot;

        internal Canvas Layer_1;

        internal Path Path;

        internal Path Path_0;

        internal Path Path_1;

        internal Path Path_2;

        internal Path Path_3;

        internal Path Path_4;

        internal Path Path_5;

        internal Path Path_6;

        internal Path Path_7;

        internal Path Path_8;

        internal Path Path_9;

        internal Path Path_10;

        internal Path Path_11;

        internal Canvas Group;

        internal Rectangle Rectangle;

        internal Path Path_12;

        internal Path Path_13;

        internal Path Path_14;

        internal Canvas Group_15;

        internal Canvas Group_16;

        internal Ellipse Ellipse;

        internal Ellipse Ellipse_17;

        internal Path Path_18;

        internal Path Path_19;

        internal Path Path_20;

        internal Path Path_21;

        internal Path Path_22;

        private bool _contentLoaded;

        public StartOutcomesIcon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A name listed here but absent from the markup yields null rather than an error. A
        /// missing shape therefore shows up only when that field is used.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/MenuIcons/StartOutcomesIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
            this.Path = ((Path)(this.FindName("Path")));
            this.Path_0 = ((Path)(this.FindName("Path_0")));
            this.Path_1 = ((Path)(this.FindName("Path_1")));
            this.Path_2 = ((Path)(this.FindName("Path_2")));
            this.Path_3 = ((Path)(this.FindName("Path_3")));
            this.Path_4 = ((Path)(this.FindName("Path_4")));
            this.Path_5 = ((Path)(this.FindName("Path_5")));
            this.Path_6 = ((Path)(this.FindName("Path_6")));
            this.Path_7 = ((Path)(this.FindName("Path_7")));
            this.Path_8 = ((Path)(this.FindName("Path_8")));
            this.Path_9 = ((Path)(this.FindName("Path_9")));
            this.Path_10 = ((Path)(this.FindName("Path_10")));
            this.Path_11 = ((Path)(this.FindName("Path_11")));
            this.Group = ((Canvas)(this.FindName("Group")));
            this.Rectangle = ((Rectangle)(this.FindName("Rectangle")));
            this.Path_12 = ((Path)(this.FindName("Path_12")));
            this.Path_13 = ((Path)(this.FindName("Path_13")));
            this.Path_14 = ((Path)(this.FindName("Path_14")));
            this.Group_15 = ((Canvas)(this.FindName("Group_15")));
            this.Group_16 = ((Canvas)(this.FindName("Group_16")));
            this.Ellipse = ((Ellipse)(this.FindName("Ellipse")));
            this.Ellipse_17 = ((Ellipse)(this.FindName("Ellipse_17")));
            this.Path_18 = ((Path)(this.FindName("Path_18")));
            this.Path_19 = ((Path)(this.FindName("Path_19")));
            this.Path_20 = ((Path)(this.FindName("Path_20")));
            this.Path_21 = ((Path)(this.FindName("Path_21")));
            this.Path_22 = ((Path)(this.FindName("Path_22")));
        }
    }
}
