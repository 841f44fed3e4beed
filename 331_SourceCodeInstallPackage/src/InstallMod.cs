using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package
{
	/// <summary>
	/// Narrows what a package installs: actions by name, type or source and targets by ID or
	/// destination. A white list, when it holds entries, keeps only what it names; a black list drops
	/// what it names. Saved and loaded as XML; the setup manager and Install-Kifx apply it to every
	/// package they load.
	/// </summary>
	public class InstallMod
	{
		public InstallMod()
		{
		}

		public InstallMod(string name)
		{
			Name = name;
		}

		public string Name { get; set; }

		public List<string> TargetDestinationBlackList { get; set; } = new List<string>();
		public List<string> TargetDestinationWhiteList { get; set; } = new List<string>();
		public List<string> TargetIdBlackList { get; set; } = new List<string>();
		public List<string> TargetIdWhiteList { get; set; } = new List<string>();
		public List<string> ActionIdBlackList { get; set; } = new List<string>();
		public List<string> ActionIdWhiteList { get; set; } = new List<string>();
		public List<string> ActionSourceBlackList { get; set; } = new List<string>();
		public List<string> ActionSourceWhiteList { get; set; } = new List<string>();
		public List<string> ActionTypeBlackList { get; set; } = new List<string>();
		public List<string> ActionTypeWhiteList { get; set; } = new List<string>();

		/// <summary>
		/// A well-known mod by name (see ModList).
		/// </summary>
		public static InstallMod Get(string name)
		{
			var mod = ModList.WellKnownMods.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
			if (mod == null)
				throw new ArgumentException($"No install mod named '{name}'.", nameof(name));
			return mod;
		}

		public static InstallMod Load(string fileName)
		{
			using (var stream = File.OpenRead(fileName))
			{
				return (InstallMod)new XmlSerializer(typeof(InstallMod)).Deserialize(stream);
			}
		}

		public void Save(string fileName)
		{
			using (var stream = File.Create(fileName))
			{
				new XmlSerializer(typeof(InstallMod)).Serialize(stream, this);
			}
		}

		/// <summary>
		/// Drops the actions, sub-actions and targets of the package that the lists rule out.
		/// </summary>
		public void ApplyToPackage(InstallPackage package)
		{
			package.Actions = ApplyToActions(package.Actions);
			foreach (var component in package.Components)
			{
				component.Targets.RemoveAll(target => !TargetAllowed(target));
			}
		}

		private List<IInstallAction> ApplyToActions(List<IInstallAction> actions)
		{
			var kept = actions.Where(ActionAllowed).ToList();
			foreach (var action in kept)
			{
				action.Targets?.RemoveAll(target => !TargetAllowed(target));
				if (action is ActionGroup group && group.SubActions != null)
					group.SubActions = ApplyToActions(group.SubActions);
			}
			Log.WriteDebug("Mod {0} keeps {1} of {2} actions", Name, kept.Count, actions.Count);
			return kept;
		}

		private bool ActionAllowed(IInstallAction action)
		{
			string source = action.GetType().GetProperty("Source")?.GetValue(action) as string;
			return Allowed(action.Name, ActionIdWhiteList, ActionIdBlackList, false)
				&& Allowed(action.GetType().Name, ActionTypeWhiteList, ActionTypeBlackList, false)
				&& Allowed(source, ActionSourceWhiteList, ActionSourceBlackList, true);
		}

		private bool TargetAllowed(Target target)
		{
			return Allowed(target.ID, TargetIdWhiteList, TargetIdBlackList, false)
				&& Allowed(target.Destination, TargetDestinationWhiteList, TargetDestinationBlackList, true);
		}

		/// <summary>
		/// Paths (sources, destinations) match by their start, so a folder names all it holds; names match whole.
		/// </summary>
		private static bool Allowed(string value, List<string> whiteList, List<string> blackList, bool isPath)
		{
			Func<string, bool> matches = entry => value != null && (isPath
				? value.StartsWith(entry, StringComparison.OrdinalIgnoreCase)
				: value.Equals(entry, StringComparison.OrdinalIgnoreCase));
			if (whiteList != null && whiteList.Count > 0 && !whiteList.Any(matches))
				return false;
			return blackList == null || !blackList.Any(matches);
		}
	}
}
