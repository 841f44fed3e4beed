/*
 * Represents a one-operand "is null" test on a filter expression, printed as "X IS NULL".
 * Construction is internal to the assembly. XmlSerializer fills the operand from a <property>
 * element through the explicit ReadXml, and visitors reach the node through accept.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    [XmlRoot("isnull")]
    public sealed class IsNull : LogicalFilterExp, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Creates an empty isnull object.
        /// </summary>
        internal IsNull()
            : this((FilterExp) null)
        {
        }

        /// <summary>
        /// Creates an isnull object with a value.
        /// </summary>
        internal IsNull(FilterExp property)
        {
            // A null operand is accepted here, but ToString then fails because it calls
            // Property.ToString().
            this._property = property;
        }

        #endregion Constructors

        #region Public Members

        /// <summary>
        /// The only operand; unlike the binary comparison nodes, it has a public setter.
        /// </summary>
        private FilterExp _property;

        /// <summary>
        /// Gets or sets the property.
        /// </summary>
        public FilterExp Property
        {
            get { return this._property; }
            set { this._property = value; }
        }

        /// <summary>
        /// Passes itself to the visit overload for IsNull and returns that overload's result.
        /// </summary>
        public override string accept(FilterBase filter)
        {
            return filter.visit(this);
        }

        /// <summary>
        /// Prints the filter as string.
        /// </summary>
        public override string ToString()
        {
            // An operand printing as Email gives Email IS NULL.
            return String.Format("{0} IS NULL", Property.ToString());
        }

        #endregion Public Members

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // If the reader is not on <isnull>, the method returns without reading.
            if (reader.IsStartElement(ServiceLookupResource.IsNull)) //<isnull>
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.IsNull); //<isnull>

                    if (reader.IsStartElement(ServiceLookupResource.Property)) //<property>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Property); //<property>

                            // The element inside <property> names the operand class within the
                            // resource namespace, looked up ignoring case; an unknown name throws.
                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            // The serializer reads the whole operand element, leaving the reader
                            // on </property>.
                            _property = (FilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</property>
                        }
                        else
                            reader.Skip(); //<property />
                    }

                    // Any element other than the closing tag at this point makes ReadEndElement
                    // throw an XmlException.
                    reader.ReadEndElement(); //</isnull>
                }
                else
                    reader.Skip(); //<isnull/>
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
