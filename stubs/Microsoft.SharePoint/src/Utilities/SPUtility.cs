// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.IO;

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>
        /// A folder of the SharePoint installation (the "hive"): under the folder the
        /// SHAREPOINT_SETUP_PATH environment variable names, else a SharePoint folder beside this
        /// program.
        /// </summary>
        /// <summary>
        /// The URL up to its last part.
        /// </summary>
        public static string GetUrlDirectory(string url)
        {
            int slash = url.TrimEnd('/').LastIndexOf('/');
            return slash < 0 ? string.Empty : url.Substring(0, slash);
        }

        public static string GetGenericSetupPath(string subDir)
        {
            string root = Environment.GetEnvironmentVariable("SHAREPOINT_SETUP_PATH");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SharePoint");
            return Path.Combine(root, subDir.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
