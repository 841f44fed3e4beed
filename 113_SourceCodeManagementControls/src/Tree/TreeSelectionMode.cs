namespace SourceCode.Management.Controls.Tree
{
    /// <summary>
    /// Limits what can be selected together.
    /// </summary>
    public enum TreeSelectionMode
    {
        /// <summary>Selection of a single item at a time.</summary>
        Single,

        /// <summary>Selection with no constraints.</summary>
        Multi,

        /// <summary>Selection with nodes that have the same parent.</summary>
        MultiSameParent
    }
}
