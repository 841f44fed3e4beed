/*
 * Draws the load-template icon as a user control made of many canvases, paths and rectangles
 * declared in XAML markup. Construction runs InitializeComponent, which loads the markup once into
 * this instance and then assigns every internal field from FindName, using a name identical to the
 * field's. Renaming an element in the markup without changing its string here leaves the field
 * null, because FindName returns null for an unknown name and the cast passes null through.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons
{
    public class LoadTemplateIcon : UserControl
    {
        internal Grid LayoutRoot;
        internal Canvas Layer_1;
        /// <summary>
        /// Shares its name with its type; the casts below still mean the Shapes type, because a
        /// cast target is looked up only as a type.
        /// </summary>
        internal Path Path;
        internal Path Path_0;
        internal Path Path_1;
        internal Path Path_2;
        internal Path Path_3;
        internal Path Path_4;
        internal Canvas Group;
        internal Path Path_5;
        internal Path Path_6;
        internal Path Path_7;
        internal Path Path_8;
        internal Path Path_9;
        internal Path Path_10;
        internal Canvas Group_11;
        internal Path Path_12;
        internal Path Path_13;
        internal Path Path_14;
        internal Path Path_15;
        internal Path Path_16;
        internal Canvas Group_17;
        internal Path Path_18;
        internal Canvas Group_19;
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
        internal Path Path_30;
        internal Path Path_31;
        internal Path Path_32;
        internal Canvas Group_33;
        internal Path Path_34;
        internal Path Path_35;
        internal Path Path_36;
        internal Path Path_37;
        internal Canvas Group_38;
        internal Path Path_39;
        internal Path Path_40;
        internal Path Path_41;
        internal Canvas Group_42;
        internal Path Path_43;
        internal Path Path_44;
        internal Path Path_45;
        internal Rectangle Rectangle;
        internal Path Path_46;
        internal Canvas Group_47;
        internal Path Path_48;
        internal Path Path_49;
        internal Rectangle Rectangle_50;
        internal Rectangle Rectangle_51;
        internal Path Path_52;
        /// <summary>
        /// Guards InitializeComponent so the markup loads at most once per instance.
        /// </summary>
        private bool _contentLoaded;

        public LoadTemplateIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Client/Icons/LoadTemplateI" +
                    "con.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
            this.Path = ((Path)(this.FindName("Path")));
            this.Path_0 = ((Path)(this.FindName("Path_0")));
            this.Path_1 = ((Path)(this.FindName("Path_1")));
            this.Path_2 = ((Path)(this.FindName("Path_2")));
            this.Path_3 = ((Path)(this.FindName("Path_3")));
            this.Path_4 = ((Path)(this.FindName("Path_4")));
            this.Group = ((Canvas)(this.FindName("Group")));
            this.Path_5 = ((Path)(this.FindName("Path_5")));
            this.Path_6 = ((Path)(this.FindName("Path_6")));
            this.Path_7 = ((Path)(this.FindName("Path_7")));
            this.Path_8 = ((Path)(this.FindName("Path_8")));
            this.Path_9 = ((Path)(this.FindName("Path_9")));
            this.Path_10 = ((Path)(this.FindName("Path_10")));
            this.Group_11 = ((Canvas)(this.FindName("Group_11")));
            this.Path_12 = ((Path)(this.FindName("Path_12")));
            this.Path_13 = ((Path)(this.FindName("Path_13")));
            this.Path_14 = ((Path)(this.FindName("Path_14")));
            this.Path_15 = ((Path)(this.FindName("Path_15")));
            this.Path_16 = ((Path)(this.FindName("Path_16")));
            this.Group_17 = ((Canvas)(this.FindName("Group_17")));
            this.Path_18 = ((Path)(this.FindName("Path_18")));
            this.Group_19 = ((Canvas)(this.FindName("Group_19")));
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
            this.Path_30 = ((Path)(this.FindName("Path_30")));
            this.Path_31 = ((Path)(this.FindName("Path_31")));
            this.Path_32 = ((Path)(this.FindName("Path_32")));
            this.Group_33 = ((Canvas)(this.FindName("Group_33")));
            this.Path_34 = ((Path)(this.FindName("Path_34")));
            this.Path_35 = ((Path)(this.FindName("Path_35")));
            this.Path_36 = ((Path)(this.FindName("Path_36")));
            this.Path_37 = ((Path)(this.FindName("Path_37")));
            this.Group_38 = ((Canvas)(this.FindName("Group_38")));
            this.Path_39 = ((Path)(this.FindName("Path_39")));
            this.Path_40 = ((Path)(this.FindName("Path_40")));
            this.Path_41 = ((Path)(this.FindName("Path_41")));
            this.Group_42 = ((Canvas)(this.FindName("Group_42")));
            this.Path_43 = ((Path)(this.FindName("Path_43")));
            this.Path_44 = ((Path)(this.FindName("Path_44")));
            this.Path_45 = ((Path)(this.FindName("Path_45")));
            this.Rectangle = ((Rectangle)(this.FindName("Rectangle")));
            this.Path_46 = ((Path)(this.FindName("Path_46")));
            this.Group_47 = ((Canvas)(this.FindName("Group_47")));
            this.Path_48 = ((Path)(this.FindName("Path_48")));
            this.Path_49 = ((Path)(this.FindName("Path_49")));
            this.Rectangle_50 = ((Rectangle)(this.FindName("Rectangle_50")));
            this.Rectangle_51 = ((Rectangle)(this.FindName("Rectangle_51")));
            this.Path_52 = ((Path)(this.FindName("Path_52")));
        }
    }
}
