/*
 * Represents a "contains" comparison between two filter expressions. It prints as a like pattern
 * with the right operand wrapped in percent wildcards, and it can be rebuilt from XML. A
 * FilterBase visitor reaches it through accept. XmlSerializer fills the two operands through the
 * explicit ReadXml, which turns each operand's element name into a class and deserializes it with
 * a serializer taken from SerializerCache.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region Contains Class
    /// <summary>
    /// Matches the left operand against the right operand wrapped in '%' wildcards.
    /// </summary>
    [XmlRoot("contains")]
    public sealed class Contains : LogicalFilterExp, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Creates an empty contains object.
        /// </summary>
        public Contains() : this((FilterExp) null, (FilterExp) null)
        {
        }

        /// <summary>
        /// Creates a contains object with the specified value.
        /// </summary>
        public Contains(FilterExp left, FilterExp right)
        {
            // Either operand may be null, as the parameterless constructor passes, but ToString
            // calls ToString on both, so both must be set before it is used.
            this._left = left;
            this._right = right;
        }

        #endregion Constructors

        #region Public Members

        /// <summary>
        /// Set by the constructor, the internal setters or ReadXml; nothing here checks them for
        /// null.
        /// </summary>
        protected FilterExp _left;
        protected FilterExp _right;

        /// <summary>
        /// The setter is internal, so code outside the assembly can set the operands only through
        /// the constructor or XML deserialization.
        /// </summary>
        public FilterExp Left
        {
            get { return this._left; }
            internal set { this._left = value; }
        }

        public FilterExp Right
        {
            get { return this._right; }
            internal set { this._right = value; }
        }

        #region Methods

        /// <summary>
        /// Passes itself to filter.visit, so the visit overload for Contains does the work, and its
        /// string is returned unchanged.
        /// </summary>
        public override String accept(FilterBase filter)
        {
            return filter.visit(this);
        }

        /// <summary>
        /// Prints the filter as string.
        /// </summary>
        public override string ToString()
        {
            // Inserts after the first character, which assumes Right prints inside one-character
            // delimiters: a right operand printing as 'abc' becomes '%abc'.
            String right = Right.ToString().Insert(1, "%");
            // Inserts before the last character: '%abc' has length 6, so index 5 gives '%abc%'.
            right = right.Insert(right.Length - 1, "%");
            // With a left operand printing as Name, the result is Name like '%abc%'.
            return String.Format("{0} like {1}", Left.ToString(), right);
        }

        #endregion Methods

        #endregion

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // If the reader is not on the expected root element, the method returns without moving
            // the reader.
            if (reader.IsStartElement(ServiceLookupResource.Contains)) //<contains>
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.Contains); //<contains>

                    if (reader.IsStartElement(ServiceLookupResource.Left)) //<left>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Left); //<left>

                            // The element name inside <left> is appended to the resource namespace
                            // and looked up ignoring case; an unknown name throws instead of
                            // returning null.
                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            // Deserialize consumes the whole operand element, leaving the reader
                            // on </left> for the ReadEndElement that follows.
                            _left = (FilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</left>
                        }
                        else
                            reader.Skip(); //<left />
                    }

                    // Operands are read strictly in order: a missing <right> leaves the field as
                    // it was, and a <left> placed after <right> is never read.
                    if (reader.IsStartElement(ServiceLookupResource.Right)) //<right>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Right); //<right>

                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            _right = (FilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</right>
                        }
                        else
                            reader.Skip(); //<right />
                    }

                    // Requires the reader to be on </contains>, so any leftover child, such as a
                    // <left> after <right>, makes this throw an XmlException.
                    reader.ReadEndElement(); //</contains>
                }
                else
                    reader.Skip(); //<contains />
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    #endregion Contains Class
}
