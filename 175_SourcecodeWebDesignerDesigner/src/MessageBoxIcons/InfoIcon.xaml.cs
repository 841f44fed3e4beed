/*
 * Code-behind for an information icon control whose visuals load from its markup.
 */
namespace Sourcecode.WebDesigner.Designer.MessageBoxIcons
{
    using System.Windows.Controls;

    public partial class InfoIcon : UserControl
    {
        public InfoIcon()
        {
            InitializeComponent();
        }
    }
}
