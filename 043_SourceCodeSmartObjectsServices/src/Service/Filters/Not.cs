/*
 * Represents the negation of a single logical filter, printed as "NOT" followed by the predicate.
 * Visitors reach it through accept. ReadXml fills the predicate from a <predicate> element,
 * resolves its class by element name and requires the result to be a LogicalFilterExp.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region Not Class
    [XmlRoot("not")]
    public sealed class Not : LogicalFilterExp, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Creates an empty not object.
        /// </summary>
        public Not()
            : this((LogicalFilterExp) null)
        {
        }

        /// <summary>
        /// Creates a not object with the specified value.
        /// </summary>
        public Not(LogicalFilterExp predicate)
        {
            // A null predicate is accepted, but ToString calls Predicate.ToString() and needs it
            // set.
            this._predicate = predicate;
        }

        #endregion Constructors

        #region Public Members

        /// <summary>
        /// Typed as LogicalFilterExp, so plain operand expressions cannot be negated directly.
        /// </summary>
        private LogicalFilterExp _predicate;

        public LogicalFilterExp Predicate
        {
            get { return this._predicate; }
            set { this._predicate = value; }
        }

        #region Methods

        /// <summary>
        /// Passes itself to the visit overload for Not and returns that overload's string.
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
            // A predicate printing as Age > 30 gives NOT Age > 30, with no parentheses added.
            return String.Format("NOT {0}", Predicate.ToString());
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
            // On any element other than <not>, the reader is left unmoved.
            if (reader.IsStartElement(ServiceLookupResource.Not))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.Not); //<not>

                    if (reader.IsStartElement(ServiceLookupResource.Predicate)) //<predicate>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Predicate); //<predicate>

                            // The element inside <predicate> names the class within the resource
                            // namespace, matched ignoring case; an unknown name throws.
                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            // If the deserialized object is not a LogicalFilterExp, this cast
                            // throws InvalidCastException.
                            _predicate = (LogicalFilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</predicate>
                        }
                        else
                            reader.Skip();
                    }

                    // Throws an XmlException unless the reader is now on </not>.
                    reader.ReadEndElement(); //</not>
                }
                else
                    reader.Skip(); //<not/>
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    #endregion Not Class
}
