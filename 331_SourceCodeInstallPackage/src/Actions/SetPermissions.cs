/*
 * Grants a user file-system rights on a folder, creating the folder first if it is missing.
 * Execute resolves Destination, Rights, AccessControl and User from the target, parses the two
 * enum names case-insensitively and passes everything to SetFileFolderPermissions. Variable
 * gathering and updating are forwarded to the base class and then to every target.
 */
using System.Collections.Generic;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;
using SourceCode.Install.VariableStore;
using System.Security.AccessControl;
using System;
using System.IO;

namespace SourceCode.Install.Package.Actions
{
	public class SetPermissions : ActionBase
	{
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("Rights", true) {DefaultValue = FileSystemRights.FullControl },
			new TargetParameter("AccessControl", true) {DefaultValue = AccessControlType.Allow },
			new TargetParameter("User", true) { DesiredvalueType=DesiredValueType.User},
			new TargetParameter("Destination", true)
		};

		public override bool Execute(ITarget target)
		{
			Log.Write("Execute SetPermissions: {0}", this.Name);
			bool result = false;
			Target t = target as Target;

			// If the target is not a Target, nothing is done and the action returns false.
			if (t != null)
			{
				string destination = t.GetValue(TargetParameters["Destination"]);

				if (!Directory.Exists(destination))
				{
					Log.Write("Directory does not exist, ensuring path.");
					// CreateDirectory also creates every missing parent, so the permission call
					// gets an existing path.
					Directory.CreateDirectory(destination);
				}

				// With ignoreCase set to true, both "fullcontrol" and "FullControl" parse, and
				// comma-separated names such as "Read, Write" combine into flags. An unknown name
				// throws, and nothing in this method catches it.
				FileSystemRights rights = (FileSystemRights)Enum.Parse(typeof(FileSystemRights), t.GetValue(TargetParameters["Rights"]), true);
				AccessControlType type = (AccessControlType)Enum.Parse(typeof(AccessControlType), t.GetValue(TargetParameters["AccessControl"]), true);

				result = SetFileFolderPermissions.SetPermissions(t.GetValue(TargetParameters["User"]), destination, rights, type);
			}
			return result;
		}

		public override List<string> GetVariables()
		{
			List<string> variables = new List<string>();
			// The base list replaces the empty list created above, and each target's variables are
			// appended without removing duplicates.
			variables = base.GetVariables();

			foreach (Target target in this.Targets)
			{
				variables.AddRange(target.GetVariables());
			}

			return variables;
		}

		public override void UpdateVariables(VariableCollection variables)
		{
			// The action's own variables are updated before those of each target.
			base.UpdateVariables(variables);
			Log.Write("Updating variables for SetPermissions: {0}", this.Name);
			foreach (ITarget target in this.Targets)
			{
				target.UpdateVariables(variables);
			}
		}

	}
}
