using System;
using SourceCode.Install.Common;

namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// Configures the IIS application pools and virtual folders the SharePoint sites run under,
    /// through the installer's IIS functions.
    /// </summary>
    public static class IisService
    {
        /// <summary>
        /// "Classic" or "Integrated".
        /// </summary>
        public static string GetManagedPipeLineMode(string applicationPoolName)
        {
            return (IIS7WebFunctions.IsAppPoolPipelineModeClassic(applicationPoolName) ? WebFunctions.PipelineMode.Classic : WebFunctions.PipelineMode.Integrated).ToString();
        }

        public static bool SetManagedPipeLineMode(string applicationPoolName, string mode)
        {
            IIS7WebFunctions.SetAppPoolPipelineMode(applicationPoolName, (WebFunctions.PipelineMode)Enum.Parse(typeof(WebFunctions.PipelineMode), mode, true));
            return true;
        }

        public static bool DoesVirtualFolderExist(int siteId, string virtualFolder)
        {
            return IIS7WebFunctions.VirtualDirectoryExists(siteId, virtualFolder);
        }

        /// <summary>
        /// Points the virtual folder at the path and runs it in the application pool.
        /// </summary>
        public static void UpdateVirtualFolder(int siteId, string virtualFolder, string applicationPoolName, string physicalPath)
        {
            IIS7WebFunctions.SetPath(siteId, virtualFolder, physicalPath);
            IIS7WebFunctions.SetAppPoolId(siteId, virtualFolder, applicationPoolName);
        }

        /// <summary>
        /// Creates the application folder named under the parent path, on the physical path, in the
        /// application pool.
        /// </summary>
        public static void CreateVirtualFolder(int siteId, string physicalPath, string parentPath, string name, string applicationPoolName)
        {
            string virtualFolder = (parentPath.Trim('/') + "/" + name).Trim('/');
            IIS7WebFunctions.CreateApplicationDirectory(siteId, virtualFolder, physicalPath);
            IIS7WebFunctions.SetAppPoolId(siteId, virtualFolder, applicationPoolName);
        }
    }
}
