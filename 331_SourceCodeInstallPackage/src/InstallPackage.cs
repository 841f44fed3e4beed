using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Ionic.Zip;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Repositories;

namespace SourceCode.Install.Package
{
	/// <summary>
	/// A package's metadata: its actions and components. Saved as a Package element (name,
	/// friendlyName, version, product, abbreviation) holding Actions and Components; the files of
	/// its actions are packed apart, in FriendlyName.kifx beside it.
	/// </summary>
	public class InstallPackage
	{
		public string Name { get; set; }

		public string FriendlyName { get; set; }

		public string Version { get; set; }

		public string Product { get; set; }

		/// <summary>
		/// The culture of a language pack, e.g. "de".
		/// </summary>
		public string Abbreviation { get; set; }

		/// <summary>
		/// Where the metadata was loaded from.
		/// </summary>
		public string FileName { get; set; }

		public List<IInstallAction> Actions { get; set; } = new List<IInstallAction>();

		public List<Component> Components { get; set; } = new List<Component>();

		/// <summary>
		/// The packed files, once LoadData found them.
		/// </summary>
		public IDataRepository DataRepository { get; set; }

		/// <summary>
		/// Opens FriendlyName.kifx beside the metadata and hands it to the actions that install
		/// packed files; with cacheFiles the files are read into memory now, else when installed.
		/// A file packed without a CRC takes the one of its zip entry, the CRC32 that a target
		/// compares with the installed file.
		/// </summary>
		public bool LoadData(bool cacheFiles = false)
		{
			var dataFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)), FriendlyName + ".kifx");
			if (!File.Exists(dataFile))
			{
				Log.WriteWarning("No packed files for {0}: {1}", FriendlyName, dataFile);
				return false;
			}

			var zipFile = ZipFile.Read(dataFile);
			DataRepository = new ZipDataRepository(zipFile);
			foreach (var action in AllActions(Actions).OfType<IInstallActionWithZipData>())
			{
				action.FileDataRepository = DataRepository;
				if (action is InstallFile installFile)
				{
					var entry = zipFile.Entries.FirstOrDefault(z => z.FileName.Equals(installFile.Source.Replace("\\", "/"), System.StringComparison.OrdinalIgnoreCase));
					if (string.IsNullOrEmpty(installFile.Crc) && entry != null)
					{
						installFile.Crc = entry.Crc.ToString();
					}
					if (cacheFiles)
					{
						installFile.CacheZipData(zipFile);
					}
					else
					{
						installFile._zipFile = zipFile;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// After a run, the Add/Remove programs entries named as the package take its version.
		/// </summary>
		public void DoPostConfiguration()
		{
			if (string.IsNullOrEmpty(Version))
			{
				return;
			}
			foreach (var area in new[] { @"Software\Microsoft\Windows\CurrentVersion\Uninstall", @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
			{
				using (var root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(area, false))
				{
					foreach (var name in root?.GetSubKeyNames() ?? new string[0])
					{
						using (var key = root.OpenSubKey(name, true))
						{
							if (FriendlyName.Equals(key?.GetValue("DisplayName") as string, System.StringComparison.OrdinalIgnoreCase))
							{
								Log.Write("Update program entry {0}: {1}", FriendlyName, Version);
								key.SetValue("DisplayVersion", Version);
							}
						}
					}
				}
			}
		}

		public void Save(string fileName)
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Package><Actions/><Components/></Package>");
			var element = doc.DocumentElement;
			element.SetAttribute("name", Name);
			element.SetAttribute("friendlyName", FriendlyName);
			foreach (var attribute in new[] { ("version", Version), ("product", Product), ("abbreviation", Abbreviation) })
			{
				if (!string.IsNullOrEmpty(attribute.Item2))
				{
					element.SetAttribute(attribute.Item1, attribute.Item2);
				}
			}

			var actions = element.SelectSingleNode("Actions");
			foreach (var action in Actions.OfType<ActionBase>())
			{
				actions.AppendChild(doc.ImportNode(action.Save(), true));
			}

			var components = element.SelectSingleNode("Components");
			foreach (var component in Components)
			{
				components.AppendChild(doc.ImportNode(component.Save(), true));
			}

			doc.Save(fileName);
		}

		public override string ToString()
		{
			return FriendlyName;
		}

		private static IEnumerable<IInstallAction> AllActions(IEnumerable<IInstallAction> actions)
		{
			foreach (var action in actions)
			{
				yield return action;
				if (action is IInstallActionGroup group)
				{
					foreach (var subAction in AllActions(group.SubActions))
					{
						yield return subAction;
					}
				}
			}
		}
	}
}
