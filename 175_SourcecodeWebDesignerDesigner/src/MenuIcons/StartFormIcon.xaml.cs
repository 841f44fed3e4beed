/*
 * Builds an icon of canvases, paths and rectangles from its XAML resource. The constructor loads
 * the markup once and then stores each named element in the field of the same name.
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
    public class StartFormIcon : UserControl
    {
        internal Grid LayoutRoot;

        internal Canvas Layer_1;

        internal Canvas Group;

        internal Path Path;

        internal Path Path_0;

        internal Path Path_1;

        internal Rectangle Rectangle;

        internal Path Path_2;

        internal Path Path_3;

        internal Path Path_4;

        internal Rectangle Rectangle_5;

        internal Rectangle Rectangle_6;

        internal Canvas Group_7;

        internal Rectangle Rectangle_8;

        internal Rectangle Rectangle_9;

        internal Rectangle Rectangle_10;

        private bool _contentLoaded;

        public StartFormIcon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Lookups run after LoadComponent because FindName only sees names registered by that
        /// load; until then every field is null.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/MenuIcons/StartFormIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
            this.Group = ((Canvas)(this.FindName("Group")));
            this.Path = ((Path)(this.FindName("Path")));
            this.Path_0 = ((Path)(this.FindName("Path_0")));
            this.Path_1 = ((Path)(this.FindName("Path_1")));
            this.Rectangle = ((Rectangle)(this.FindName("Rectangle")));
            this.Path_2 = ((Path)(this.FindName("Path_2")));
            this.Path_3 = ((Path)(this.FindName("Path_3")));
            this.Path_4 = ((Path)(this.FindName("Path_4")));
            this.Rectangle_5 = ((Rectangle)(this.FindName("Rectangle_5")));
            this.Rectangle_6 = ((Rectangle)(this.FindName("Rectangle_6")));
            this.Group_7 = ((Canvas)(this.FindName("Group_7")));
            this.Rectangle_8 = ((Rectangle)(this.FindName("Rectangle_8")));
            this.Rectangle_9 = ((Rectangle)(this.FindName("Rectangle_9")));
            this.Rectangle_10 = ((Rectangle)(this.FindName("Rectangle_10")));
        }
    }
}
