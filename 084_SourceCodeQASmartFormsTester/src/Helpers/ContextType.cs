/*
 * Names four context kinds: view, form, subview and subform.
 */
namespace SourceCode.QA.SmartFormsTester.Helpers
{
    public enum ContextType
    {
        View,
        Form,
        SubView,
        SubForm
    }
}
