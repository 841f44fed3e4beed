/*
 * A user control whose constructor only calls InitializeComponent, so its whole appearance comes
 * from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons
{
    public partial class BoldIcon : UserControl
    {
        public BoldIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
