/*
 * Code-behind for the 16-pixel default wizard icon, defined by its markup.
 */
namespace Sourcecode.WebDesigner.Designer.WizardIcons
{
    using System.Windows.Controls;

    public partial class DefaultWizardIcon16 : UserControl
    {
        public DefaultWizardIcon16()
        {
            InitializeComponent();
        }
    }
}
