using System;
using System.IO;

using SourceCode.Install.Logging;
using SourceCode.Install.Package.Preservation;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;
using SourceCode.Install.Xml;

namespace SourceCode.Install.Package.Actions.Windows
{
	/// <summary>
	/// The CopyFiles action copies files of the indicated type from a source folder to a destination folder.
	/// </summary>
	public class CopyFiles : ActionBase
	{

        /// <summary>
		/// This method is responsible for performing the install action.
		/// </summary>
		/// <returns></returns>
        public override bool Execute(ITarget target)
		{
            // Stays true unless an exception is thrown; a missing target folder or files that
            // already exist still count as success.
            bool success = true;

            var sourceFolder = target.GetValue(TargetParameters["Source"], true);
			var destination = target.GetValue(TargetParameters["Target"], true);
			var fileTypes = target.GetValue(TargetParameters["FileType"], true);

			Log.WriteIndent($"Start copying {fileTypes} files...");

			try
			{
                // copy a directory of files where file types are specified
                if ((Directory.Exists(destination)) == true)
                {
                    // The file type is a search pattern such as the default "*.*", matched only in
                    // the top folder of the source, never in subfolders.
                    string[] files = Directory.GetFiles(sourceFolder, fileTypes);
                    
                    foreach (string file in files)
                    {
                        string dest = Path.Combine(destination, Path.GetFileName(file));
                        // Existing files are never overwritten, so running the action again leaves
                        // files at the target unchanged.
                        if ((File.Exists(dest) == false))
                        {
                            File.Copy(file, dest);
                            Log.Write("Copied {0} to {1}", file, dest);
                        }
                        else
                        {
                            Log.Write($"{dest} already exists. Skipping...");
                        }
                    }
                }
                else
                {
                    // This logs the target object, not the destination path it resolved.
                    Log.Write("Target directory does not exist, skipping. Target: {0}", target);
                }
			}
			catch (Exception ex)
			{
				Log.Write("Error copying files: {0}", ex.ToString());
                success = false;
			}

			Log.WriteUnindent($"End copying {fileTypes} files.");

			return success;
		}


		/// <summary>
		/// Gets or sets the installer target parameters
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } =
			new TargetParameterCollection
			{
				new TargetParameter ("Source", true) { Required = true },
                new TargetParameter ("Target", true) { Required = true },
                new TargetParameter ("FileType", true) { DefaultValue = "*.*" },
            };
    }
}
