/*
 * Fixed names used for deployment: the process and client event deployment task targets, the task
 * classes behind them, and the file names of the assemblies involved.
 */
namespace SourceCode.Workflow.Design.Forms.Resources
{
    /// <summary>
    /// 
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The entries come in process and client event pairs: each target name has a matching task
        /// class below.
        /// </summary>
        public const string ProcessDeploymentTargetName = "Forms Process DeploymentTask";
        public const string ClientEventDeploymentTargetName = "Forms ClientEvent DeploymentTask";
        /// <summary>
        /// The base deployment assembly and its publish counterpart are named separately.
        /// </summary>
        public const string DeploymentTaskAssembly = "SourceCode.Forms.Deployment.dll";
        public const string DeploymentTaskPublishAssembly = "SourceCode.Forms.Deployment.Publish.dll";
        public const string ProcessDeploymentTaskClass = "SourceCode.Forms.Deployment.DeployTask";
        public const string ClientEventDeploymentTaskClass = "SourceCode.Forms.Deployment.ClientEventDeployTask";
        public const string HostClientAPIAssembly = "SourceCode.HostClientAPI.dll";
        public const string FormsManagementAssembly = "SourceCode.Forms.Management.dll";
        public const string WebSecurityAssembly = "SourceCode.Security.Web.dll";
    }
}
