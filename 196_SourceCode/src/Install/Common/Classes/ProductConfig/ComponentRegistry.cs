/*
 * Applies and removes a component's registry entries by running files through
 * SC_Registry.ExecuteRegedit. The constructor reads the add and remove file names from the node's
 * attributes. InstallKey substitutes configuration variables into the add file's text, writes the
 * result to a sibling file and runs that copy. UninstallKey runs the remove file unchanged, with
 * no substitution.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SourceCode.Install.IO;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class ComponentRegistry
    {
        public ComponentRegistry(XmlNode node)
        {
            AddKey = node.Attributes["add"].Value;
            RemoveKey = node.Attributes["remove"].Value;
        }

        string AddKey { get; set; }
        string RemoveKey { get; set; }

        /// <summary>
        /// Replacement is a plain sequential string Replace in dictionary order, so a substituted
        /// value that contains another key can be replaced again by a later entry.
        /// </summary>
        public static string ReplaceVars(string sVars, Dictionary<string, string> configVariables)
        {
            //Replace variables in keys
            foreach (KeyValuePair<string, string> sVar in configVariables)
            {
                sVars = sVars.Replace(sVar.Key, sVar.Value);
            }
            return sVars;
        }

        public bool InstallKey(string installDir, Dictionary<string, string> configVariables)
        {
            bool success = false;
            var sourceFile = Path.Combine(installDir, AddKey);
            // The tokenized copy gets "_tokenized" inserted before the file's extension.
            var sourceExt = Path.GetExtension(sourceFile);
            // For example, C:\App\keys\add.reg gives C:\App\keys\add_tokenized.reg, which is
            // rewritten on every install.
            var destFile = sourceFile.Substring(0, sourceFile.Length - sourceExt.Length) + "_tokenized" + sourceExt;
            IOHelper.DeleteFile(destFile, false);
            File.WriteAllText(destFile, ReplaceVars(File.ReadAllText(sourceFile), configVariables));
            success = SC_Registry.ExecuteRegedit(destFile);
            SC_Trace.Write("Key install status: {0}", success);
            return success;
        }

        public bool UninstallKey(string installDir)
        {
            var success = SC_Registry.ExecuteRegedit(Path.Combine(installDir, RemoveKey));
            SC_Trace.Write("Key uninstall status: {0}", success);
            return success;
        }
    }
}
