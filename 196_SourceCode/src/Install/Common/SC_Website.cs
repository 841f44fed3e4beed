/*
 * Maps one XML element describing a web site onto properties and builds one Subsites entry for
 * each child node by recursion.
 */
using System;
using System.Xml;

namespace SourceCode.Install.Common
{
	public class SC_Website
	{
		public string Name { get; set; }
		public string VDir { get; set; }
		public string Path { get; set; }
		public string Site { get; set; }
		public string Port { get; set; }
		public int SiteId { get; set; }
		public string AppPool { get; set; }
		public string LDAP { get; set; }
		public string User { get; set; }

		public System.Collections.Generic.List<SC_Website> Subsites = new System.Collections.Generic.List<SC_Website>();

		public SC_Website()
		{
		}

		public SC_Website(XmlNode node)
		{
			// A null node leaves every property at its default; a missing attribute throws
			// NullReferenceException and a non-numeric siteID throws FormatException.
			if (node != null)
			{
				Name = node.Name;
				VDir = node.Attributes["vdir"].Value;
				Path = node.Attributes["path"].Value;
				Site = node.Attributes["site"].Value;
				Port = node.Attributes["port"].Value;
				SiteId = Int32.Parse(node.Attributes["siteID"].Value);
				AppPool = node.Attributes["apppool"].Value;
                LDAP = node.Attributes["LDAP"].Value;
                User = node.Attributes["user"].Value;

				// Every child is parsed as a site, so a comment child fails on its missing
				// attributes.
				foreach (XmlNode subSite in node.ChildNodes)
					Subsites.Add(new SC_Website(subSite));
			}
		}
	}
}
