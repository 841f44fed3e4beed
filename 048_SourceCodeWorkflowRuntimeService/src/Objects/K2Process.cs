/*
 * Carries a process instance as plain properties and converts it to and from XML with
 * XmlSerializer, which writes each public property as an element named after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace SourceCode.Workflow.RuntimeServices.Objects
{
	/// <summary>
	/// A process instance as the runtime services hand it to their callers and take it back, as
	/// XML.
	/// </summary>
	public class K2Process
	{
		public K2Process()
		{
			DataFields = new List<K2DataField>();
			XmlFields = new List<K2XmlField>();
		}

		public int ID { get; set; }

		public string Guid { get; set; }

		public string Name { get; set; }

		public string FullName { get; set; }

		public string Folder { get; set; }

		public string Folio { get; set; }

		public string Description { get; set; }

		public string MetaData { get; set; }

		public int Priority { get; set; }

		public int ExpectedDuration { get; set; }

		public string StartDate { get; set; }

		public string Status1 { get; set; }

		public List<K2DataField> DataFields { get; set; }

		public List<K2XmlField> XmlFields { get; set; }

		public string Serialize()
		{
			using (StringWriter writer = new StringWriter())
			{
				// A StringWriter reports UTF-16, so the XML declaration names that encoding.
				new XmlSerializer(typeof(K2Process)).Serialize(writer, this);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Ignores the instance it is called on and returns a new K2Process read from the text.
		/// Malformed XML throws InvalidOperationException.
		/// </summary>
		public K2Process DeSerialize(string xml)
		{
			using (StringReader reader = new StringReader(xml))
				return (K2Process)new XmlSerializer(typeof(K2Process)).Deserialize(reader);
		}
	}
}
