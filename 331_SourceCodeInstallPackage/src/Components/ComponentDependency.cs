using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SourceCode.Install.Package.Components
{
	/// <summary>
	/// A component of the package that must be set to install, or already be installed, before
	/// this one can install.
	/// </summary>
	public class ComponentDependency
	{
		public ComponentDependency(XmlNode node, InstallPackage package)
		{
			Name = node.Attributes["component"].Value;
			Package = package;
			foreach (XmlNode subDependency in node.SelectNodes("Dependency"))
			{
				SubDependencies.Add(new ComponentDependency(subDependency, package));
			}
		}

		public List<ComponentDependency> SubDependencies { get; set; } = new List<ComponentDependency>();

		/// <summary>
		/// The id of the component depended on.
		/// </summary>
		public string Name { get; set; }

		public InstallPackage Package { get; set; }

		public bool Met()
		{
			var component = Package.Components.FirstOrDefault(c => c.ID == Name);
			return component != null && (component.ComponentAction == ComponentAction.Install || component.ComponentAction == ComponentAction.Upgrade || component.Installed);
		}

		public XmlNode Save()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Dependency/>");
			doc.DocumentElement.SetAttribute("component", Name);
			return doc.DocumentElement;
		}
	}
}
