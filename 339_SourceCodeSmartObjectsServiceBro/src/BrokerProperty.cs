/*
 * Holds a named, typed value with a value behaviour, used in BrokerPackage both as a method
 * parameter and as a SmartObject property. ReadXml fills in the name and type from attributes,
 * WriteInXml writes the name and value, and DeepClone copies through the protected constructor.
 */
using System;
using System.Xml;

using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.ServiceBroker
{
	internal class BrokerProperty
	{
		#region Fields
		private string _name;
		private object _value;
		private PropertyType _propertytype;
		private ValueBehaviour _valueBehaviour;
		#endregion

		#region Constructors
		public BrokerProperty()
		{
			_name = String.Empty;
		}

		/// <summary>
		/// The value object is shared with the source rather than copied; for immutable values such
		/// as strings this makes no difference.
		/// </summary>
		protected BrokerProperty(BrokerProperty progenitor)
		{
			if (progenitor == null) {
				throw new ArgumentNullException("progenitor");
			}
			_name = progenitor._name;
			_propertytype = progenitor._propertytype;
			_value = progenitor._value;
			_valueBehaviour = progenitor._valueBehaviour;
		}
		#endregion

		#region Properties

		public string Name
		{
			get
			{
				return _name;
			}
			internal set
			{
				_name = value;
			}
		}

		public PropertyType Type {
			get {
				return _propertytype;
			}
			internal set {
				_propertytype = value;
			}
		}

		public object Value {
			get {
				return _value;
			}
			set {
				_value = value;
			}
		}

		public ValueBehaviour ValueBehaviour {
			get {
				return _valueBehaviour;
			}
			set {
				_valueBehaviour = value;
			}
		}
		#endregion

		public override String ToString()
		{
			return Name;
		}

		public void Clear()
		{
			Value = null;
		}

		internal void WriteInXml(XmlWriter writer)
		{
			// Writes the value through ToString, so Name "Id" with Value 42 gives <property
			// name="Id"><value>42</value></property>. A null value gives an empty value element.
			writer.WriteStartElement("property");
			writer.WriteAttributeString("name", _name);
			writer.WriteStartElement("value");
			if (Value != null) {
				writer.WriteString(_value.ToString());
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		internal void WriteOutXml(XmlWriter writer, string soName, string soGuid)
		{
		}

		internal BrokerProperty DeepClone()
		{
			return new BrokerProperty(this);
		}

		/// <summary>
		/// Only the name and type attributes are read, the type ignoring case. Every child element
		/// is skipped, so Value keeps what it had. The reader must start on the property element
		/// and ends just after it.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null) {
				throw new ArgumentNullException("reader");
			}
			if (reader.HasAttributes) {
				reader.MoveToFirstAttribute();
				do {
					switch (reader.Name) {
						case "name":
							Name = reader.Value;
							break;
						case "type":
							Type = (PropertyType) System.Enum.Parse(typeof(PropertyType), reader.Value, true);
							break;
					}
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}
			string name = reader.Name;
			bool isempty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (!isempty) {
				while ((reader.NodeType != XmlNodeType.EndElement) && (reader.Name != name)) {
					reader.Skip();
				}
				reader.ReadEndElement();
			}
		}
	}
}
