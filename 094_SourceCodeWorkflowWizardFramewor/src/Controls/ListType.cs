/*
 * Three list modes: Any, ListOnly and NoList.
 */
namespace SourceCode.Workflow.WizardFramework.Controls
{
    public enum ListType
    {
        Any,
        ListOnly,
        NoList
    }
}
