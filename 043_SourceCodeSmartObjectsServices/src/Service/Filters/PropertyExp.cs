/*
 * Filter expression node that names a property. It dispatches itself to a FilterBase visitor and
 * reads itself from a propertyexp element whose name attribute holds the property name.
 */
using System;

using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
	[XmlRoot("propertyexp")]
	public class PropertyExp : FilterExp, IXmlSerializable
	{
		protected string _name;

		/// <summary>
		/// Defaults to an empty name rather than null.
		/// </summary>
		public PropertyExp() : this(String.Empty) { }

		public PropertyExp(string name)
		{
			_name = name;
		}

		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
			}
		}

		/// <summary>
		/// Returns the bare name, which StartsWith places on the left of its "like" text.
		/// </summary>
		public override string ToString()
		{
			return _name;
		}

		public override string accept(FilterBase filter)
		{
			return filter.visit(this);
		}

		public XmlSchema GetSchema()
		{
		    throw new System.Exception("The method or operation is not implemented.");
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
		    // When the reader is not on a propertyexp start element, nothing is consumed and the
		    // name stays as it was.
		    if(reader.IsStartElement(ServiceLookupResource.PropertyExp))
		    {
		        // Both branches read the name attribute first, because ReadStartElement and Skip
		        // move the reader off the element.
		        if(!reader.IsEmptyElement)
		        {
		            // Retrieve name attribute
		            _name = reader.GetAttribute(ServiceLookupResource.Name);

		            // <propertyexp>
		            reader.ReadStartElement(ServiceLookupResource.PropertyExp);

		            // </propertyexp>
		            reader.ReadEndElement();
		        }
		        else
		        {
		            _name = reader.GetAttribute(ServiceLookupResource.Name);

		            // <propertyexp>
		            reader.Skip();
		        }

		    }
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
		    // Writes only the name attribute; XmlSerializer writes the enclosing element around an
		    // IXmlSerializable.
		    writer.WriteAttributeString(ServiceLookupResource.Name, _name);
		}
	}
}
