/*
 * Italic icon control that loads its XAML markup on construction and binds the LayoutRoot grid and
 * the Layer_1 canvas found by name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons
{
    public class ItalicIcon : UserControl
    {
        internal Grid LayoutRoot;
        internal Canvas Layer_1;
        private bool _contentLoaded;

        public ItalicIcon()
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
            Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Client/Icons/ItalicIcon.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Layer_1 = ((Canvas)(this.FindName("Layer_1")));
        }
    }
}
