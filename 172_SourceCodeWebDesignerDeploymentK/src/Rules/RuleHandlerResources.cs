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
    }
}
