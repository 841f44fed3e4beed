/*
 * Holds one history record of an entry and converts it to and from a HistoryItem XML element with
 * Date, Type, Version and Success attributes. The XML constructor reverses Save.
 */
using System;
using System.Globalization;
using System.Xml;

namespace SourceCode.Install.Package.Repositories
{
	/// <summary>
	/// One recorded run of an entry: when, what, with which version and whether it succeeded;
	/// saved as a HistoryItem element.
	/// </summary>
	public class EntryHistoryItem
	{
		public EntryHistoryItem(DateTime date, EntryHistoryItemType type, string version, bool success)
		{
			Date = date;
			Type = type;
			// A null version becomes empty, so Save always writes a Version attribute.
			Version = version ?? string.Empty;
			Success = success;
		}

		/// <summary>
		/// Date, Type and Success are required, and a missing one throws. Version may be absent.
		/// RoundtripKind keeps the DateTimeKind that the "o" format wrote.
		/// </summary>
		public EntryHistoryItem(XmlNode node)
			: this(DateTime.Parse(node.Attributes["Date"].Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
				(EntryHistoryItemType)Enum.Parse(typeof(EntryHistoryItemType), node.Attributes["Type"].Value),
				node.Attributes["Version"]?.Value,
				bool.Parse(node.Attributes["Success"].Value))
		{
		}

		public DateTime Date { get; set; }

		public EntryHistoryItemType Type { get; set; }

		public string Version { get; set; }

		public bool Success { get; set; }

		public XmlNode Save()
		{
			var doc = new XmlDocument();
			// The element belongs to its own new document. A caller must import it before adding
			// it to another document.
			doc.LoadXml("<HistoryItem/>");
			doc.DocumentElement.SetAttribute("Date", Date.ToString("o", CultureInfo.InvariantCulture));
			doc.DocumentElement.SetAttribute("Type", Type.ToString());
			doc.DocumentElement.SetAttribute("Version", Version);
			// Writes "True" or "False", which bool.Parse reads back.
			doc.DocumentElement.SetAttribute("Success", Success.ToString());
			return doc.DocumentElement;
		}
	}
}
