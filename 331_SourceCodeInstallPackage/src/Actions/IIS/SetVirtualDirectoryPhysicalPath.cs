using System.IO;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// The SetVirtualDirectoryPhysicalPath Install Action assigns a physical path to a virtual directory inside a web application.
    /// </summary>
    public class SetVirtualDirectoryPhysicalPath : ActionBase
    {
        /// <summary>
        /// Gets/Sets the Target Parameters for the Target in this script.
        /// </summary>
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("SiteName", true),
            new TargetParameter("WebAppVirtualPath", true),
            new TargetParameter("VDirVirtualPath", true),
            new TargetParameter("PhysicalPath", true)
        };

        /// <summary>
        /// Executes the SetVirtualDirectoryPhysicalPath target.
        /// </summary>
        /// <param name="target">The target being passed by the Install System.</param>
        /// <returns>Boolean value indicating success or failure.</returns>
        public override bool Execute(Target target)
        {
            Log.Write("Start.");
            string siteName = target.GetValue(TargetParameters["SiteName"]);
            string webAppVirtualPath = target.GetValue(TargetParameters["WebAppVirtualPath"]);
            string vDirVirtualPath = target.GetValue(TargetParameters["VDirVirtualPath"]);
            string physicalPath = target.GetValue(TargetParameters["PhysicalPath"]);
            var valid = false;

            // A null, empty or invalid physical path fails the action before IIS is touched.
            if (string.IsNullOrEmpty(physicalPath) || IOHelper.PathHasInvalidChars(physicalPath))
            {
                Log.Write("Physical path cannot be empty or contain invalid path chars.");
            }
            else
            {
                // The IIS mapping is set first. The folder is created only when the mapping
                // succeeded, so a failed mapping leaves nothing on disk.
                valid = VirtualDirectory.SetPath(siteName, webAppVirtualPath, vDirVirtualPath, physicalPath);

                // The non-short-circuit & means Directory.Exists is evaluated even when valid is
                // false.
                if (!Directory.Exists(physicalPath) & valid)
                {
                    Directory.CreateDirectory(physicalPath);
                }
            }

            Log.Write($"Successful: {valid}");
            return valid;
        }
    }
}
