/*
 * Turns a XAML resource into a drawn icon and keeps references to its named shapes. Construction
 * loads the markup and then fills each field by name.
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
    public class HelpIcon : UserControl
    {
        internal Grid LayoutRoot;

        internal Canvas Layer_1;

        internal Ellipse Ellipse;

        internal Path Path;

        internal Path Path_0;

        internal Path Path_1;

        internal Path Path_2;

        internal Path Path_3;

        internal Path Path_4;

        internal Path Path_5;

        internal Path Path_6;

        /// <summary>
        /// Set before loading, so a repeat InitializeComponent call returns at once instead of
        /// parsing the markup into this control again.
        /// </summary>
        private bool _contentLoaded;

        public HelpIcon()
        {
            this.InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/MenuIcons/HelpIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
            this.Ellipse = ((Ellipse)(this.FindName("Ellipse")));
            this.Path = ((Path)(this.FindName("Path")));
            this.Path_0 = ((Path)(this.FindName("Path_0")));
            this.Path_1 = ((Path)(this.FindName("Path_1")));
            this.Path_2 = ((Path)(this.FindName("Path_2")));
            this.Path_3 = ((Path)(this.FindName("Path_3")));
            this.Path_4 = ((Path)(this.FindName("Path_4")));
            this.Path_5 = ((Path)(this.FindName("Path_5")));
            this.Path_6 = ((Path)(this.FindName("Path_6")));
        }
    }
}
