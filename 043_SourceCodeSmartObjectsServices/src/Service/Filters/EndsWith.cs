/*
 * Represents an "ends with" comparison between a property and a value. It prints as a like pattern
 * with a leading percent wildcard and can be rebuilt from XML. Visitors reach it through accept.
 * XmlSerializer fills the operands through the explicit ReadXml, which turns each operand's
 * element name into a class and deserializes it with a cached serializer.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region EndsWith Class
    [XmlRoot("endswith")]
    public sealed class EndsWith : LogicalFilterExp, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Creates an empty endswith object.
        /// </summary>
        public EndsWith() : this((PropertyExp) null, (ValueExp) null)
        {
        }

        /// <summary>
        /// Creates an endswith object with the specified values.
        /// </summary>
        public EndsWith(PropertyExp left, ValueExp right)
        {
            // The typed constructor narrows the operands to PropertyExp and ValueExp, but the
            // fields, setters and ReadXml accept any FilterExp.
            this._left = left;
            this._right = right;
        }

        #endregion Constructors

        #region Public Members

        protected FilterExp _left;
        protected FilterExp _right;

        /// <summary>
        /// The setter is internal, so outside the assembly the operands come only from the
        /// constructor or ReadXml.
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
        /// Hands itself to the visit overload for EndsWith and returns that overload's string.
        /// </summary>
        public override String accept(FilterBase filter)
        {
            return filter.visit(this);
        }

        /// <summary>
        /// Prints the filters as string.
        /// </summary>
        public override string ToString()
        {
            String right = Right.ToString();
            // Adds a single wildcard after the first character, so the match is anchored at the
            // end: a value printing as 'abc' becomes '%abc'.
            right = right.Insert(1, "%");
            // For a left operand printing as Name, this yields Name like '%abc'; both operands
            // must be non-null here.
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
            // A reader that is not on <endswith> is left where it is, and nothing is read.
            if (reader.IsStartElement(ServiceLookupResource.EndsWith)) //<endswith>
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.EndsWith); //<endswith>

                    if (reader.IsStartElement(ServiceLookupResource.Left)) //<left>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Left); //<left>

                            // Joins the resource namespace with the operand's element name and
                            // resolves the class ignoring case, throwing if no such type exists.
                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            // The serializer comes from the shared SerializerCache, keyed by the
                            // resolved type's handle.
                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            // After this the reader sits on </left>, which the next call requires.
                            _left = (FilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</left>
                        }
                        else
                            reader.Skip(); //<left />
                    }

                    // <right> is optional but must follow <left>; if it is absent, _right keeps
                    // its earlier value.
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

                    // Throws an XmlException if the reader is not on </endswith>, for example when
                    // children arrive in the wrong order.
                    reader.ReadEndElement(); //</endswith>
                }
                else
                    reader.Skip(); //<endswith />
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    #endregion EndsWith Class
}
