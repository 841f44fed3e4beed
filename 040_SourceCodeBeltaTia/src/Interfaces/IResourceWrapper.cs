namespace SourceCode.BeltaTia.Interfaces
{
    /// <summary>
    /// Supplies designer interface texts, so callers can be given other texts.
    /// </summary>
    public interface IResourceWrapper
    {
        /// <summary>
        /// Workflow Designer Header
        /// </summary>
        string workflowDesignerTitle { get; }

    }
}
