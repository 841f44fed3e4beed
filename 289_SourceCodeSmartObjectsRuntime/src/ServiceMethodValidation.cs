/*
 * Keeps the set of service object properties that a service object method requires, and moves it
 * to and from XML as a validation element holding property entries that carry only a name. Reading
 * resolves each name against the properties of the method's parent service object, reached through
 * Container, so the method must be the container and its service object's properties must already
 * be loaded before ReadXml runs. Writing emits the names back, and leaves out the
 * requiredproperties element when the set is empty.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using SourceCode.Data;
using SourceCode.SmartObjects.Authoring;


namespace SourceCode.SmartObjects.Runtime
{
	/// <summary>
	/// Validation for service methods
	/// </summary>
	public class ServiceMethodValidation : ContainerXmlTextSerializable
	{
		#region Constructors

		/// <summary>
		/// Container is assigned before the collection is built, because ServiceObjectMethod and
		/// ParentServiceObject read it and the collection receives this object as its own
		/// container.
		/// </summary>
		internal ServiceMethodValidation(ServiceObjectMethod container)
		{
			this.Container = container;
			_requiredProperties = new ServiceObjectPropertyReferenceCollection(this);
		}


		#endregion

		#region Fields & Properties
		private ServiceObjectPropertyReferenceCollection _requiredProperties;
		/// <summary>
		/// Gets the required properties.
		/// </summary>
		/// <value>The required properties.</value>
		public ServiceObjectPropertyReferenceCollection RequiredProperties
		{
			get { return _requiredProperties; }
			protected set { _requiredProperties = value; }
		}

		/// <summary>
		/// Goes through ServiceObjectMethod, which is null when Container is not a
		/// ServiceObjectMethod, so reading this property then throws NullReferenceException.
		/// </summary>
		private ServiceObject ParentServiceObject
		{
			get { return this.ServiceObjectMethod.ServiceObject; }
		}


		private List<string> _propNames = new List<string>();
		internal List<string> PropNames
		{
			get { return _propNames; }
			set { _propNames = value; }
		}

		public ServiceObjectMethod ServiceObjectMethod
		{
			get
			{
				return Container as ServiceObjectMethod;
			}
		}
		#endregion

		#region Methods
		#region Xml Serializable
		/// <summary>
		/// Reads the XML.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		public override void ReadXml(XmlTextReader reader)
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
								// Stops at the first node that is not a property start element,
								// normally the closing requiredproperties tag. A name that
								// GetIndexByName cannot find returns -1 and is dropped, and Skip
								// moves past each entry along with any children it has.
								while (reader.IsStartElement("property"))
								{
									string propName = reader.GetAttribute("name");

									int index = this.ParentServiceObject.Properties.GetIndexByName(propName);

									if (index != -1)
									{
										ServiceObjectProperty property = (ServiceObjectProperty) this.ParentServiceObject.Properties[index];
										this.RequiredProperties.Add((ContainerXmlTextSerializable)property);
									}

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
					else
					{
						reader.Skip();
					}

					// Consumes the closing validation tag, so requiredproperties is expected to be
					// the last child read.
					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
		}

		/// <summary>
		/// Clears the current object of its content.
		/// </summary>
		public override void Dispose()
		{
			if (this._propNames != null)
			{
				this._propNames.Clear();
			}
		}


		/// <summary>
		/// Writes the XML.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <returns></returns>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("validation");
			if (this.RequiredProperties.Count > 0)
			{
				writer.WriteStartElement("requiredproperties");
				foreach (ServiceObjectProperty property in this.RequiredProperties)
				{
					writer.WriteStartElement("property");
					writer.WriteAttributeString("name", property.Name);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		#endregion
		#endregion
	}
}
