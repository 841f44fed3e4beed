/*
 * Draws an icon from a XAML resource made of canvases, paths, rectangles and ellipses, and keeps a
 * field for each named part. Construction calls InitializeComponent, which loads the markup into
 * this instance and then resolves the fields by name in a single pass.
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
    public class ProcessRightsIcon : UserControl
    {
        internal Grid LayoutRoot;

        internal Canvas Layer_1;

        internal Canvas Group;

        internal Path Path;

        internal Path Path_0;

        internal Path Path_1;

        internal Canvas Group_2;

        internal Path Path_3;

        internal Path Path_4;

        internal Path Path_5;

        internal Path Path_6;

        internal Canvas Group_7;

        internal Path Path_8;

        internal Path Path_9;

        internal Path Path_10;

        internal Path Path_11;

        internal Canvas Group_12;

        internal Path Path_13;

        internal Path Path_14;

        internal Path Path_15;

        internal Path Path_16;

        internal Canvas Group_17;

        internal Canvas Group_18;

        internal Path Path_19;

        internal Path Path_20;

        internal Path Path_21;

        internal Path Path_22;

        internal Path Path_23;

        internal Path Path_24;

        internal Path Path_25;

        internal Path Path_26;

        internal Path Path_27;

        internal Path Path_28;

        internal Path Path_29;

        internal Rectangle Rectangle;

        internal Rectangle Rectangle_30;

        internal Rectangle Rectangle_31;

        internal Ellipse Ellipse;

        internal Ellipse Ellipse_32;

        internal Ellipse Ellipse_33;

        internal Path Path_34;

        internal Path Path_35;

        internal Path Path_36;

        /// <summary>
        /// Stays true after the first load attempt. It is set before LoadComponent runs, so a call
        /// that throws partway is not retried by a later call.
        /// </summary>
        private bool _contentLoaded;

        public ProcessRightsIcon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each cast follows the element's type in the markup. Changing a Rectangle to a Path there
        /// without changing the field type here makes the cast throw.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/MenuIcons/ProcessRightsIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
            this.Group = ((Canvas)(this.FindName("Group")));
            this.Path = ((Path)(this.FindName("Path")));
            this.Path_0 = ((Path)(this.FindName("Path_0")));
            this.Path_1 = ((Path)(this.FindName("Path_1")));
            this.Group_2 = ((Canvas)(this.FindName("Group_2")));
            this.Path_3 = ((Path)(this.FindName("Path_3")));
            this.Path_4 = ((Path)(this.FindName("Path_4")));
            this.Path_5 = ((Path)(this.FindName("Path_5")));
            this.Path_6 = ((Path)(this.FindName("Path_6")));
            this.Group_7 = ((Canvas)(this.FindName("Group_7")));
            this.Path_8 = ((Path)(this.FindName("Path_8")));
            this.Path_9 = ((Path)(this.FindName("Path_9")));
            this.Path_10 = ((Path)(this.FindName("Path_10")));
            this.Path_11 = ((Path)(this.FindName("Path_11")));
            this.Group_12 = ((Canvas)(this.FindName("Group_12")));
            this.Path_13 = ((Path)(this.FindName("Path_13")));
            this.Path_14 = ((Path)(this.FindName("Path_14")));
            this.Path_15 = ((Path)(this.FindName("Path_15")));
            this.Path_16 = ((Path)(this.FindName("Path_16")));
            this.Group_17 = ((Canvas)(this.FindName("Group_17")));
            this.Group_18 = ((Canvas)(this.FindName("Group_18")));
            this.Path_19 = ((Path)(this.FindName("Path_19")));
            this.Path_20 = ((Path)(this.FindName("Path_20")));
            this.Path_21 = ((Path)(this.FindName("Path_21")));
            this.Path_22 = ((Path)(this.FindName("Path_22")));
            this.Path_23 = ((Path)(this.FindName("Path_23")));
            this.Path_24 = ((Path)(this.FindName("Path_24")));
            this.Path_25 = ((Path)(this.FindName("Path_25")));
            this.Path_26 = ((Path)(this.FindName("Path_26")));
            this.Path_27 = ((Path)(this.FindName("Path_27")));
            this.Path_28 = ((Path)(this.FindName("Path_28")));
            this.Path_29 = ((Path)(this.FindName("Path_29")));
            this.Rectangle = ((Rectangle)(this.FindName("Rectangle")));
            this.Rectangle_30 = ((Rectangle)(this.FindName("Rectangle_30")));
            this.Rectangle_31 = ((Rectangle)(this.FindName("Rectangle_31")));
            this.Ellipse = ((Ellipse)(this.FindName("Ellipse")));
            this.Ellipse_32 = ((Ellipse)(this.FindName("Ellipse_32")));
            this.Ellipse_33 = ((Ellipse)(this.FindName("Ellipse_33")));
            this.Path_34 = ((Path)(this.FindName("Path_34")));
            this.Path_35 = ((Path)(this.FindName("Path_35")));
            this.Path_36 = ((Path)(this.FindName("Path_36")));
        }
    }
}
