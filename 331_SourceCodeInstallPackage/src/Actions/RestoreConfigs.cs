/*
 * Puts back what PreserveConfigs saved. With a Node XPath it takes the first preserved node whose
 * key contains the PreserveTarget value, swaps it in for the node currently matched and saves the
 * file; without one it replaces the file with its .bak copy. A missing file or missing backup is
 * logged and counts as success.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.IO;
using SourceCode.Install.Package.Targets;
using IOPath = System.IO.Path;
using IOFile = System.IO.File;
using System;
using System.Xml;
using System.Linq;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Windows;
using SourceCode.Install.Security;

namespace SourceCode.Install.Package.Actions
{
    public class RestoreConfigs : ActionBase
    {
        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter(name: "FilePath")
            {
                Required = true
            },
			new TargetParameter(name: "FileRestore")
			{
				Required = true,
				DefaultValue = "true"
			},
             new TargetParameter(name: "Node")
            {
                Required = false
            },
            new TargetParameter(name: "PreserveTarget")
            {
                Required = true
            }
        };

        public override bool Execute(Target target)
        {
            var filePath = target.GetValue(TargetParameters["FilePath"]);
			var fRestore = target.GetValue(TargetParameters["FileRestore"]);

            var file = IOPath.GetFileName(filePath);
            var node = target.GetValue(TargetParameters["Node"]);
			var preserveTarget = target.GetValue(TargetParameters["PreserveTarget"]);

			var success = true;

            if (!IOFile.Exists(filePath))
            {
                Log.Write($"File {file} does not exist. Skip restore...");
                return true;
            }

            if (node != null)
            {
                // Loading sits outside the try, so an unreadable or malformed file throws out of
                // Execute instead of returning false.
                var doc = new XmlDocument();
                doc.Load(filePath);

                var nodeExists = doc.DocumentElement.SelectSingleNode(node);
				var restoreNodes = new RestoreNodes();
                try
                {
					// Keys are matched by substring, so a PreserveTarget value such as Web matches
					// a key like PreserveWeb, and the first such entry wins.
					var restoredNode = restoreNodes.PreservedNodes.FirstOrDefault(x => x.Key.Contains(preserveTarget)).Value;

					if (nodeExists != null && restoredNode != null)
					{
						var parentNode = nodeExists.ParentNode;
						// The preserved node belongs to another XmlDocument, so it is
						// deep-imported; appending places it as the last child of the parent, not
						// at the removed node's position.
						parentNode.RemoveChild(nodeExists);
						parentNode.AppendChild(parentNode.OwnerDocument.ImportNode(restoredNode, true));

					}
					else
					{
						Log.Write("Node does not exist in current document. Skipping restore");
						success = true;
					}
					// The file is saved even when nothing was swapped.
					doc.Save(filePath);
                }
                catch (Exception ex)
                {
                    success = false;
                    Log.Write($"Unable to restore node: {ex}");
                }
			}
            else
            {
                var backup = IOPath.Combine(IOPath.GetDirectoryName(filePath), file + ".bak");
                if (!IOFile.Exists(backup))
                {
                    Log.Write($"No relevant backup file found for {file}. Skip restore..");
                }
				else
				{
					// The current file is removed before the backup is moved onto its path.
					IOHelper.DeleteFile(filePath, false, true);
					IOHelper.MoveFile(backup, filePath);
					IOHelper.DeleteFile(backup, false, true);
				}
            }

            return success;
        }
    }
}
