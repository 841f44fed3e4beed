/*
 * Keeps the validation rules of a service object method, namely the properties the method
 * requires, and reads and writes them as a "validation" element. Required properties are stored as
 * references to properties of the owning service object, reached through the method passed to the
 * constructor. The method must therefore already belong to a service object whose properties are
 * loaded before ReadXml runs.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SmartObjects
{
	public class ServiceMethodValidation : ContainerXmlTextSerializable
	{
		private List<String> _propNames = new List<String>();
		private ServiceObjectPropertyReferenceCollection _requiredProperties;
		public ServiceMethodValidation(ServiceObjectMethod container)
		{
			// The container is assigned first because ParentServiceObject depends on it.
			Container = container;
			_requiredProperties = new ServiceObjectPropertyReferenceCollection(this);
		}

		public ServiceObject ParentServiceObject
		{
			get
			{
				// Goes through the owning method to its service object, so that method needs a
				// ServiceObject container.
				return ServiceObjectMethod.ServiceObject;
			}
		}

		/// <summary>
		/// List of property names that should be included in the load
		/// </summary>
		public List<String> PropNames
		{
			get { return _propNames; }
			set { _propNames = value; }
		}

		/// <summary>
		/// List of required properties
		/// </summary>
		public ServiceObjectPropertyReferenceCollection RequiredProperties
		{
			get { return _requiredProperties; }
			protected set { _requiredProperties = value; }
		}

		public ServiceObjectMethod ServiceObjectMethod
		{
			get
			{
				return Container as ServiceObjectMethod;
			}
		}

		public override void ReadXml(System.Xml.XmlTextReader reader)
		{
			if (reader.IsStartElement("validation"))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("validation");
					if (!reader.IsEmptyElement)
					{
						if (reader.IsStartElement("requiredproperties"))
						{
							if (!reader.IsEmptyElement)
							{
								reader.ReadStartElement("requiredproperties");
								while (reader.IsStartElement("property"))
								{
									String name = reader.GetAttribute("name");
									// Names are looked up in the parent service object, and a name
									// with no matching property is dropped.
									ServiceObjectProperty prop = ParentServiceObject.Properties[name];
									if (prop != null)
									{
										RequiredProperties.Add(prop);
									}
									// Skip moves past the whole property element, including any
									// content, to the next sibling.
									reader.Skip();
								}
								// Closes "requiredproperties".
								reader.ReadEndElement();
							}
							else
							{
								reader.Skip();
							}
						}
					}
					else
					{
						reader.Skip();
					}
					// Closes "validation".
					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
			return;
		}

		public override void WriteXml(System.Xml.XmlTextWriter writer)
		{
			// The element is always written; without required properties it is empty, and ReadXml
			// skips it.
			writer.WriteStartElement("validation");
			if (RequiredProperties.Count > 0)
			{
				writer.WriteStartElement("requiredproperties");
				foreach (ServiceObjectProperty prop in RequiredProperties)
				{
					writer.WriteStartElement("property");
					writer.WriteAttributeString("name", prop.Name);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
