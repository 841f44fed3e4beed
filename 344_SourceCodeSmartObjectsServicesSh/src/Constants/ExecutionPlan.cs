namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// The execution plan
    /// </summary>
    public static class ExecutionPlan
    {
        /// <summary>
        /// The is chained
        /// </summary>
        public const string IsChained = nameof(IsChained);

        /// <summary>
        /// The call chain
        /// </summary>
        public const string CallChain = nameof(CallChain);
    }
}
