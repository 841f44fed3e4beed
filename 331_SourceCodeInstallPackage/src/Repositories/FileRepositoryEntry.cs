/*
 * Holds one target's install history and owner names, built either from a saved XML node or from a
 * single new execution result. Save writes the same XML shape the node constructor reads: an ID
 * attribute, the history's own XML, and EntryOwners/Owner elements with Name attributes. Name is
 * neither read nor saved.
 */
namespace SourceCode.Install.Package.Repositories
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using SourceCode.Install.Package.Targets;

	public class FileRepositoryEntry : IRepositoryEntry
	{
		public FileRepositoryEntry(XmlNode node)
		{
			// The ID attribute is required, because a missing attribute gives a null reference
			// before Value is read.
			TargetID = node.Attributes[@"ID"].Value;
			EntryHistory = new EntryHistory();

			// These XPath queries are relative to the entry node, so any history or owner elements
			// elsewhere in the file are not picked up.
			foreach (XmlNode n in node.SelectNodes(@"HistoryItems/HistoryItem"))
				EntryHistory.Add(new EntryHistoryItem(n));

			EntryOwners = new List<string>();
			foreach (XmlNode n in node.SelectNodes("EntryOwners/Owner"))
				EntryOwners.Add(n.Attributes["Name"].Value);
		}

		public FileRepositoryEntry(Target target, string version, bool result)
		{
			TargetID = target.ID;
			EntryHistory = new EntryHistory();
			EntryOwners = new List<string>();
			// A new entry starts with exactly one TargetExecuted record stamped with the local
			// time.
			EntryHistory.Add(new EntryHistoryItem(DateTime.Now, EntryHistoryItemType.TargetExecuted, version, result));
		}

		#region IRepositoryEntry Members

		public EntryHistory EntryHistory { get; set; }

		public string Name { get; set; }

		public string TargetID { get; set; }
		#endregion IRepositoryEntry Members

		public List<string> EntryOwners { get; set; }

		public object Save()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<FileRepositoryEntry />");

			doc.DocumentElement.Attributes.Append(doc.CreateAttribute("ID"));
			doc.DocumentElement.Attributes["ID"].Value = TargetID;

			// The history XML is imported with its children so that it can be appended to this
			// document.
			doc.DocumentElement.AppendChild(doc.ImportNode(EntryHistory.Save(), true));

			var owners = doc.DocumentElement.AppendChild(doc.CreateElement("EntryOwners"));
			foreach (var owner in EntryOwners)
				owners.AppendChild(doc.CreateElement("Owner")).Attributes.Append(doc.CreateAttribute("Name")).Value = owner;

			return doc.DocumentElement;
		}

		/// <summary>
		/// Each call appends a new TargetExecuted record and never replaces earlier ones.
		/// </summary>
		public void UpdateHistory(object item, string version, bool success) => EntryHistory.Add(new EntryHistoryItem(DateTime.Now, EntryHistoryItemType.TargetExecuted, version, success));
	}
}
