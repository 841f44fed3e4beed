/*
 * Holds folders under any serializable container. It reads them from a folders element, which may
 * sit inside a servicefolder element, but writing always produces the bare folders element.
 */
namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.Xml;
    using SourceCode.Framework;

	/// <summary>
	///  Any classes need read and write XML must implement IXmlTextSerialization interface.
	/// </summary> 

	public class FolderCollection :
		ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<PersistableContainerObjectXmlTextSerializable, Folder>
	{
		internal FolderCollection(PersistableContainerObjectXmlTextSerializable parentObject) : base (parentObject)
		{
		}

		internal int Add(Folder folder)
		{
			return base.Add(folder);
		}

		/// <summary>
		/// When a servicefolder wrapper is present, its start tag is consumed here and its end tag
		/// after the folders are read, so the reader ends past the wrapper. Without the wrapper,
		/// only the folders element is read.
		/// </summary>
		public override void ReadXml(XmlTextReader reader)
		{
			bool fServiceFolder = false;

			if (reader.IsStartElement("servicefolder"))
			{
				reader.ReadStartElement(); 
				fServiceFolder = true;
			}

			ReadCollection("folders", "folder", reader);

			if (fServiceFolder)
			{
				reader.ReadEndElement();
			}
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
							// Each folder is appended before its ReadXml runs, so folders keep
							// their document order.
							Folder item = new Folder();
							this.Add(item);
							item.ReadXml(reader);

							// Throws when the folder's ReadXml did not move the reader, since the
							// while loop would otherwise read the same element again without end.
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
			writer.WriteStartElement("folders"); 
			foreach(Folder item in this.InnerList)
			{
				item.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
