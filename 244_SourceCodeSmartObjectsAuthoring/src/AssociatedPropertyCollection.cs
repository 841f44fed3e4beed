using System;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Collection containing instances of <see cref="AssociatedProperty"/>
	/// </summary>
	public class AssociatedPropertyCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<AssociationDefinition, AssociatedProperty>
	{
		internal AssociatedPropertyCollection(AssociationDefinition associationDefinition)
			: base(associationDefinition)
		{
		}

		AssociatedPropertyCollection()
			: base(null)
		{
		}

		internal int Add(AssociatedProperty associatedProperty)
		{
			return base.Add(associatedProperty);
		}

		internal int GetIndexByName(string name)
		{
			return this.GetItemIndexByName(name);
		}

		/// <summary>
		/// Returns the first property whose MapTo matches, ignoring case under the current culture,
		/// or -1.
		/// </summary>
		internal int GetIndexByMapToName(string mapToName)
		{
			for (int i = 0; i < this.InnerList.Count; i++)
			{
				if (string.Compare(((AssociatedProperty)this.InnerList[i]).MapTo, mapToName, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		#region IXmlTextSerialization

		public override void ReadXml(XmlTextReader reader)
		{
			ReadCollection("properties", "property", reader);
		}

		private void ReadCollection(string colName, string itemName, XmlTextReader reader)
		{
			if (!reader.IsStartElement(colName))
			{
				return;
			}
			if (reader.IsEmptyElement)
			{
				reader.Skip();
				return;
			}

			//Read past the start element <properties>
			reader.ReadStartElement();

			//If we have an empty <properties/> element go no further
			if (reader.IsEmptyElement && reader.AttributeCount <= 0)
			{
				reader.Skip();
				reader.ReadEndElement();
				return;
			}

			//<properties> DEF.... </properties
			while (reader.IsStartElement(itemName))
			{
				//Save our start position, so we can check if we are inside a dead-loop in the loader. If we don't move by the end of this run it means we might be stuck on something.
				int eleInitLinePos = reader.LinePosition;
				int eleInitLineNum = reader.LineNumber;

				AssociatedProperty ap = new AssociatedProperty();
				this.Add(ap);
				ap.ReadXml(reader);

				// If reading an item did not move the reader, the loop would never end, so it
				// stops with an exception instead.
				if (eleInitLinePos == reader.LinePosition && eleInitLineNum == reader.LineNumber)
				{
					throw new Exception(string.Format("Error intenal loop: {0}", this.GetItemType().ToString()));
				}
			}

			//We close the <properties>.
			reader.ReadEndElement();
		}

		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("properties");

			foreach (AssociatedProperty ap in this.InnerList)
			{
				ap.WriteXml(writer);
			}

			writer.WriteEndElement();
		}

		#endregion IXmlTextSerialization
	}
}
