using SourceCode.Web.Api.Common.DataContexts;

namespace SourceCode.Web.Api.Workflow.DataContext
{
    /// <summary>
    /// The workflow API's settings, as the dependency resolver hands them to the pipeline.
    /// </summary>
    public interface IWorkflowSettingsContext : ISettingsContext
    {
    }
}
