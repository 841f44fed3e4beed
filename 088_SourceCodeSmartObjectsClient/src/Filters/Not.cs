/*
 * Models the negation of one logical filter, rendered as NOT followed by the operand's text. Its
 * XML form holds the operand inside a predicate wrapper element, serialized by runtime type and
 * read back by resolving the wrapped child's element name to a class. Dispose forwards to the
 * operand, so the node owns it.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client.Filters
{
	#region NotFilterCollection

	[XmlRoot("not")]
	public sealed class Not : LogicalFilter, IXmlSerializable
	{
		#region Fields (1)

		private LogicalFilter _predicate = null;

		#endregion Fields

		#region Constructors (2)

        public Not() : this (null) {}

		public Not(LogicalFilter predicate)
		{
            _predicate = predicate;
		}

		#endregion Constructors
		
		#region Properties (1)

		public LogicalFilter Predicate
		{
            get { return _predicate; }
            set { _predicate = value; }
		}

		#endregion Properties

		#region IXmlSerializable Members (3)

		XmlSchema IXmlSerializable.GetSchema()
		{
			throw new Exception(Resources.ErrorMethodOperationNotImplemented);
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// Nothing is read unless the reader is on the expected root; an empty root or an empty
			// predicate wrapper is skipped, leaving the operand as it was.
			if (reader.IsStartElement(FilterResource.Not))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(FilterResource.Not);

					if (reader.IsStartElement(FilterResource.Predicate))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement(FilterResource.Predicate);
							XmlSerializer serializer = new XmlSerializer(Type.GetType(String.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
							// The cast requires the deserialized operand to be a LogicalFilter;
							// any other type raises InvalidCastException.
							_predicate = (LogicalFilter) serializer.Deserialize(reader);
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

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("predicate");

			if (Predicate != null)
			{
                XmlSerializer serializer = new XmlSerializer(Predicate.GetType());
				serializer.Serialize(writer, Predicate);
			}

			writer.WriteEndElement();
		}

		#endregion IXmlSerializable Members

		#region Methods (2)

		public override string ToString()
		{
			// The predicate must be set; a predicate rendering as x = 1 gives NOT x = 1.
			return String.Format("NOT {0}", Predicate.ToString());
		}

		#endregion Methods Methods

		#region IDisposable Members (1)

		public override void Dispose()
		{
			if (_predicate != null)
			{
				_predicate.Dispose();
			}
		}

		#endregion
	}
	#endregion
}
