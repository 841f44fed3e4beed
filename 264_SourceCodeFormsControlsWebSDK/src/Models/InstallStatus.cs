/*
 * Outcome of installing, updating or uninstalling a control type.
 */
using System;

namespace SourceCode.Forms.Controls.Web.SDK.Models
{
	[Flags]
	public enum InstallStatus
	{
		Installed,
		Updated,
		Failed,
		Uninstalled,
		FailedUninstall
	}
}
