/*
 * A user control whose constructor only calls InitializeComponent, leaving every visual detail to
 * its matching XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons
{
    public partial class ClearIcon : UserControl
    {
        public ClearIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
