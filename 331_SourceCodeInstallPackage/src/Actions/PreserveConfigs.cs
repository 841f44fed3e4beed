/*
 * Saves a configuration file's current content before it is changed, for RestoreConfigs to put
 * back. With a Node XPath it stores the matching XML node in RestoreNodes.PreservedNodes under the
 * target's ID; without one it copies the whole file to a .bak file beside it. A missing file
 * counts as success, and other failures are logged and return false.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.IO;
using SourceCode.Install.Package.Targets;
using System;
using IOPath = System.IO.Path;
using IOFile = System.IO.File;
using System.Xml;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Windows;
using SourceCode.Install.Security;
using System.Runtime.CompilerServices;

namespace SourceCode.Install.Package.Actions
{
    public class PreserveConfigs : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter(name: "FilePath")
            {
                Required = true
            },
            new TargetParameter(name: "FilePreserve")
            {
                Required = true,
                DefaultValue = "true"
            },
             new TargetParameter(name: "Node")
            {
                Required = false
            }
        };

        public override bool Execute(Target target)
        {
            var filePath = target.GetValue(TargetParameters["FilePath"]);
            var fWrite = target.GetValue(TargetParameters["FilePreserve"]);

            var file = IOPath.GetFileName(filePath);
            var node = target.GetValue(TargetParameters["Node"]);

            var success = true;

            if (!IOFile.Exists(filePath))
            {
                Log.Write($"File {file} does not exist. Skip preserve...");
                return true;
            }

            // SelectSingleNode runs relative to the document element; when nothing matches, null
            // is stored under the target ID.
            if (node != null)
            {
                try
                {
					var doc = new XmlDocument();
					doc.Load(filePath);

					var nodeExists = doc.DocumentElement.SelectSingleNode(node);
					var restoreNode = new RestoreNodes();
					restoreNode.PreservedNodes.Add(target.ID, nodeExists);
                }
                catch (Exception ex)
                {
                    Log.Write($"Could not preserve node {node}: {ex}");
                    success = false;
                }
            }
            else
            {
                // For example, web.config is copied to web.config.bak in the same folder.
                var backup = IOPath.Combine(IOPath.GetDirectoryName(filePath), file + ".bak");
				try
				{
					// Any older backup is deleted first, so the copy holds the file as it is now.
					if (IOFile.Exists(backup))
						IOHelper.DeleteFile(backup, false, true);

					IOHelper.CopyFile(filePath, backup, true);
				}
                catch (Exception ex)
                {
                    Log.Write($"Could not backupFile {file}: {ex}");
                    success = false;
                }
            }

            return success;
        }

    }
}
