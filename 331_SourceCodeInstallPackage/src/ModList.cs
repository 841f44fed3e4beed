using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.Install.Package
{
	/// <summary>
	/// The mods that ship with the installer: the XML files of the Mods folder beside it.
	/// </summary>
	public static class ModList
	{
		public static string ModFolder = Path.Combine(Path.GetDirectoryName(typeof(ModList).Assembly.Location), "Mods");

		public static List<InstallMod> WellKnownMods
		{
			get
			{
				return Directory.Exists(ModFolder)
					? Directory.GetFiles(ModFolder, "*.xml").Select(InstallMod.Load).ToList()
					: new List<InstallMod>();
			}
		}
	}
}
