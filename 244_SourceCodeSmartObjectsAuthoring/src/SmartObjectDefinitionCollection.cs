/*
 * Holds smart object definitions for a publish container. Add replaces any definition that has the
 * same name. The collection writes either plain definition XML or publish XML, and the publish
 * form emits each definition's publish data and then the associations, with composite definitions
 * placed last.
 */
namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.Collections;
	using System.Xml;

	public class SmartObjectDefinitionCollection :
		PersistableObjectCollectionBaseXmlTextSerializable<SmartObjectDefinitionsPublish, SmartObjectDefinition>
	{
		public SmartObjectDefinitionCollection(SmartObjectDefinitionsPublish smartObjectPublish) : base(smartObjectPublish) 
		{
		}

		/// <summary>
		/// A definition whose name matches an existing one ignoring case replaces it. The old entry
		/// is removed and the new one is appended at the end instead of taking the old position.
		/// Insert does no such replacement.
		/// </summary>
		public override int Add(SmartObjectDefinition item)
		{
			if (this.ContainsName(item.Name))
				this.Remove(this[item.Name]);
			return base.Add(item);
		}

		public override void Insert(int index, SmartObjectDefinition item)
		{
			base.Insert(index, item);
		}

		public int GetIndexByName(string systemName)
		{
			return this.GetItemIndexByName(systemName);
		}

		public override void ReadXml(XmlTextReader reader)
		{
			ReadCollection("smartobjectdefinitions", "smartobjectroot", reader);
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
						while (reader.IsStartElement(itemName))
						{
							int position = reader.LinePosition;
							int line = reader.LineNumber;
							// Each definition is added before it is read, so the name check in Add
							// sees the new object before its ReadXml sets its name.
							SmartObjectDefinition item = new SmartObjectDefinition();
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

		public override void WriteXml(XmlTextWriter writer)
		{
			//
			// smart object definitions
			//
			
			writer.WriteStartElement("smartobjectdefinitions");

			foreach (SmartObjectDefinition item in this.InnerList)
			{
				item.WriteXml(writer);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Associations are written in two passes: first every definition with no Composite type,
		/// then the composite definitions in their original order. For example, [A composite, B, C]
		/// gives associations for B, then C, then A.
		/// </summary>
		internal void WritePublishXml(XmlTextWriter writer)
		{
			//
			// smart object definitions
			//

			writer.WriteStartElement("smartobjectspublish");

			foreach (SmartObjectDefinition item in this.InnerList)
			{
				item.WriteSmartObjectPublishXml(writer);
			}

			writer.WriteEndElement();

			//
			// associations
			//

			ArrayList compositeSmartObjects = new ArrayList();

			writer.WriteStartElement("associationspublish");

			foreach (SmartObjectDefinition item in this.InnerList)
			{
				bool skip = false;

				foreach (SmartObjectDefinitionType type in item.Types)
				{
					// One Composite entry among the Types is enough to defer the definition; break
					// stops scanning the rest.
					if (type == SmartObjectDefinitionType.Composite)
					{
						compositeSmartObjects.Add(item);
						skip = true;
						break;
					}
				}

				if (!skip)
				{
					item.WriteAssociationsPublishXml(writer);
				}
			}

			//
			// finally write out all composite smartobjects
			//

			foreach (SmartObjectDefinition item in compositeSmartObjects)
			{
				item.WriteAssociationsPublishXml(writer);
			}

			writer.WriteEndElement();
		}
	}
}
