/*
 * Grants a user rights on a registry key. Execute resolves User, Key and Rights from the target
 * and parses Rights case-insensitively into RegistryRights. It passes these, with false as the
 * last argument, to RegistryPermissions.SetRegistryKeyPermissions, whose result becomes the
 * action's result. Variables are gathered and updated through the base class and every target.
 */
using System.Collections.Generic;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;
using SourceCode.Install.VariableStore;
using System;
using System.Security.AccessControl;

namespace SourceCode.Install.Package.Actions
{
	public class SetRegistryPermissions : ActionBase
	{
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("Key", true) {DefaultValue = "HKEY_LOCAL_MACHINE", DesiredvalueType= DesiredValueType.RegistryKey},
			new TargetParameter("Rights", true) {DefaultValue = RegistryRights.FullControl },
			new TargetParameter("User", true) { DesiredvalueType=DesiredValueType.User}
		};

		public override bool Execute(ITarget target)
		{
			Log.Write("Execute SetRegistryPermissions: {0}", this.Name);
			bool result = false;
			Target t = target as Target;

			// Any target that is not a Target leaves the registry untouched and returns false.
			if (t != null)
			{
				// An unknown Rights name makes Enum.Parse throw, and nothing in this method
				// catches it.
				result = RegistryPermissions.SetRegistryKeyPermissions(
					t.GetValue(TargetParameters["User"]),
					t.GetValue(TargetParameters["Key"]),
					(RegistryRights)Enum.Parse(typeof(RegistryRights), t.GetValue(TargetParameters["Rights"]), true),
					false);
			}
			return result;
		}

		public override List<string> GetVariables()
		{
			List<string> variables = new List<string>();
			// The base list is kept and each target's variables are appended, so duplicates across
			// targets stay.
			variables = base.GetVariables();

			foreach (Target target in this.Targets)
			{
				variables.AddRange(target.GetVariables());
			}

			return variables;
		}

		public override void UpdateVariables(VariableCollection variables)
		{
			base.UpdateVariables(variables);
			Log.Write("Updating variables for SetRegPerms: {0}", this.Name);
			foreach (ITarget target in this.Targets)
			{
				target.UpdateVariables(variables);
			}
		}

	}
}
