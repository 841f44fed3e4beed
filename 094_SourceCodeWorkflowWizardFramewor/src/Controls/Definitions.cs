/*
 * Delegate type that receives the Crumb picked from a dropdown.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    public delegate void OnDropdownItemSelectedDelegate(Crumb selectedItem);
}
