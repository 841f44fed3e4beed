using System;
using SourceCode.Framework;
using System.Xml;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// This collection is read-only to callers. Items are added only through the internal Add,
	/// either during reading or by ServiceJoin.AddCondition.
	/// </summary>
	public class ServiceJoinConditionCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<ServiceJoin, ServiceJoinCondition>
	{
		public ServiceJoinConditionCollection(ServiceJoin serviceJoin): base(serviceJoin)
		{
		}

		/// <summary>
		/// This form has no owner, so the conditions it holds have no ServiceJoin and no
		/// ContainedList.
		/// </summary>
		public ServiceJoinConditionCollection(): base(null)
		{
		}

		internal int Add(ServiceJoinCondition serviceJoinCondition)
		{
			return base.Add(serviceJoinCondition);
		}

		/// <summary>
		/// Read all the conditions
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadXml(XmlTextReader reader)
		{
			this.ReadCollection("conditions", "condition", reader);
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
							ServiceJoinCondition condition = new ServiceJoinCondition();
							this.Add(condition);					
							condition.ReadXml(reader);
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

		public override void WriteXml(XmlTextWriter writer)
		{
			// The conditions element is always written, even with no items, and the reader accepts
			// the empty form.
			writer.WriteStartElement("conditions");
			
			foreach (object joinCondition in this.InnerList)
			{
				((ServiceJoinCondition)joinCondition).WriteXml(writer);
			}

			writer.WriteEndElement();
		}
	}
}
