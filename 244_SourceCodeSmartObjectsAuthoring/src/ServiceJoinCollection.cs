using System;
using SourceCode.Framework;
using System.Xml;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Contains a typesafe collection of <see cref="ServiceJoin"/>  objects.
	/// </summary>
	public class ServiceJoinCollection : PersistableObjectCollectionBaseXmlTextSerializable<ServiceJoinDetails, ServiceJoin>
	{
		public ServiceJoinCollection(ServiceJoinDetails serviceJoinDetails): base(serviceJoinDetails)
		{
		}

		/// <summary>
		/// This accepts both a wrapping joins element and a bare run of join elements.
		/// </summary>
		public override void ReadXml(XmlTextReader reader)
		{
			this.ReadCollection("joins", "join", reader);
			if (reader.Name == "join")
			{
				while (reader.IsStartElement("join"))
				{
					// Create Table and Have table read it self in
					ServiceJoin serviceJoin = new ServiceJoin();
					this.Add(serviceJoin);
					serviceJoin.ReadXml(reader);
				}
			}
		}

		/// <summary>
		/// Read a collection from the XML and call error handler if needed
		/// </summary>
		/// <param name="colName"></param>
		/// <param name="itemName"></param>
		/// <param name="reader"></param>
		private void ReadCollection(string colName, string itemName, XmlTextReader reader)
		{
			if (reader.IsStartElement(colName))
			{
				//These collections will be the item readers for themselves
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement();
					//Are there any items? If so read items into object else skip
					if ((!reader.IsEmptyElement) || ((reader.IsEmptyElement) && (reader.AttributeCount > 0)))
					{
						while (reader.IsStartElement(itemName))
						{
							// If an item read leaves the reader at the same line and column, it
							// did not advance. Throwing here stops an endless loop.
							int preReaderLinePosition = reader.LinePosition;
							int preReaderLineNumber  = reader.LineNumber;
							ServiceJoin serviceJoin = new ServiceJoin();
							this.Add(serviceJoin);
							serviceJoin.ReadXml(reader);
							// Stop Recursion
							// Failed to read a table
							if (preReaderLinePosition == reader.LinePosition && preReaderLineNumber == reader.LineNumber)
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
		/// Write out XML the ParameterCollection
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteXml(XmlTextWriter writer)
		{
			// Joins whose ends do not resolve write nothing, so the output may hold fewer items
			// than the collection.
			writer.WriteStartElement("joins");
			
			foreach (object serviceJoin in this.InnerList)
			{
				((ServiceJoin)serviceJoin).WriteXml(writer);
			}

			writer.WriteEndElement();
		}
	}
}
