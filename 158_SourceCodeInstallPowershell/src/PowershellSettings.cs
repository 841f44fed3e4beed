using System.IO;

using SourceCode.Install.Windows;

namespace SourceCode.Install.Powershell
{
	/// <summary>
	/// Setup some basic settings for this project
	/// </summary>
	internal static class PowershellSettings
	{
        /// <summary>
        /// Where does the Kifx reside.
        /// </summary>
        public static readonly string KifxStore = Path.Combine(DefaultFolderPaths.InstallDir, @"Setup\Patches");

    }
}
