/*
 * Gives the process data service its localized error texts from a resource table embedded in the
 * assembly.
 */
using System.Resources;

namespace SourceCode.WebDesigner.Process
{
    /// <summary>
    /// The process data service's texts, read from Resource.resx.
    /// </summary>
    internal static class Resource
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            // Created on the first read and reused afterwards; the base name must equal the
            // embedded resource's full name, or every lookup fails.
            get { return _resourceManager ?? (_resourceManager = new ResourceManager("SourceCode.WebDesigner.Process.Resource", typeof(Resource).Assembly)); }
        }

        internal static string Duplicate_Process_Error
        {
            get { return ResourceManager.GetString("Duplicate_Process_Error"); }
        }

        internal static string Invalid_Category_Path
        {
            get { return ResourceManager.GetString("Invalid_Category_Path"); }
        }
    }
}
