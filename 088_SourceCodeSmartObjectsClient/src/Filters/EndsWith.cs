/*
 * Models a suffix match between a left and a right operand, rendered as a like clause with a
 * leading wildcard. The XML layout matches the other binary filters: left and right wrapper
 * elements each hold one operand serialized under its runtime type. ReadXml expects a
 * PropertyExpression on the left and a ValueExpression on the right, and Dispose releases both
 * operands.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client.Filters
{
	#region EndsWith

	[XmlRoot("endswith")]
	public class EndsWith : LogicalFilter, IXmlSerializable
	{
		#region Fields (2)

		protected Filter _left;
		protected Filter _right;

		#endregion Fields

		#region Constructors (2)

		public EndsWith() : this(null, null)
		{
		}

		public EndsWith(Filter left, Filter right)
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
			// Returns without reading when the current element isn't the expected root; an empty
			// root is skipped and both operands keep their values.
			if (reader.IsStartElement(FilterResource.EndsWith))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement(FilterResource.EndsWith);

					if (reader.IsStartElement(FilterResource.Left))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement(FilterResource.Left);
							// Inside the wrapper, reader.Name names the child element.
							// FilterHelper maps it to a class name, which is qualified and
							// resolved ignoring case, and the lookup throws if nothing matches.
							XmlSerializer serializer = new XmlSerializer(Type.GetType(String.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
							_left = (PropertyExpression) serializer.Deserialize(reader);
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					} 

					if(reader.IsStartElement(FilterResource.Right))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement(FilterResource.Right);
							XmlSerializer serializer = new XmlSerializer(Type.GetType(String.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
							// The cast narrows input to ValueExpression; another deserialized type
							// raises InvalidCastException.
							_right = (ValueExpression) serializer.Deserialize(reader);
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
			// Only a leading wildcard is inserted, after the first character: a value rendering as
			// 'abc' becomes '%abc', so the clause matches text ending in abc. Both operands must
			// be non-null and the rendered value non-empty.
			string x = Right.ToString();
			return String.Format("{0} like {1}", Left.ToString(), x.Insert(1, "%"));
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
