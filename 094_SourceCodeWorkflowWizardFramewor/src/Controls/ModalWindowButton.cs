/*
 * Modal window result, where default(ModalWindowButton) is Cancel because Cancel is zero.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    public enum ModalWindowButton
    {
        Ok = 1,
        Cancel = 0
    }
}
