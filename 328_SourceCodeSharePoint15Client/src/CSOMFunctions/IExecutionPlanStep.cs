/*
 * Declares delegate shapes for plan steps that take an execution plan context.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    #region SourceCode.SharePoint15.Client


    public delegate void RunVoidQuery(IClientExecutionPlanContext executionPlanContext);
    /// <summary>
    /// T is covariant.
    /// </summary>
    public delegate T RunResultQuery<out T>(IClientExecutionPlanContext executionPlanContext);

    #endregion
}
