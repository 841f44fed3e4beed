namespace SourceCode.Management.Controls.Tree.NodeControls
{
    /// <summary>
    /// The cell in which the tree shows that a row's children are still being loaded.
    /// </summary>
    public class ExpandingIcon : NodeControl
    {
    }
}
