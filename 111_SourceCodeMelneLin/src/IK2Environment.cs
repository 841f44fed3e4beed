namespace SourceCode.MelneLin
{
    /// <summary>
    /// Project-level operations the studio shell exposes to plugins and services. Components look
    /// it up through their site as IK2Environment.
    /// </summary>
    public interface IK2Environment
    {
        #region Public Methods

        /// <summary>
        /// Creates a new CALRELIO build project in a folder
        /// </summary>
        SourceCode.ProjectSystem.Project NewProject(string Name, string Path);

        /// <summary>
        /// Opens a CALRELIO build project in a folder
        /// </summary>
        SourceCode.ProjectSystem.Project OpenProject(string Name, string Path);

        /// <summary>
        /// Saves the current project
        /// </summary>
        SourceCode.ProjectSystem.Project SaveProject();

        /// <summary>
        /// Deploys the current project.
        /// </summary>
        SourceCode.ProjectSystem.Project DeployProject();

        /// <summary>
        /// Builds a deployment package for the current project.
        /// </summary>
        void CreateDeployPackage();

        /// <summary>
        /// Add a new file to the project
        /// </summary>
        void AddFile(string Name, string Path);

        /// <summary>
        /// Add a new file to the project with a virtual destination path
        /// </summary>
        void AddFile(string Name, string PAth, string DestinationPath);

        /// <summary>
        /// Closes the deployment progress window.
        /// </summary>
        void CloseDeployProgress();

        #endregion
    }
}
