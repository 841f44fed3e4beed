namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    /// <summary>
    /// List of different template types.
    /// </summary>
    public enum RuleTemplateTypes
    {
        /// <summary>
        /// The first response template.
        /// </summary>
        firstResponse = 1,

        /// <summary>
        /// The multiple responses template.
        /// </summary>
        multipleResponses = 2,

        /// <summary>
        /// The consensus template
        /// </summary>
        consensus = 3,

        /// <summary>
        /// The custom or unrecognizable template
        /// </summary>
        custom = 4,

        /// <summary>
        /// Submit is not allowed until the rule is met.
        /// </summary>
        disallowsubmit = 5,

        /// <summary>
        /// Submit is not allowed until consensus is reached.
        /// </summary>
        disallowsubmitconsensus = 6,
        ActionStatementEvaluateOutcome_Any,
        ActionStatementEvaluateOutcome_Equal,
        ConsensusDecision,
        ConsensusIsSatisfied,
        ParallelShare
    }
}
