/*
 * Models a test that a single operand has no value, rendered with a trailing IS NULL. Its XML form
 * holds the operand in one property wrapper element, serialized by runtime type and read back by
 * resolving the child's element name to a class. Unlike the binary filters, its IXmlSerializable
 * methods are public. WriteXml and ToString both call into the operand, so it must be set before
 * either runs.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client.Filters
{
	#region IsNull

	[XmlRoot("isnull")]
	public class IsNull : LogicalFilter, IXmlSerializable
	{
		#region Fields (1)

		private Filter _filter = null;

		#endregion Fields

		#region Constructors (2)

		public IsNull()
		{
		}

        public IsNull(Filter filter)
        {
            _filter = filter;
        }

		#endregion

		#region Properties (2)

		public PropertyExpression PropertyExp
		{
			// Returns null when the stored operand is not a PropertyExpression; the setter stores
			// into the same field as Filter.
			get { return this.Filter as PropertyExpression; }
			set { this.Filter = value; }
		}

		public Filter Filter
		{
			get { return _filter; }
			set { _filter = value; }
		}

		#endregion

		#region IXmlSerializable Members (3)

		public XmlSchema GetSchema()
		{
			throw new Exception(Resources.ErrorMethodOperationNotImplemented);
		}

		public void ReadXml(XmlReader reader)
		{
			if (reader.IsStartElement(FilterResource.IsNull))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(FilterResource.IsNull);

					if (reader.IsStartElement(FilterResource.Property))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement(FilterResource.Property);

							// After the wrapper's start tag, reader.Name is the operand's element
							// name, which is mapped and resolved ignoring case; unknown names
							// throw.
							XmlSerializer serializer = new XmlSerializer(Type.GetType(String.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
							_filter = (Filter)serializer.Deserialize(reader);

							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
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

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("property");

			XmlSerializer serializer = new XmlSerializer(_filter.GetType());
			serializer.Serialize(writer, _filter);

			writer.WriteEndElement();
		}

		#endregion IXmlSerializable Members

        #region Methods (2)

		public override string ToString()
		{
			return String.Format("{0} IS NULL", _filter.ToString());
		}

		#endregion Methods Methods

		#region IDisposable Members (1)

        public override void Dispose()
		{
            // Disposes the operand only when one is set, so disposing an empty node does nothing.
            if (_filter != null)
                _filter.Dispose();
		}

		#endregion
	}
	#endregion
}
