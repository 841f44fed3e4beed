/*
 * Represents an equality comparison between two filter expressions, printed as "left = right". A
 * FilterBase visitor reaches it through accept. XmlSerializer rebuilds its operands through the
 * explicit ReadXml, which reads optional <left> and <right> elements, in that order, inside the
 * root element.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region Equals Class
    [XmlRoot("equals")]
    public sealed class Equals : LogicalFilterExp, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Creates an empty equals object.
        /// </summary>
        public Equals() : this((FilterExp) null, (FilterExp) null)
        {
        }

        /// <summary>
        /// Creates an equals object with the specified values.
        /// </summary>
        public Equals(FilterExp left, FilterExp right)
        {
            // Null operands are accepted, as the parameterless constructor shows; ToString needs
            // both to be set.
            this._left = left;
            this._right = right;
        }

        #endregion Constructors

        #region Public Members

        protected FilterExp _left;
        protected FilterExp _right;

        /// <summary>
        /// The setter is internal, so only code inside the assembly can replace an operand after
        /// construction.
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
        /// Dispatches to the FilterBase.visit overload for Equals and passes its result through.
        /// </summary>
        public override String accept(FilterBase filter)
        {
            return filter.visit(this);
        }

        /// <summary>
        /// Prints the filter as a string.
        /// </summary>
        public override string ToString()
        {
            // With operands printing as Id and 5, the result is Id = 5.
            return String.Format("{0} = {1}", Left.ToString(), Right.ToString());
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
            // The root element name comes from ServiceLookupResource.Equal; on any other element
            // the reader is not moved.
            if (reader.IsStartElement(ServiceLookupResource.Equal)) //<equal>
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.Equal); //<equal>

                    if (reader.IsStartElement(ServiceLookupResource.Left)) //<left>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Left); //<left>

                            // The operand's element name, qualified with the resource namespace,
                            // picks the class; the lookup ignores case and throws on an unknown
                            // name.
                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            // The deserializer reads the entire operand element, so the reader
                            // ends on </left>.
                            _left = (FilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</left>
                        }
                        else
                            reader.Skip(); //<left />
                    }

                    // Reading is forward-only, so <right> is recognised only after any <left>.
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

                    // Expects the closing root tag next; an unread sibling makes this throw an
                    // XmlException.
                    reader.ReadEndElement(); //</equal>
                }
                else
                    reader.Skip(); //<equal/>
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    #endregion Equals Class
}
