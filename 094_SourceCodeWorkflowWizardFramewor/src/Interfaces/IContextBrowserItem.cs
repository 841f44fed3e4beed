/*
 * Item shown in a context browser that supplies the object dragged from it.
 */
namespace SourceCode.Workflow.WizardFramework.Interfaces
{
    public interface IContextBrowserItem
    {
        object DragData { get; }
    }
}
