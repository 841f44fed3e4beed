namespace SourceCode.WebDesigner.Deployment.K2Process.Rules
{
    /// <summary>
    /// The messages of the rule handler.
    /// </summary>
    internal static class RuleHandlerResources
    {
        /// <summary>
        /// The view data of a shape (the argument names it) could not be read.
        /// </summary>
        internal static string LoadShapeError
        {
            get { return "The view data of the {0} shape could not be loaded."; }
        }

        /// <summary>
        /// A data field that gives the number of responses of an action rule is not a whole number.
        /// </summary>
        internal static string Deploy_action_rule_whole_numbers_only
        {
            get { return "The number of responses of an action rule must be a whole number data field."; }
        }
    }
}
