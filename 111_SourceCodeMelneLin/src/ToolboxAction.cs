/*
 * Lists toolbox changes: categories or items added, removed or selected.
 */
namespace SourceCode.MelneLin
{
    public enum ToolboxAction
    {
        CategoryAdded,
        CategoryRemoved,
        ItemAdded,
        ItemRemoved,
        CategorySelected,
        ItemSelected
    }
}
