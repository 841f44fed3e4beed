/*
 * Holds the methods of an extend object, serialized as a methods element with methoddata children,
 * and lets callers find a method by its MethodDefinitionType.
 */
namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.Xml;

	/// <summary>
	///  Any classes need read and write XML must implement IXmlTextSerialization interface.
	/// </summary> 

	public class ExtendObjectMethodCollection : 
		ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ExtendObject, ExtendObjectMethod>
	{		
		internal ExtendObjectMethodCollection (ExtendObject extendObject) : 
			base (extendObject)
		{
		}
		internal int Add(ExtendObjectMethod extendObjectMethod)
		{
			return base.Add(extendObjectMethod);
		}

		internal void Remove(ExtendObjectMethod extendObjectMethod)
		{
			base.Remove(extendObjectMethod);
		}

		/// <summary>
		/// Returns the first method of the given type in list order, or null when none matches. A
		/// later method of the same type is never returned here.
		/// </summary>
		internal ExtendObjectMethod GetMethodByType(MethodDefinitionType methodType)
		{
			for (int i=0; i<this.Count ;i++)
			{
				if (this[i].Type == methodType)
				{
					return this[i];
				}
			}
			return null;
		}

		public override void ReadXml(XmlTextReader reader)
		{
			ReadCollection("methods", "methoddata", reader);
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
							// The method is added before its ReadXml runs, so it stays in the
							// collection even if reading it then throws.
							ExtendObjectMethod item = new ExtendObjectMethod();
							this.Add(item);
							item.ReadXml(reader);

							// Reading the item moved the reader neither in line nor in column, so
							// no progress was made. Throwing stops the loop from creating new
							// empty items on the same element forever.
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
			writer.WriteStartElement("methods"); 
			foreach(ExtendObjectMethod item in this.InnerList)
			{
				item.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
