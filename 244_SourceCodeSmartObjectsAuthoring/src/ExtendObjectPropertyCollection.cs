/*
 * Holds the properties of an extend object on the non-read-only collection base, so Add and Insert
 * are public. The properties map to a properties element with one propertydata child per property.
 */
namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.Xml;

	/// <summary>
	///  Any classes need read and write XML must implement IXmlTextSerialization interface.
	/// </summary> 

	public class ExtendObjectPropertyCollection : 
		PersistableObjectCollectionBaseXmlTextSerializable <ExtendObject, ExtendObjectProperty>
	{		
		internal ExtendObjectPropertyCollection (ExtendObject extendObject) : 
			base (extendObject)
		{
		}

		/// <summary>
		/// Returns the index of the first property whose Name equals name ignoring case, or -1.
		/// </summary>
		internal int GetIndexByName(string name)
		{
			return this.GetItemIndexByName(name);
		}

		public override void ReadXml(XmlTextReader reader)
		{
			ReadCollection("properties", "propertydata", reader);
		}

		private void ReadCollection(string colName, string itemName, XmlTextReader reader)
		{		
			if (reader.IsStartElement(colName))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement();
					if (!reader.IsEmptyElement || reader.AttributeCount > 0)
					{
						while(reader.IsStartElement(itemName))
						{
							int position = reader.LinePosition;
							int line = reader.LineNumber;
							ExtendObjectProperty item = new ExtendObjectProperty();
							this.Add(item);
							item.ReadXml(reader);

							if (position == reader.LinePosition && line == reader.LineNumber)
							{
								throw new Exception(String.Format("Error intenal loop: {0}", this.GetItemType().ToString()));
							}
						}
					}
					else
					{
						reader.Skip();
					}
					reader.ReadEndElement();
				}
				else 
				{
					reader.Skip();
				}
			}
		}

		/// <summary>
		/// The properties element is written even when the collection is empty. It then closes as
		/// an empty element, which ReadCollection skips.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("properties"); 
			foreach(ExtendObjectProperty item in this.InnerList)
			{
				item.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
