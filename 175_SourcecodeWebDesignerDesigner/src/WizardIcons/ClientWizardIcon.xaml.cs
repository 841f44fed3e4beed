/*
 * Code-behind for a client wizard icon control defined by its markup.
 */
namespace Sourcecode.WebDesigner.Designer.WizardIcons
{
    using System.Windows.Controls;

    public partial class ClientWizardIcon : UserControl
    {
        public ClientWizardIcon()
        {
            InitializeComponent();
        }
    }
}
