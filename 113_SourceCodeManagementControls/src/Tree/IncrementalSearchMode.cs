/*
 * Type-to-find behaviour for the tree: off, standard, or continuous.
 */
namespace SourceCode.Management.Controls.Tree
{
    public enum IncrementalSearchMode
    {
        None,
        Standard,
        Continuous,
    }
}
