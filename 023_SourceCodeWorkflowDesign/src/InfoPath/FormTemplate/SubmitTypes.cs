namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// The type of submit defined on the view.
    /// </summary>
    public enum SubmitTypes : int
    {
        /// <summary>
        /// Submit is to a single secondary data connection.
        /// </summary>
        SingleDestination,

        /// <summary>
        /// Submit is based on rules on the view.
        /// </summary>
        Rules,

        /// <summary>
        /// Submit is based on code in the solution.
        /// </summary>
        Code,

        /// <summary>
        /// Submit has not been configured on the view.
        /// </summary>
        NotConfigured
    }
}
