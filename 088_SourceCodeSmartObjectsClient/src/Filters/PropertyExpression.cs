using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client.Filters
{
    /// <summary>
    /// Represents a SmartObject property as an expression.
    /// </summary>
    [XmlRoot("propertyexp")]
    public class PropertyExpression : Filter, IXmlSerializable
    {
        /// <summary>
        /// Holds the value for property <see cref="Name"/>.
        /// </summary>
        protected string _name;

        /// <summary>
        /// Holds the value for property <see cref="Type"/>.
        /// </summary>
        protected PropertyType _type;

        /// <summary>
        /// Public Constructor.
        /// </summary>
        public PropertyExpression() { }

        /// <summary>
        /// Public Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public PropertyExpression(string name, PropertyType type)
        {
            _name = name;
            _type = type;
        }

        /// <summary>
        /// Gets or sets the property name of this filter expression .
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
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
            throw new Exception(Resources.ErrorMethodOperationNotImplemented);
        }

        /// <summary>
        /// Reads back the name and sotype attributes written by WriteXml; Type keeps its default
        /// when no sotype attribute is present.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(FilterResource.PropertyExp))
            {
                string soType = reader.GetAttribute("sotype");
                if (!string.IsNullOrEmpty(soType))
                    Type = (PropertyType)Enum.Parse(typeof(PropertyType), soType, true);
                if (!reader.IsEmptyElement)
                {
                    // The attribute has to be read before ReadStartElement moves the reader past
                    // the start tag.
                    Name = reader.GetAttribute(FilterResource.Name);
                    // read start property tag
                    reader.ReadStartElement(FilterResource.PropertyExp);

                    // read end property tag
                    reader.ReadEndElement();
                }
                else
                {
                    Name = reader.GetAttribute(FilterResource.Name);
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Writes attributes only, so the element always comes out with no content. The type is
        /// written with its enum casing, while ValueExpression writes its type lower-cased.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteStartAttribute("name");
            writer.WriteValue(_name);
            writer.WriteEndAttribute();
            writer.WriteStartAttribute("sotype");
            writer.WriteValue(_type.ToString());
            writer.WriteEndAttribute();
        }
        #endregion


        /// <summary>
        /// Returns a string containing current property expression.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Prints the bare name, unquoted, for use as the left side of a where-clause term.
            return _name;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // Dispose only blanks the name; the instance can still be used after it.
            _name = string.Empty;
        }
    }
}
