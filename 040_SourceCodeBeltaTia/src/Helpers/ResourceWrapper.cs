using SourceCode.BeltaTia.Interfaces;

namespace SourceCode.BeltaTia.Helpers
{
    /// <summary>
    /// Resource clarity point to call all strings that exist inside the BeltaTia
    /// </summary>
    public class ResourceWrapper : IResourceWrapper
    {
        /// <summary>
        /// Workflow Designer Header
        /// </summary>
        public string workflowDesignerTitle => Resources.Workflow.workflowDesignerTitle;
    }
}
