using System;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Logging;
using SourceCode.Install.Security;
using SourceCode.Install.Package.Preservation;
using SourceCode.Install.Xml;

namespace SourceCode.Install.Package.Actions.Windows
{
	/// <summary>
	/// The CreateDirectoryAction creates a directory at the indicated destination.
    /// It will create any subdirectories required. If already exists, does nothing.
	/// </summary>
	public class CreateDirectory : ActionBase
	{

		/// <summary>
		/// This method is responsible for performing the install action.
		/// </summary>
		/// <returns></returns>
		public override bool Execute(Target target)
		{
			Log.WriteIndent("Start CreateDirectory");

			var success = false;

			try
			{

				// Any exception from this cast, the lookup or the create, such as a null target,
				// ends up in the catch below and gives a false result.
				Target getpath = target as Target;
				var directoryPath = getpath.GetValue(TargetParameters["Destination"], true);
				// Creates every missing folder in the path, and does nothing if it already exists,
				// so running it again is harmless.
				System.IO.Directory.CreateDirectory(directoryPath);

				success = true;
				Log.Write("Directory created.");
			}
			catch (Exception ex)
			{
				Log.WriteError("Could not create directory: {0}", ex);
			}

			Log.WriteUnindent($"End CreateDirectory, result: {success}");
			return success;
		}

		/// <summary>
		/// Gets or sets the installer target parameters
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter ("Destination", true) { Required = true, DesiredvalueType=DesiredValueType.Folder },
		};
	}
}
