namespace SourceCode.Workflow.Design.Shapes
{
    /// <summary>
    /// Provides a collection of merge rule types.
    /// </summary>
    public enum MergeRuleOption
    {
        /// <summary>For 'No Logic'.</summary> 	
        NoLogic = 0,
        /// <summary>For 'All Paths'.</summary>	
        AllPaths,
        /// <summary>For 'First Path'.</summary> 	
        FirstPath,
        /// <summary>For 'Custom'.</summary> 	
        Custom
    }
}
