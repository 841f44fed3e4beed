/*
 * Holds the extend objects of a service extender and reads and writes them as an objects element
 * with objectdata children. Items can be found by name or by their Type string, and removal is
 * only reachable from inside the assembly.
 */
using System;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	///  Any classes need read and write XML must implement IXmlTextSerialization interface.
	/// </summary> 

	public class ExtendObjectCollection : 
		ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ServiceExtender, ExtendObject>
	{

		internal	ExtendObjectCollection(ServiceExtender serviceExtender) : base(serviceExtender)
		{
		}

		internal int Add(ExtendObject extendObject)
		{
			return base.Add(extendObject);
		}

		internal void Remove(ExtendObject extendObject)
		{
			base.Remove(extendObject);
		}

		/// <summary>
		/// Hides the base RemoveAt behind an internal method, so code outside the assembly cannot
		/// call it through this type.
		/// </summary>
		internal new void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		/// <summary>
		/// Compares Type strings ignoring case and returns the index of the first match, or -1. For
		/// example, "MyType" matches "mytype".
		/// </summary>
		internal int GetItemIndexByType(string typeName)
		{
			for (int i=0; i<base.InnerList.Count; i++)
			{
				
				if (String.Compare(((ExtendObject)base.InnerList[i]).Type, typeName, true) == 0)
				{
					return i;
				}
			}
			return -1;
		}

		internal int GetItemIndex(string name)
		{
			return this.GetItemIndexByName(name);
		}

		public override void ReadXml(XmlTextReader reader)
		{
			ReadCollection("objects", "objectdata", reader);
		}

		private void ReadCollection(string colName, string itemName, XmlTextReader reader)
		{		
			if (reader.IsStartElement(colName))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement();
					// A first child that is an empty element with no attributes is skipped instead
					// of read as an item. Whitespace or the closing tag goes on to the loop, which
					// then finds no item to read.
					if (!reader.IsEmptyElement || reader.AttributeCount > 0)
					{
						while(reader.IsStartElement(itemName))
						{
							int position = reader.LinePosition;
							int line = reader.LineNumber;

							ExtendObject item = new ExtendObject();
							Add(item);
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

		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("objects"); 
			foreach(ExtendObject item in this.InnerList)
			{
				item.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
