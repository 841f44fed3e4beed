/*
 * How the tree draws selection: none, active, inactive, or full row.
 */
namespace SourceCode.Management.Controls.Tree
{
    public enum DrawSelectionMode
    {
        None,
        Active,
        Inactive,
        FullRowSelect,
    }
}
