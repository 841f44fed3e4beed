namespace SourceCode.Web.Api.Workflow.Models {

    /// <summary>
    /// This marks the workflow definition model that responses carry.
    /// </summary>
    public interface IWorkflowDefinition {

    }

}
