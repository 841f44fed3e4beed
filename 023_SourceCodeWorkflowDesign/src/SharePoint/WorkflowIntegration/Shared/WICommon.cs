using System.IO;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// Helpers shared by the events that generate ASP.NET pages for a process.
    /// </summary>
    public static class WICommon
    {
        /// <summary>
        /// Makes sure the folder of a generated web site exists beside the process's project
        /// files, where ASPNETHelper.CreateDeploymentPackageWebsite picks it up, and returns its
        /// full path. For example "CSWebsiteClient" in the project folder.
        /// </summary>
        public static string GenerateSkeletonWebProjectFolder(Authoring.Process process, string folderName)
        {
            string path = Path.Combine(((IProjectFoldersContainer)process.Project).FolderPath, folderName);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
