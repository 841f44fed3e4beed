namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// Where a dragged node is dropped in relation to the target node.
    /// </summary>
    public enum NodePosition
    {
        /// <summary>
        ///     The dragged node should be added as a child of the Node
        /// </summary>
        Inside,
        /// <summary>
        ///     The dragget node should be added before the Node
        /// </summary>
        Before,
        /// <summary>
        ///     The dragget node should be added after the Node
        /// </summary>
        After,
    }
}
