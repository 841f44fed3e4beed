/*
 * Models a prefix match, a property expression on the left and a value expression on the right,
 * rendered as a SQL like with a trailing wildcard. XML round trip wraps each operand in left and
 * right elements written by the operand's own serializer. ReadXml resolves each nested element's
 * name to a type and casts the results to PropertyExpression and ValueExpression. Dispose passes
 * on to whichever operands are set.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client.Filters
{
    /// <summary>
    /// Represents the SQL 'like' expression.
    /// </summary>
    [XmlRoot("startswith")]
    public class StartsWith : LogicalFilter, IXmlSerializable
    {
        /// <summary>
        /// Holds the value for property <see cref="Left"/>.
        /// </summary>
        protected Filter _left;

        /// <summary>
        /// Holds the value for property <see cref="Right"/>.
        /// </summary>
        protected Filter _right;

        /// <summary>
        /// Public Constructor
        /// </summary>
        public StartsWith() : this(null, null) { }

        /// <summary>
        /// Public Constructor
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public StartsWith(Filter left, Filter right)
        {
            _left = left;
            _right = right;
        }

        /// <summary>
        /// Gets or sets the left operand of this logical start with operation.
        /// </summary>
        public Filter Left
        {
            get { return _left; }
            set { _left = value; }
        }

        /// <summary>
        /// Gets or sets the right operand of this logical start with operation.
        /// </summary>
        public Filter Right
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
            // A reader not on the startswith element leaves both operands untouched; an empty
            // startswith element is skipped whole.
            if (reader.IsStartElement(FilterResource.StartsWith))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(FilterResource.StartsWith);

                    // Left must precede right, as WriteXml writes them; an empty left element is
                    // skipped and keeps _left unchanged.
                    if (reader.IsStartElement(FilterResource.Left))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(FilterResource.Left);
                            // The nested element's name, converted by FilterHelper and prefixed
                            // with FilterResource.NameSpace, picks the type; the lookup ignores
                            // case and throws when no type matches.
                            XmlSerializer serializerLeft = new XmlSerializer(Type.GetType(string.Format("{0}.{1}", FilterResource.NameSpace, FilterHelper.ConvertClassTypeName(reader.Name)), true, true));
                            // Although Left accepts any Filter, the XML must hold a
                            // PropertyExpression here, or the cast throws.
                            _left = (PropertyExpression)serializerLeft.Deserialize(reader);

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
                            // Likewise the right operand must deserialize to a ValueExpression.
                            _right = (ValueExpression)serializerRight.Deserialize(reader);

                            //read end tag
                            reader.ReadEndElement();
                        }
                        else
                            reader.Skip();
                    }

                    // Consumes the closing startswith tag so the caller's reader rests past this
                    // element.
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// XmlSerializer writes the startswith root element itself; a null operand yields an empty
        /// wrapper, which ReadXml skips.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("left");
            if (Left != null)
            {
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
            // ValueExpression.ToString wraps its value in single quotes, so the percent sign goes
            // before the closing quote: value abc gives 'abc', then 'abc%', and with left property
            // Name the result is Name like 'abc%'. Both operands must be set.
            string escapedString = Right.ToString();
            return String.Format("{0} like {1}", Left.ToString(), escapedString.Insert(escapedString.Length - 1, "%"));
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            // Null checks let an instance from the parameterless constructor be disposed; a
            // PropertyExpression operand clears its name when disposed.
            if (_left != null)
                _left.Dispose();

            if (_right != null)
                _right.Dispose();
        }
    }

}
