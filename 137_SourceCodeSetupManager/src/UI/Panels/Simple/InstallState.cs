/*
 * Keeps one process-wide list of install packages, starting empty, which any caller can read,
 * change in place or replace through the property.
 */
using System.Collections.Generic;

using SourceCode.Install.Common.Classes;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;

namespace SourceCode.SetupManager.UI.Panels.Simple
{
	public static class InstallState
	{
		private static List<InstallPackage> _currentPackages = new List<InstallPackage>();

		public static List<InstallPackage> CurrentPackages { get { return _currentPackages; } set { _currentPackages = value; } }
	}
}
