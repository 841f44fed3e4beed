/*
 * Draws a file icon as a user control built from compiled XAML markup. The constructor calls
 * InitializeComponent, which loads the markup into this instance with Application.LoadComponent
 * and then fills each internal field by looking up the element of the same name with FindName.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons
{
    public class FileIcon : UserControl
    {
        internal Grid LayoutRoot;
        internal Canvas File_2_design;
        internal Canvas Layer_1;
        internal Path Path;
        internal Rectangle Rectangle;
        internal Canvas Group;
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
        internal Canvas Group_12;
        internal Path Path_13;
        internal Path Path_14;
        internal Path Path_15;
        /// <summary>
        /// Set before loading, so a second InitializeComponent call returns at once rather than
        /// loading the markup again.
        /// </summary>
        private bool _contentLoaded;

        public FileIcon()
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
            Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Client/Icons/FileIcon.xaml.x" +
                    "aml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.File_2_design = ((Canvas)(this.FindName("File_2_design")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
            this.Path = ((Path)(this.FindName("Path")));
            this.Rectangle = ((Rectangle)(this.FindName("Rectangle")));
            this.Group = ((Canvas)(this.FindName("Group")));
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
            this.Group_12 = ((Canvas)(this.FindName("Group_12")));
            this.Path_13 = ((Path)(this.FindName("Path_13")));
            this.Path_14 = ((Path)(this.FindName("Path_14")));
            this.Path_15 = ((Path)(this.FindName("Path_15")));
        }
    }
}
