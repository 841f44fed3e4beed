/*
 * Holds the execution blocks of a smart method definition, each tied to a service instance. It
 * maps them to and from a serviceinstances element that has one serviceinstance child per block.
 * Blocks read from XML are appended in document order. RemoveAt disposes a block as it leaves the
 * list.
 */
namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.Xml;
    using SourceCode.Framework;

	/// <summary>
	///  Any classes need read and write XML must implement IXmlTextSerialization interface.
	/// </summary> 

	public class ExecutionBlockCollection :
		ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<SmartMethodDefinition, ExecutionBlock>
	{		
		internal ExecutionBlockCollection (SmartMethodDefinition smartMethodDefinition) : base (smartMethodDefinition)
		{
		}

		public void InsertAt(int index, ExecutionBlock executionBlock)
		{
				base.Insert(index, executionBlock);
		}

		/// <summary>
		/// The block is disposed before it is taken out of the list, so any caller still holding it
		/// after removal has a disposed object.
		/// </summary>
		public void RemoveAt( int index)
		{
            ExecutionBlock item = (ExecutionBlock)this[index];
            if (item != null)
            {
                item.Dispose();
            }
			base.RemoveAt(index);
		}

		internal int Add(ExecutionBlock executionBlock)
		{
			return base.Add(executionBlock);
		}

		internal void Remove(ExecutionBlock executionBlock)
		{
			base.Remove(executionBlock);
		}


		/// <summary>
		/// Returns the service instance of the first block whose instance Guid matches and whose
		/// first service object has exactly this name, compared case-sensitively. Returns null when
		/// no block matches. Each block checked needs a ServiceInstance with at least one service
		/// object.
		/// </summary>
		internal ServiceInstance GetServiceInstanceByGuidandName(Guid serviceInstanceGuid, string serviceObjectName)
		{
			for (int i=0; i<this.Count; i++)
			{
				ExecutionBlock item =(ExecutionBlock)this.InnerList[i];

				if (item.ServiceInstance.Guid == serviceInstanceGuid && item.ServiceInstance.ServiceObjects[0].Name == serviceObjectName)
				{
					return item.ServiceInstance;
				}
			}
			return null;
		}

		internal int GetIndexByName(string executionBlockName)
		{
			return this.GetItemIndexByName(executionBlockName);
		}

		public override void ReadXml(XmlTextReader reader)
		{
			ReadCollection("serviceinstances", "serviceinstance", reader);
		}

		/// <summary>
		/// Leaves the reader where it is when it is not on colName, and skips an empty colName
		/// element. Otherwise each itemName child becomes a new block, which is added before its
		/// own ReadXml fills it.
		/// </summary>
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
							ExecutionBlock item = new ExecutionBlock();
							this.Add(item);
							item.ReadXml(reader);

							// If the item's ReadXml left the reader on the same line and column,
							// it made no progress, so the loop throws here instead of spinning
							// forever.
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
			writer.WriteStartElement("serviceinstances"); 
			foreach(ExecutionBlock item in this.InnerList)
			{
				item.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
