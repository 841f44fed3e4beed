/*
 * Renders an icon made of canvases and paths, loaded from a XAML resource into this control. The
 * constructor runs InitializeComponent, which parses the markup once and then looks up every named
 * element. The fields are therefore set only after construction finishes. The numbered field names
 * match the element names in the markup one for one.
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
    public class OpenProcessLibraryIcon : UserControl
    {
        internal Grid LayoutRoot;

        internal Canvas Layer_1;

        internal Canvas Group;

        internal Path Path;

        internal Path Path_0;

        internal Canvas Group_1;

        internal Path Path_2;

        internal Path Path_3;

        internal Path Path_4;

        internal Path Path_5;

        internal Path Path_6;

        internal Path Path_7;

        internal Path Path_8;

        internal Path Path_9;

        internal Path Path_10;

        internal Canvas Group_11;

        internal Canvas Group_12;

        internal Path Path_13;

        internal Path Path_14;

        internal Path Path_15;

        internal Path Path_16;

        internal Path Path_17;

        internal Path Path_18;

        internal Path Path_19;

        internal Path Path_20;

        internal Canvas Group_21;

        internal Canvas Group_22;

        internal Path Path_23;

        internal Path Path_24;

        internal Path Path_25;

        internal Canvas Group_26;

        internal Path Path_27;

        internal Path Path_28;

        internal Path Path_29;

        internal Path Path_30;

        internal Canvas Group_31;

        internal Path Path_32;

        internal Path Path_33;

        internal Path Path_34;

        internal Path Path_35;

        internal Canvas Group_36;

        internal Path Path_37;

        internal Path Path_38;

        internal Path Path_39;

        internal Path Path_40;

        private bool _contentLoaded;

        public OpenProcessLibraryIcon()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each field is filled by FindName using the same string as its own name. An element
        /// missing from the markup leaves its field null, and an element of another type makes the
        /// cast throw InvalidCastException. The flag is set before loading, so a second call
        /// returns at once.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/MenuIcons/OpenProcessLibraryIcon.xaml" +
                        "", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
            this.Group = ((Canvas)(this.FindName("Group")));
            this.Path = ((Path)(this.FindName("Path")));
            this.Path_0 = ((Path)(this.FindName("Path_0")));
            this.Group_1 = ((Canvas)(this.FindName("Group_1")));
            this.Path_2 = ((Path)(this.FindName("Path_2")));
            this.Path_3 = ((Path)(this.FindName("Path_3")));
            this.Path_4 = ((Path)(this.FindName("Path_4")));
            this.Path_5 = ((Path)(this.FindName("Path_5")));
            this.Path_6 = ((Path)(this.FindName("Path_6")));
            this.Path_7 = ((Path)(this.FindName("Path_7")));
            this.Path_8 = ((Path)(this.FindName("Path_8")));
            this.Path_9 = ((Path)(this.FindName("Path_9")));
            this.Path_10 = ((Path)(this.FindName("Path_10")));
            this.Group_11 = ((Canvas)(this.FindName("Group_11")));
            this.Group_12 = ((Canvas)(this.FindName("Group_12")));
            this.Path_13 = ((Path)(this.FindName("Path_13")));
            this.Path_14 = ((Path)(this.FindName("Path_14")));
            this.Path_15 = ((Path)(this.FindName("Path_15")));
            this.Path_16 = ((Path)(this.FindName("Path_16")));
            this.Path_17 = ((Path)(this.FindName("Path_17")));
            this.Path_18 = ((Path)(this.FindName("Path_18")));
            this.Path_19 = ((Path)(this.FindName("Path_19")));
            this.Path_20 = ((Path)(this.FindName("Path_20")));
            this.Group_21 = ((Canvas)(this.FindName("Group_21")));
            this.Group_22 = ((Canvas)(this.FindName("Group_22")));
            this.Path_23 = ((Path)(this.FindName("Path_23")));
            this.Path_24 = ((Path)(this.FindName("Path_24")));
            this.Path_25 = ((Path)(this.FindName("Path_25")));
            this.Group_26 = ((Canvas)(this.FindName("Group_26")));
            this.Path_27 = ((Path)(this.FindName("Path_27")));
            this.Path_28 = ((Path)(this.FindName("Path_28")));
            this.Path_29 = ((Path)(this.FindName("Path_29")));
            this.Path_30 = ((Path)(this.FindName("Path_30")));
            this.Group_31 = ((Canvas)(this.FindName("Group_31")));
            this.Path_32 = ((Path)(this.FindName("Path_32")));
            this.Path_33 = ((Path)(this.FindName("Path_33")));
            this.Path_34 = ((Path)(this.FindName("Path_34")));
            this.Path_35 = ((Path)(this.FindName("Path_35")));
            this.Group_36 = ((Canvas)(this.FindName("Group_36")));
            this.Path_37 = ((Path)(this.FindName("Path_37")));
            this.Path_38 = ((Path)(this.FindName("Path_38")));
            this.Path_39 = ((Path)(this.FindName("Path_39")));
            this.Path_40 = ((Path)(this.FindName("Path_40")));
        }
    }
}
