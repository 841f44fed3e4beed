/*
 * Filter expression node carrying a literal value and its SoType. It dispatches itself to a
 * FilterBase visitor and reads itself from a valueexp element, whose text becomes the value and
 * whose optional type attribute sets SoType.
 */
using System;

using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
	[XmlRoot("valueexp")]
	public sealed class ValueExp : FilterExp, IXmlSerializable
	{
		private object _value;
		private SoType _sotype;

		internal ValueExp()
		{
		}

		internal ValueExp(object value)
		{
			_value = value;
		}

		public object Value
		{
			get
			{ 
				return _value;
			}

			set
			{ 
				_value = value;
			}
		}

		public SoType SoType
		{
			get
			{
				return _sotype;
			}

			set
			{
				_sotype = value;
			}
		}

		public override string accept(FilterBase filter)
		{
			return filter.visit(this);
		}

		public override string ToString()
		{
			// Wraps the value in single quotes, so 5 renders as '5'; a null value throws here.
			return string.Format("'{0}'", _value.ToString());
		}

		public XmlSchema GetSchema()
		{
		    throw new System.Exception("The method or operation is not implemented.");
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
		    if(reader.IsStartElement(ServiceLookupResource.ValueExp))
		    {
		        if(!reader.IsEmptyElement)
		        {
		            // The attribute is read before ReadElementString, because that call consumes
		            // the whole element.
		            string sotype = reader.GetAttribute(ServiceLookupResource.SOType);

		            // Parsing ignores case; a text that names no SoType member makes Enum.Parse
		            // throw. A missing or empty attribute gives SoType.Default.
		            if(!string.IsNullOrEmpty(sotype))
		                this.SoType = (SoType)Enum.Parse(typeof(SoType), sotype, true);
		            else
		                this.SoType = SoType.Default;

		            // <valueexp>
		            this.Value = reader.ReadElementString(ServiceLookupResource.ValueExp);
		        }
		        else
		        {
		            // An empty <valueexp/> yields an empty string value and leaves SoType
		            // untouched.
		            reader.Skip();

		            this.Value = string.Empty;
		        }
		    }
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
		    throw new System.Exception("The method or operation is not implemented.");
		}
	}
}
