/*
 * Joins two logical filters with OR, renders them as a SQL-style where fragment and round-trips
 * them through XML. Each operand is serialized by its own runtime type inside left and right
 * wrapper elements. ReadXml rebuilds each operand by mapping the nested element's name to a filter
 * type, so nested filter trees of any depth survive a round trip.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client.Filters
{
    /// <summary>
    /// Represents a logical Boolean OR operation.
    /// </summary>
    [XmlRoot("or")]
    public class Or : LogicalFilter, IXmlSerializable
    {
        /// <summary>
        /// Either operand may be null: the parameterless constructor leaves both null, and WriteXml
        /// then writes an empty wrapper.
        /// </summary>
        private LogicalFilter _left;
        private LogicalFilter _right;

        /// <summary>
        /// Public Constructor.
        /// </summary>
        public Or() : this(null, null) { }

        /// <summary>
        /// Public Constructor.
        /// </summary>
        public Or(LogicalFilter left, LogicalFilter right)
        {
            _left = left;
            _right = right;
        }

        /// <summary>
        /// Gets or sets the left operand of this logical OR operation.
        /// </summary>
        public LogicalFilter Left
        {
            get { return _left; }
            set { _left = value; }
        }

        /// <summary>
        /// Gets or sets the right operand of this logical OR operation.
        /// </summary>
        public LogicalFilter Right
        {
            get { return _right; }
            set { _right = value; }
        }


        #region System.Xml.Serialization.IXmlSerializable members

        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new Exception(Resources.ErrorMethodOperationNotImplemented);
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // A reader not on the or element leaves both operands untouched; an empty or element
            // is skipped whole.
            if (reader.IsStartElement(FilterResource.Or))
            {
                if (!reader.IsEmptyElement)
                {
                    // read start tag
                    reader.ReadStartElement(FilterResource.Or);

                    // Left must come before right, the order WriteXml uses; an empty left element
                    // is skipped and keeps _left as it was.
                    if (reader.IsStartElement(FilterResource.Left))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(FilterResource.Left);
                            // Inside left the reader sits on the nested filter's element, so its
                            // name, converted by FilterHelper and prefixed with
                            // FilterResource.NameSpace, picks the type; Type.GetType ignores case
                            // and throws when nothing matches.
                            XmlSerializer serializerLeft = new XmlSerializer(Type.GetType(string.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
                            _left = (LogicalFilter)serializerLeft.Deserialize(reader);

                            //read end tag
                            reader.ReadEndElement();
                        }
                        else
                            reader.Skip();
                    }

                    if (reader.IsStartElement(FilterResource.Right))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(FilterResource.Right);
                            XmlSerializer serializerRight = new XmlSerializer(Type.GetType(string.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
                            _right = (LogicalFilter)serializerRight.Deserialize(reader);

                            //read end tag
                            reader.ReadEndElement();
                        }
                        else
                            reader.Skip();
                    }

                    // read end tag
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// XmlSerializer writes the or root element from the XmlRoot attribute; this writes only
        /// the two wrappers inside it.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("left");
            if (Left != null)
            {
                // Serializing by runtime type lets a nested Or or StartsWith write its own root
                // element, which ReadXml reads back by name.
                XmlSerializer leftSerializer = new XmlSerializer(Left.GetType());
                leftSerializer.Serialize(writer, Left);
            }
            writer.WriteEndElement();
            writer.WriteStartElement("right");
            if (Right != null)
            {
                XmlSerializer rightSerializer = new XmlSerializer(Right.GetType());
                rightSerializer.Serialize(writer, Right);
            }
            writer.WriteEndElement();
        }

        #endregion


        /// <summary>
        /// Returns a string containing filter expression in SQL-where clause format.
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Both operands must be set, and no parentheses are added: left "a like 'b%'" and
            // right "c like 'd%'" give "a like 'b%' or c like 'd%'".
            return String.Format("{0} or {1}", Left.ToString(), Right.ToString());
        }

        /// <summary>
        /// Disposes this instance. This method is not implemented.
        /// </summary>
        public override void Dispose()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
