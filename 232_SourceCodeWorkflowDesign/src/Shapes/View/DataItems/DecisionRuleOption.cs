namespace SourceCode.Workflow.Design.Shapes.View.DataItems
{
    /// <summary>
    /// This enum specifies the decision rule options
    /// </summary>
    public enum DecisionRuleOption
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// CALRELIO generates the rule
        /// </summary>
        Auto = 1,
        /// <summary>
        /// User configured rule
        /// </summary>
        Custom = 2,
        Expression,
        Outcome
    }
}
