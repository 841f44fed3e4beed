/*
 * A user control whose constructor only calls InitializeComponent, so all of its visuals come from
 * the matching XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Client.Icons
{
    public partial class AlignFullIcon : UserControl
    {
        public AlignFullIcon()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
