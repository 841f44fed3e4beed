using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Components;

namespace SourceCode.Install.Package.Factories
{
	/// <summary>
	/// Reads packages: the metadata XML, and with LoadDirectory the packed files beside it.
	/// </summary>
	public static class PackageFactory
	{
		private const string ActionNamespace = "SourceCode.Install.Package.Actions.";

		/// <summary>
		/// Loads a package's metadata; each target joins the components it names, in the order of
		/// the actions (by SortOrder, then as written).
		/// </summary>
		public static InstallPackage Load(string metaDataXml)
		{
			Log.Write("Load package: {0}", metaDataXml);
			var doc = new XmlDocument();
			doc.Load(metaDataXml);
			var root = doc.DocumentElement;
			if (root.Name != "Package")
			{
				throw new InvalidDataException($"{metaDataXml} holds no package.");
			}

			var package = new InstallPackage
			{
				Name = root.Attributes["name"]?.Value,
				FriendlyName = root.Attributes["friendlyName"]?.Value ?? Path.GetFileNameWithoutExtension(metaDataXml),
				Version = root.Attributes["version"]?.Value,
				Product = root.Attributes["product"]?.Value,
				Abbreviation = root.Attributes["abbreviation"]?.Value,
				FileName = metaDataXml
			};

			foreach (XmlNode actionNode in root.SelectNodes("Actions/*"))
			{
				package.Actions.Add(LoadAction(actionNode));
			}

			foreach (XmlNode componentNode in root.SelectNodes("Components/Component"))
			{
				package.Components.Add(new Component(componentNode, package));
			}

			foreach (var target in package.Actions.OrderBy(a => a.SortOrder).SelectMany(a => a.Targets))
			{
				foreach (var componentId in target.LinkedComponentIds)
				{
					var component = package.Components.FirstOrDefault(c => c.ID.Equals(componentId, StringComparison.OrdinalIgnoreCase))
						?? throw new InvalidDataException($"Target {target.ID} names the unknown component {componentId}.");
					component.Targets.Add(target);
				}
			}

			return package;
		}

		/// <summary>
		/// Loads every package whose metadata XML is in the directory, with its packed files from
		/// FriendlyName.kifx beside it (InstallPackage.LoadData).
		/// </summary>
		public static List<InstallPackage> LoadDirectory(string directory)
		{
			var packages = new List<InstallPackage>();
			foreach (var file in Directory.GetFiles(directory, "*.xml").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
			{
				var doc = new XmlDocument();
				doc.Load(file);
				if (doc.DocumentElement.Name != "Package")
				{
					continue;
				}

				var package = Load(file);
				package.LoadData(true);
				packages.Add(package);
			}
			return packages;
		}

		/// <summary>
		/// Creates the action an element names (its type relative to the actions namespace, or a
		/// full type name) and loads it.
		/// </summary>
		public static IInstallAction LoadAction(XmlNode node)
		{
			var type = typeof(ActionBase).Assembly.GetType(ActionNamespace + node.Name)
				?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(node.Name)).FirstOrDefault(t => t != null);
			if (type == null || !typeof(ActionBase).IsAssignableFrom(type) || type.IsAbstract)
			{
				throw new InvalidDataException($"Unknown install action: {node.Name}");
			}

			var action = (ActionBase)Activator.CreateInstance(type);
			action.Load(node);
			return action;
		}

		/// <summary>
		/// Joins a component to its parent in the package, as one of the parent's children;
		/// null when the package holds no such parent.
		/// </summary>
		public static Component LinkComponent(Component component, InstallPackage package)
		{
			var parent = package.Components.FirstOrDefault(c => c.ID == component.Parent);
			if (parent != null && !parent.ChildComponents.Contains(component))
			{
				parent.ChildComponents.Add(component);
			}
			return parent;
		}

		public static string GetActionElementName(Type type)
		{
			return type.FullName.StartsWith(ActionNamespace) ? type.FullName.Substring(ActionNamespace.Length) : type.FullName;
		}
	}
}
