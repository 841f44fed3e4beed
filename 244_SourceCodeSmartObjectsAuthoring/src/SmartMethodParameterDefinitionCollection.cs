/*
 * Holds the parameters of a smart method definition and rejects any parameter whose name or
 * display name clashes with a property of the owning smart object or with another parameter of the
 * method. Add and Insert both run this check. Reading from the parameters element runs it too,
 * because each parsed parameter goes through Add.
 */
namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.Xml;
    using SourceCode.Framework;

	/// <summary>
	///  Any classes need read and write XML must implement IXmlTextSerialization interface.
	/// </summary> 

	public class SmartMethodParameterDefinitionCollection :
		PersistableObjectCollectionBaseXmlTextSerializable<SmartMethodDefinition, SmartMethodParameterDefinition>
	{
		internal SmartMethodParameterDefinitionCollection(SmartMethodDefinition smartMethod):
			base(smartMethod)
		{
		}

		/// <summary>
		/// With a null parent, CheckDisplayName skips every check.
		/// </summary>
		private SmartMethodParameterDefinitionCollection():
			base(null)
		{
		}

		public override int Add(SmartMethodParameterDefinition item)
		{
			CheckDisplayName(item);

			return base.Add(item);
		}

		public override void Insert(int index, SmartMethodParameterDefinition item)
		{
			CheckDisplayName(item);

			base.Insert(index, item);
		}

		internal int GetIndexByName(string methodName)
		{
			return this.GetItemIndexByName(methodName);
		}

		/// <summary>
		/// The checks run in a fixed order: the smart object's properties by display name, then by
		/// name, then the method's parameters by display name, then by name. The first clash
		/// throws. For example, a parameter whose display name equals a property's display name
		/// fails with ErrorPropertyNameExists, formatted with the smart object's display name and
		/// that display name. The property checks apply only when the method belongs to a smart
		/// object definition.
		/// </summary>
		private void CheckDisplayName(SmartMethodParameterDefinition item)
		{
			string name = item.Name;
			string displayName = item.Metadata.DisplayName;

			if (this.Parent != null)
			{
				SmartMethodDefinition smartMethodDefinition = this.Parent;

				if (smartMethodDefinition.SmartObjectDefinition != null)
				{
					SmartObjectDefinition smartObject = smartMethodDefinition.SmartObjectDefinition;

                    if (smartObject.Properties.ContainsDisplayName(displayName))
                    {
                        throw new Exception(String.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorPropertyNameExists, smartObject.Metadata.DisplayName, displayName));
                    }
                    else if (smartObject.Properties.ContainsName(name))
                    {
                        throw new Exception(String.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorPropertyNameExists, smartObject.Metadata.DisplayName, name));
                    }
				}

				// The item itself is passed to the Parameters checks, not its name strings.
				if (smartMethodDefinition.Parameters.ContainsDisplayName(item))
				{
                    throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNameExists, smartMethodDefinition.Metadata.DisplayName, displayName));
				}
				else if (smartMethodDefinition.Parameters.ContainsName(item))
				{
                    throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNameExists, smartMethodDefinition.Metadata.DisplayName, name));
				}
			}
		}

		public override void ReadXml(XmlTextReader reader)
		{
			ReadCollection("parameters", "parameter", reader);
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
							// Because Add validates, the check sees the new parameter before its
							// ReadXml loads its name and display name.
							SmartMethodParameterDefinition item = new SmartMethodParameterDefinition();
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
			writer.WriteStartElement("parameters"); 
			foreach(SmartMethodParameterDefinition item in this.InnerList)
			{
				item.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
