/*
 * Models an equality test between two operands of any Filter type, rendered with an infix equals
 * sign. WriteXml writes left and right wrapper elements, each holding one operand serialized under
 * its runtime type. ReadXml resolves each wrapped child's element name to a class and deserializes
 * it, accepting any Filter. Dispose cascades to both operands, so the node owns them.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client.Filters
{
	#region Equals

	[XmlRoot("equals")]
	public class Equals : LogicalFilter, IXmlSerializable
	{
		#region Fields (2)

		protected Filter _left;
		protected Filter _right;

		#endregion Fields

		#region Constructors (2)

		public Equals() : this(null, null)
		{
		}

		public Equals(Filter left, Filter right)
		{
			_left = left;
			_right = right;
		}

		#endregion Constructors

		#region Properties (2)

		public Filter Left
		{
			get { return _left; }
			set { _left = value; }
		}

		public Filter Right
		{
			get { return _right; }
			set { _right = value; }
		}

		#endregion Properties

		#region IXmlSerializable Members (3)

		XmlSchema IXmlSerializable.GetSchema()
		{
			throw new Exception(Resources.ErrorMethodOperationNotImplemented);
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// Reads nothing unless the reader is on the expected root start element; an empty root
			// is skipped, leaving both operands unchanged.
			if (reader.IsStartElement(FilterResource.Equal))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(FilterResource.Equal);

					if (reader.IsStartElement(FilterResource.Left))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement(FilterResource.Left);
							// reader.Name is now the operand's element name, such as propertyexp,
							// which FilterHelper maps to a class name before the case-insensitive
							// lookup; an unknown name throws.
							XmlSerializer serializer = new XmlSerializer(Type.GetType(String.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
							_left = (Filter) serializer.Deserialize(reader);
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					} 

					if (reader.IsStartElement(FilterResource.Right))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement(FilterResource.Right);
							XmlSerializer serializer = new XmlSerializer(Type.GetType(String.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
							_right = (Filter) serializer.Deserialize(reader);
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					}

					// Consumes the closing root tag so the caller's reader continues at the next
					// node; the wrappers are checked in left-then-right order only.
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
			writer.WriteStartElement("left");
			
			if (Left != null)
			{
				XmlSerializer serializer = new XmlSerializer(Left.GetType());
				serializer.Serialize(writer, Left);
			}

			writer.WriteEndElement();

			writer.WriteStartElement("right");

			if (Right != null)
			{
				XmlSerializer serializer = new XmlSerializer(Right.GetType());
				serializer.Serialize(writer, Right);
			}

			writer.WriteEndElement();
		}

		#endregion IXmlSerializable Members

		#region Methods (2)

		public override string ToString()
		{
			// Both operands must be set; a left rendering as Age and a right rendering as 5 give
			// Age = 5.
			return String.Format("{0} = {1}", Left.ToString(), Right.ToString());
		}

		#endregion Methods Methods
		#region IDisposable Members (1)

		public override void Dispose()
		{
			if (_left != null)
			{
				_left.Dispose();
			}
			if (_right != null)
			{
				_right.Dispose();
			}
		}

		#endregion
	}

	#endregion
}
