using System.Windows.Controls;

namespace SourceCode.Workflow.VisualDesigners.WizardHost
{
    /// <summary>
    /// Button hosted inside a <see cref="WizardButtonCanvas"/>.
    /// </summary>
    public class SpecialWizardButton : Button
    {
        /// <summary>
        /// Adds no behaviour of its own beyond Button's.
        /// </summary>
        public SpecialWizardButton()
        {
        }
    }
}
