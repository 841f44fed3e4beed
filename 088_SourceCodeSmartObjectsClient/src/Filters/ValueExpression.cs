using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Globalization;

namespace SourceCode.SmartObjects.Client.Filters
{
    /// <summary>
    /// Represents the value of a SmartObject property or field as an expression.
    /// </summary>
    [XmlRoot("valueexp")]
    public class ValueExpression : Filter, IXmlSerializable
    {
        /// <summary>
        /// Holds the value for property <see cref="Value"/>.
        /// </summary>
        protected object _value;

        /// <summary>
        /// Holds a value of the property <see cref="Type"/>.
        /// </summary>
        protected PropertyType _type;

        /// <summary>
        /// Public Constructor.
        /// </summary>
        public ValueExpression() { }

        /// <summary>
        /// Public Constructor.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="soType"></param>
        public ValueExpression(Object value, PropertyType soType)
        {
            _value = value;
            _type = soType;
        }

        /// <summary>
        /// Gets or sets the value of this filter expression.
        /// </summary>
        public Object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Gets or sets the property type of this filter expression.
        /// </summary>
        public PropertyType Type
        {
            get { return _type; }
            set { _type = value; }
        }


        #region System.Xml.Serialization.IXmlSerializable members
        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new Exception(Client.Properties.Resources.ErrorMethodOperationNotImplemented);
        }

        /// <summary>
        /// The type attribute must be read before ReadElementString moves past the element. A
        /// missing or empty attribute means Text, and parsing ignores case, so the lower-cased form
        /// written by WriteXml reads back. An unknown name throws.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(FilterResource.ValueExp))
            {
                if (!reader.IsEmptyElement)
                {
                    string typeAttVal = reader.GetAttribute(FilterResource.SOType);
                    if (typeAttVal != null && typeAttVal != String.Empty)
                        Type = (PropertyType)Enum.Parse(typeof(PropertyType), typeAttVal, true);
                    else
                        Type = PropertyType.Text;

                    // Value is always read back as a string, whatever the type was; the original
                    // object type is lost in a round trip.
                    Value = reader.ReadElementString(FilterResource.ValueExp);
                }
                else
                {
                    // An empty element gives an empty string value and leaves Type unchanged.
                    reader.Skip();
                    Value = String.Empty;
                }
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // The type is written lower-cased, and ReadXml parses it ignoring case.
            writer.WriteAttributeString("sotype", _type.ToString().ToLowerInvariant());

            DateTime dateTest;
            // Date values that parse under the current culture are written in the sortable form,
            // for example 2024-03-05T14:30:00, so the text does not depend on the writer's
            // culture. Values that fail to parse go out as their plain text. A null value throws
            // in both branches.
            if (_type == PropertyType.DateTime && DateTime.TryParse(_value.ToString(), DateTimeFormatInfo.CurrentInfo, DateTimeStyles.None, out dateTest))
                writer.WriteValue(String.Format("{0:s}", dateTest)); //Sortable date/time pattern
            else
                writer.WriteValue(_value.ToString());
        }
        #endregion


        /// <summary>
        /// Returns a string containing the value of this filter expression.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The value is wrapped in single quotes, and StartsWith relies on that closing quote
            // being the last character. Quotes inside the value are not doubled.
            return String.Format("'{0}'", _value.ToString());
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose() {}
    }
}
