/*
 * Models a conjunction of two logical filters, so filter trees can nest. Through IXmlSerializable,
 * WriteXml emits left and right wrapper elements, each holding one operand serialized by its
 * runtime type. ReadXml resolves each wrapped child's element name to a type and deserializes it.
 * ToString gives infix text, and Dispose cascades to both operands, so the node owns what it
 * holds.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client.Filters
{
	#region And

	[XmlRoot("and")]
	public class And : LogicalFilter, IXmlSerializable
	{
		#region Fields (2)

		protected LogicalFilter _left;
		protected LogicalFilter _right;

		#endregion Fields

		#region Constructors (2)

		public And() : this(null, null)
		{
		}

		public And(LogicalFilter left, LogicalFilter right)
		{
			_left = left;
			_right = right;
		}

		#endregion Constructors

		#region Properties (2)

		public LogicalFilter Left
		{
			get { return _left; }
			set { _left = value; }
		}

		public LogicalFilter Right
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
			// Does nothing unless the reader sits on the expected start element; an empty element
			// is skipped and leaves both operands at their current values.
			if (reader.IsStartElement(FilterResource.And))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(FilterResource.And);

					if (reader.IsStartElement(FilterResource.Left))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement(FilterResource.Left);
							// Once the wrapper's start tag is consumed, reader.Name is the child's
							// element name. It is mapped to a class name, qualified with the
							// resource namespace and looked up ignoring case, and the lookup
							// throws if no type matches.
							XmlSerializer serializer = new XmlSerializer(Type.GetType(String.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
							_left = (LogicalFilter) serializer.Deserialize(reader);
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
							_right = (LogicalFilter) serializer.Deserialize(reader);
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					}

					// Consumes the closing tag so the outer reader resumes at the next node; the
					// wrappers are only picked up in left-then-right order.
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
			return String.Format("{0} and {1}", Left.ToString(), Right.ToString());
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
