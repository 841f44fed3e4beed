/*
 * Holds the property definitions of a SmartObject or an association object and keeps dependent
 * structures in step with it. Add and Insert reject a duplicate Name and any name or display-name
 * clash before the base collection stores the item. UpdateSmartObject prunes service object
 * properties whose mappings point to names no longer in the collection. Swap reorders the matching
 * entries in the extending object and in each execution block's service object after swapping
 * here. XML is a <properties> element with <property> children.
 */
using System;
using SourceCode.Framework;
using System.Collections.Generic;
using System.Xml;
using SourceCode.SmartObjects.Authoring.Properties;

namespace SourceCode.SmartObjects.Authoring
{
	public class SmartPropertyDefinitionCollection :
		PersistableObjectCollectionBaseXmlTextSerializable<PersistableContainerObjectXmlTextSerializable, SmartPropertyDefinition>
	{
		public SmartPropertyDefinitionCollection(SmartObjectDefinition smartObject)
			: base(smartObject)
		{}

		internal SmartPropertyDefinitionCollection(AssociationSmartObject associationsSmartObject)
			: base(associationsSmartObject)
		{}

		public override int Add(SmartPropertyDefinition item)
		{
			// The checks run before base.Add, so a rejected item is never stored. Name uniqueness
			// is checked first, then the name and display-name clashes.
			if (GetItemIndexByName(item.Name) != -1)
			{
				throw new Exception(string.Format(Resources.ErrorObjectNameNotUnique, item.Name));
			}

			CheckDisplayName(item);

			return base.Add(item);
		}

		public override void Insert(int index, SmartPropertyDefinition item)
		{
			if (GetItemIndexByName(item.Name) != -1)
			{
				throw new Exception(string.Format(Resources.ErrorObjectNameNotUnique, item.Name));
			}

			CheckDisplayName(item);

			base.Insert(index, item);
		}

		/// <summary>
		/// Returns -1 when no property has that name, which UpdateSmartObject relies on to spot
		/// removed properties.
		/// </summary>
		public int GetIndexByName(string systemName)
		{
			return GetItemIndexByName(systemName);
		}

		/// <summary>
		/// Only acts when the parent is a SmartObjectDefinition, so association collections are
		/// left as they are. Each execution block is pruned through its first service object.
		/// </summary>
		public void UpdateSmartObject()
		{
			// dealing with removals
			if (Parent is SmartObjectDefinition)
			{
				foreach (SmartMethodDefinition method in ((SmartObjectDefinition)Parent).Methods)
				{
					// only one service object per exection block supported atm
					foreach (ExecutionBlock eb in method.ExecutionBlocks)
					{
						ServiceObject serviceObject = eb.ServiceInstance.ServiceObjects[0];
						
						// The loop runs over ToArray snapshots because matching entries are
						// removed from the live collections while it runs.
						foreach (ServiceObjectProperty p in serviceObject.Properties.ToArray())
						{
							if (p is XmlServiceObjectProperty)
							{
								XmlServiceObjectProperty c = (XmlServiceObjectProperty)p;
								foreach (Mapping map in c.Mappings.ToArray())
								{
									// The whole Xml property is removed as soon as any one of its
									// property mappings points to a missing property.
									if (map.MappingType == PropertyMappingType.Property && GetIndexByName(map.Name) == -1)
									{
										c.Mappings.Remove(map);
										serviceObject.Properties.Remove(c);
										serviceObject.Methods.RemoveServiceObjectProperty(c);
									}
								}
							}
							
							// need additioinal check since they are of different types
							if (p.Map != null && p.Map.MappingType == PropertyMappingType.Property && GetIndexByName(p.Map.Name) == -1)
							{
								serviceObject.Properties.Remove(p);
								serviceObject.Methods.RemoveServiceObjectProperty(p);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Swaps the two items here first. It then swaps their extend entries, found by Name, but
		/// only if both exist. In each execution block's first service object it swaps the
		/// properties mapped to the two names, through any Xml mapping or the single Map. When
		/// several properties map to one name, the last one found is used, and nothing is swapped
		/// where either side is missing.
		/// </summary>
		public override void Swap(PersistableContainerObjectXmlTextSerializable firstObject, PersistableContainerObjectXmlTextSerializable secondObject)
		{	
		
			base.Swap(firstObject, secondObject);
			
			// need to swap the properties in extended object definition...
			if (Parent is SmartObjectDefinition)
			{
				SmartObjectDefinition parent = Parent as SmartObjectDefinition;
				
				// only if an extended object exists..
				if (parent.ExtendingObject != null)
				{
				    ExtendObjectProperty propertyToMove = null;
				    ExtendObjectProperty propertyToPush = null;
				
				    foreach (ExtendObjectProperty eprop in parent.ExtendingObject.Properties) 
				    {
				    	if (eprop.Name == firstObject.Name)
				            propertyToMove = eprop;
				        if (eprop.Name == secondObject.Name)
				            propertyToPush = eprop;
				    }
				
				    if (propertyToMove != null && propertyToPush != null)
				    {
				        parent.ExtendingObject.Properties.Swap(propertyToMove, propertyToPush);
				    }
				}
				
				// also need to swap properties in service object definitions
				foreach (SmartMethodDefinition method in parent.Methods)
				{
					// only one service object per exection block supported atm,
					// also a different subset of properties depending on whether this is a mapping or not
					foreach (ExecutionBlock eb in method.ExecutionBlocks)
					{
						ServiceObject serviceObject = eb.ServiceInstance.ServiceObjects[0];
						ServiceObjectProperty propToMove = null;
        				ServiceObjectProperty propToPush = null;
        				foreach (ServiceObjectProperty p in serviceObject.Properties)
        				{
        				    if (p is XmlServiceObjectProperty)
        				    {
        				    	foreach (Mapping map in ((XmlServiceObjectProperty)p).Mappings)
        				    	{
        				    		if (map.MappingType == PropertyMappingType.Property && map.Name == firstObject.Name)
        				    			propToMove = p;
        				    		if (map.MappingType == PropertyMappingType.Property && map.Name == secondObject.Name)
        				    			propToPush = p;
        				    	}
        				    }
							else if (p.Map != null)
							{
    							if (p.Map.MappingType == PropertyMappingType.Property && p.Map.Name == firstObject.Name)
    						        propToMove = p;
    						    if (p.Map.MappingType == PropertyMappingType.Property && p.Map.Name == secondObject.Name)
    						        propToPush = p;
							}
				        }
				
				        if (propToMove != null && propToPush != null)
				        {
				        	serviceObject.Properties.Swap(propToMove, propToPush);
				        }
					}
				}
			}
		}

		/// <summary>
		/// Applies the same clash order as the check in SmartPropertyDefinition, but it searches
		/// parameters by the raw name and display-name strings and does not skip unnamed items. It
		/// runs only when the parent is a SmartObjectDefinition.
		/// </summary>
		private void CheckDisplayName(SmartPropertyDefinition item)
		{
			if (Parent is SmartObjectDefinition)
			{
				SmartObjectDefinition container = Parent as SmartObjectDefinition;
				
				string name = item.Name;
				string displayName = item.Metadata.DisplayName;
				
				foreach (SmartMethodDefinition M in container.Methods)
				{
					//Check DisplayName against parameters
					if (M.Parameters.ContainsDisplayName(displayName))
					{
						throw new Exception(
							string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNameExists,
							              container.Metadata.DisplayName, displayName));
					}

					//Check name against parameters
					if (M.Parameters.ContainsName(name))
					{
						throw new Exception(
							string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNameExists,
							              container.Metadata.DisplayName, name));
					}
				}
				
				//Check DisplayName against other properties
				if (ContainsDisplayName(item))
				{
					throw new Exception(
						string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorPropertyNameExists,
						              container.Metadata.DisplayName, displayName));
				}

				//Check Name against other properties
				if (ContainsName(item))
				{
					throw new Exception(
						string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorPropertyNameExists,
						              container.Metadata.DisplayName, name));
				}
			}
		}
		
		public override void ReadXml(XmlTextReader reader)
		{
			this.ReadCollection("properties", "property", reader);
		}

		/// <summary>
		/// An empty &lt;properties/&gt; is skipped. Otherwise each &lt;property&gt; child is added
		/// to the collection while still blank and then read in place. A read that leaves the
		/// reader at the same line and column throws, because the loop would otherwise never
		/// advance.
		/// </summary>
		private void ReadCollection(string colName, string itemName, XmlTextReader reader)
		{
			if (reader.IsStartElement(colName))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement();
					// A first child that is self-closing and has no attributes is skipped, and the
					// item loop is not entered at all.
					if ((reader.IsEmptyElement && (reader.AttributeCount <= 0)))
					{
						reader.Skip();
					}
					else
					{
						while (reader.IsStartElement(itemName))
						{
							int linePos = reader.LinePosition;
							int lineNum = reader.LineNumber;
							SmartPropertyDefinition item = new SmartPropertyDefinition();
							Add(item);
							item.ReadXml(reader);
							if ((linePos == reader.LinePosition) && (lineNum == reader.LineNumber))
							{
								throw new Exception(string.Format("Error intenal loop: {0}", GetItemType().ToString()));
							}
						}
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
		/// Items are written in list order, so the order produced by Insert and Swap is what gets
		/// saved and read back.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("properties");
			foreach (SmartPropertyDefinition item in base.InnerList)
			{
				item.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
