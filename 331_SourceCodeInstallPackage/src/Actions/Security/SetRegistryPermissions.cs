/*
 * Grants a user rights on a registry key through RegistryPermissions.SetRegistryKeyPermissions and
 * returns that call's result. Key defaults to HKEY_LOCAL_MACHINE, Rights to FullControl and
 * ContainerInherit to false.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using Microsoft.Win32;
using SourceCode.Install.Security;
using System.Security.AccessControl;

namespace SourceCode.Install.Package.Actions.Security
{
	public class SetRegistryPermissions : ActionBase
	{
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection()
		{
			new TargetParameter("Key") { DefaultValue = "HKEY_LOCAL_MACHINE", DesiredvalueType = DesiredValueType.RegistryKey},
			new TargetParameter("Rights") { DefaultValue = RegistryRights.FullControl },
			new TargetParameter("User") { DesiredvalueType = DesiredValueType.User },
            new TargetParameter("ContainerInherit") { DefaultValue = "false", Required = false }
		};

		public override bool Execute(Targets.Target target)
		{
			Log.Write("Execute SetRegistryPermissions: {0}", Name);
			var success = false;

            // bool.Parse accepts only true or false, in any case, and throws on anything else.
            var containerInherit = bool.Parse(target.GetValue(TargetParameters["ContainerInherit"], true));
			if (target != null)
			{
                // Rights are parsed ignoring case, so fullcontrol and FullControl both work; an
                // unknown name throws.
                success = RegistryPermissions.SetRegistryKeyPermissions(target.GetValue(TargetParameters["User"], true),
														target.GetValue(TargetParameters["Key"], true),
														(RegistryRights) Enum.Parse(typeof (RegistryRights), target.GetValue(TargetParameters["Rights"], true), true),containerInherit);
			}
			return success;
		}
	}
}
