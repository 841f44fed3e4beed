/*
 * Code-behind for the 32-pixel default wizard icon, defined by its markup.
 */
namespace Sourcecode.WebDesigner.Designer.WizardIcons
{
    using System.Windows.Controls;

    public partial class DefaultWizardIcon32 : UserControl
    {
        public DefaultWizardIcon32()
        {
            InitializeComponent();
        }
    }
}
