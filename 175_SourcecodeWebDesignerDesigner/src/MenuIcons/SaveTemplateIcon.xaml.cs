/*
 * Loads a path-based icon from its XAML resource into this user control and exposes every named
 * canvas and path as an internal field for code in the same assembly. InitializeComponent does the
 * loading: the constructor calls it, and later calls do nothing.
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
    /// <summary>
    /// Markup and fields must stay in step. Renaming an element in the XAML without renaming its
    /// field leaves that field null after loading.
    /// </summary>
    public class SaveTemplateIcon : UserControl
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

        internal Canvas Group;

        internal Canvas Group_6;

        internal Path Path_7;

        internal Path Path_8;

        internal Canvas Group_9;

        internal Path Path_10;

        internal Path Path_11;

        internal Path Path_12;

        internal Path Path_13;

        internal Canvas Group_14;

        internal Path Path_15;

        internal Path Path_16;

        internal Path Path_17;

        internal Path Path_18;

        internal Canvas Group_19;

        internal Path Path_20;

        internal Path Path_21;

        internal Path Path_22;

        internal Path Path_23;

        internal Path Path_24;

        internal Path Path_25;

        internal Path Path_26;

        internal Canvas Group_27;

        internal Path Path_28;

        internal Path Path_29;

        internal Path Path_30;

        internal Path Path_31;

        internal Path Path_32;

        internal Path Path_33;

        internal Path Path_34;

        internal Canvas Group_35;

        internal Path Path_36;

        internal Path Path_37;

        internal Path Path_38;

        internal Path Path_39;

        private bool _contentLoaded;

        public SaveTemplateIcon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The relative URI points at the resource inside this assembly. LoadComponent reads it and
        /// applies it to this control before any FindName lookup can succeed.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/MenuIcons/SaveTemplateIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
            this.Path = ((Path)(this.FindName("Path")));
            this.Path_0 = ((Path)(this.FindName("Path_0")));
            this.Path_1 = ((Path)(this.FindName("Path_1")));
            this.Path_2 = ((Path)(this.FindName("Path_2")));
            this.Path_3 = ((Path)(this.FindName("Path_3")));
            this.Path_4 = ((Path)(this.FindName("Path_4")));
            this.Path_5 = ((Path)(this.FindName("Path_5")));
            this.Group = ((Canvas)(this.FindName("Group")));
            this.Group_6 = ((Canvas)(this.FindName("Group_6")));
            this.Path_7 = ((Path)(this.FindName("Path_7")));
            this.Path_8 = ((Path)(this.FindName("Path_8")));
            this.Group_9 = ((Canvas)(this.FindName("Group_9")));
            this.Path_10 = ((Path)(this.FindName("Path_10")));
            this.Path_11 = ((Path)(this.FindName("Path_11")));
            this.Path_12 = ((Path)(this.FindName("Path_12")));
            this.Path_13 = ((Path)(this.FindName("Path_13")));
            this.Group_14 = ((Canvas)(this.FindName("Group_14")));
            this.Path_15 = ((Path)(this.FindName("Path_15")));
            this.Path_16 = ((Path)(this.FindName("Path_16")));
            this.Path_17 = ((Path)(this.FindName("Path_17")));
            this.Path_18 = ((Path)(this.FindName("Path_18")));
            this.Group_19 = ((Canvas)(this.FindName("Group_19")));
            this.Path_20 = ((Path)(this.FindName("Path_20")));
            this.Path_21 = ((Path)(this.FindName("Path_21")));
            this.Path_22 = ((Path)(this.FindName("Path_22")));
            this.Path_23 = ((Path)(this.FindName("Path_23")));
            this.Path_24 = ((Path)(this.FindName("Path_24")));
            this.Path_25 = ((Path)(this.FindName("Path_25")));
            this.Path_26 = ((Path)(this.FindName("Path_26")));
            this.Group_27 = ((Canvas)(this.FindName("Group_27")));
            this.Path_28 = ((Path)(this.FindName("Path_28")));
            this.Path_29 = ((Path)(this.FindName("Path_29")));
            this.Path_30 = ((Path)(this.FindName("Path_30")));
            this.Path_31 = ((Path)(this.FindName("Path_31")));
            this.Path_32 = ((Path)(this.FindName("Path_32")));
            this.Path_33 = ((Path)(this.FindName("Path_33")));
            this.Path_34 = ((Path)(this.FindName("Path_34")));
            this.Group_35 = ((Canvas)(this.FindName("Group_35")));
            this.Path_36 = ((Path)(this.FindName("Path_36")));
            this.Path_37 = ((Path)(this.FindName("Path_37")));
            this.Path_38 = ((Path)(this.FindName("Path_38")));
            this.Path_39 = ((Path)(this.FindName("Path_39")));
        }
    }
}
