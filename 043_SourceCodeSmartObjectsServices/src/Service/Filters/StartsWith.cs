/*
 * Logical filter node for "property starts with value". The left side holds the property
 * expression and the right side holds the value. ReadXml rebuilds both sides from left and right
 * child elements, resolving each child's element name to a class and deserializing it through the
 * shared SerializerCache. ToString renders a SQL-style like pattern.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
	[XmlRoot("startswith")]
	public sealed class StartsWith : LogicalFilterExp, IXmlSerializable
	{
		protected FilterExp _left;
		protected FilterExp _right;

		public StartsWith()
			: this(null, null)
		{ }

		/// <summary>
		/// Typed to PropertyExp and ValueExp, though the fields and the internal setters accept any
		/// FilterExp.
		/// </summary>
		public StartsWith(PropertyExp left, ValueExp right)
		{
			_left = left;
			_right = right;
		}

		public FilterExp Left
		{
			get
			{
				return _left;
			}

			internal set
			{
				_left = value;
			}
		}

		public FilterExp Right
		{
			get
			{
				return _right;
			}

			internal set
			{
				_right = value;
			}
		}

		public override string accept(FilterBase filter)
		{
			return filter.visit(this);
		}

		public override string ToString()
		{
			string val = Right.ToString();

			// Inserts % before the last character of the right side, so a ValueExp holding abc
			// ('abc') turns Name into "Name like 'abc%'".
			return string.Format("{0} like {1}", Left.ToString(), val.Insert(val.Length - 1, "%"));
		}

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// Expects <startswith><left>…</left><right>…</right></startswith>; if the reader is
			// elsewhere nothing is read.
			if (reader.IsStartElement(ServiceLookupResource.StartsWith))
			{
				if (!reader.IsEmptyElement)
				{
					// <startswith>
					reader.ReadStartElement(ServiceLookupResource.StartsWith);

					// Left is optional. When it is absent, or when the reader is elsewhere, _left
					// keeps its prior value.
					if (reader.IsStartElement(ServiceLookupResource.Left))
					{
						if (!reader.IsEmptyElement)
						{
							// Advance Reader passing <left>
							reader.ReadStartElement(ServiceLookupResource.Left);

							// <propertyexp>
							Type type = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name), true, true);

							// The child element name, for example propertyexp, is joined to a
							// namespace prefix from resources and resolved ignoring case. An
							// unknown name throws, because throwOnError is true.
							XmlSerializer serializer = SerializerCache.Instance.GetSerializer(type.TypeHandle);

							this._left = (FilterExp)serializer.Deserialize(reader);

							// Advance Reader passing </left>
							reader.ReadEndElement();
						}
						else
						{
							// An empty <left/> is passed over and _left is left unchanged.
							reader.Skip();
						}
					}

					// Right is read the same way and must come after left; its child is typically
					// valueexp.
					if (reader.IsStartElement(ServiceLookupResource.Right))
					{
						if (!reader.IsEmptyElement)
						{
							// Advance Reader passing <right>
							reader.ReadStartElement(ServiceLookupResource.Right);

							// <valueexp>
							Type type = Type.GetType(String.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name), true, true);

							XmlSerializer serializer = SerializerCache.Instance.GetSerializer(type.TypeHandle);

							this._right = (FilterExp)serializer.Deserialize(reader);

							// Advance Reader passing </right>
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					}

					// Advance Reader passing </startswith>
					reader.ReadEndElement();
				}
				else
				{
					// An empty <startswith/> is skipped and both sides keep their current values.
					reader.Skip();
				}
			}
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#endregion
	}
}
