/*
 * Creates the folder named by the required Destination parameter, which is resolved through the
 * target, and reports success as a bool instead of throwing.
 */
using System;
using System.IO;

namespace SourceCode.Install.Package.Actions.IO
{
	#region using

	using SourceCode.Install.Logging;
	using SourceCode.Install.Package.Targets;
	using SourceCode.Install.VariableStore;

	#endregion

	/// <summary>
	/// The CreateDirectory action: Creates a directory.
	/// </summary>
	public class CreateDirectory : ActionBase
	{
		/// <summary>Executes the task</summary>
		/// <returns>bool.</returns>
		public override Boolean Execute(Target target)
		{
			Log.WriteIndent("Start CreateDirectory");
			var result = false;

			try
			{
				var varTarget = target;
				// The Destination value is resolved from the target before use, and any failure
				// here is also caught below and yields false.
				var destination = varTarget.GetValue(TargetParameters["Destination"], true);

				// Builds every missing folder along the path and leaves an existing folder
				// untouched, so running the action again still succeeds.
				System.IO.Directory.CreateDirectory(destination);
				result = true;
				Log.Write("Directory created.");
			}
			catch(Exception e)
			{
				Log.WriteError(String.Format("Could not create directory: {0}", e));
			}

			Log.WriteUnindent(String.Format("End CreateDirectory, result: {0}", result));
			return result;
		}

		/// <summary>Set of targets that apply to this task.</summary>
		public override TargetParameterCollection TargetParameters
		{
			get;
			set;
		} = new TargetParameterCollection
			{
				new TargetParameter("Destination", true) {Required = true, DesiredvalueType = DesiredValueType.Folder}
			};
	}
}
