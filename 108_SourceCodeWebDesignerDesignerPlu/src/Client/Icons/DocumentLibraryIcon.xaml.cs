/*
 * A user control whose constructor only calls InitializeComponent, so all that it displays is
 * declared in its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons
{
    public partial class DocumentLibraryIcon : UserControl
    {
        public DocumentLibraryIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
