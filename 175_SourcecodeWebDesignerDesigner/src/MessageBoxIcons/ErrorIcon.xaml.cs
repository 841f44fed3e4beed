/*
 * Code-behind for an error icon control whose visuals load from its markup.
 */
namespace Sourcecode.WebDesigner.Designer.MessageBoxIcons
{
    using System.Windows.Controls;

    public partial class ErrorIcon : UserControl
    {
        public ErrorIcon()
        {
            InitializeComponent();
        }
    }
}
