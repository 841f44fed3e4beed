/*
 * Represents a "less than" comparison between two filter expressions, printed as "left < right".
 * Visitors reach it through accept. XmlSerializer fills the operands through the explicit ReadXml,
 * which reads optional <left> then <right> elements, resolves each operand's class from its inner
 * element name and deserializes it through SerializerCache. The class is not sealed.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region LessThan Class
    [XmlRoot("lessthan")]
    public class LessThan : LogicalFilterExp, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Creates an empty lessthan object.
        /// </summary>
        public LessThan() : this((FilterExp) null, (FilterExp) null)
        {
        }

        /// <summary>
        /// Creates a lessthan object with the specified values.
        /// </summary>
        public LessThan(FilterExp left, FilterExp right)
        {
            // Accepts null operands, but ToString needs both to be set.
            this._left = left;
            this._right = right;
        }

        #endregion Constructors

        #region Public Members

        protected FilterExp _left;
        protected FilterExp _right;

        /// <summary>
        /// The setter is internal, so code outside the assembly cannot swap operands after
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
        /// Hands itself to the visit overload for LessThan and returns its string.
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
            // Operands printing as Price and 10 give Price < 10.
            return String.Format("{0} < {1}", Left.ToString(), Right.ToString());
        }

        #endregion Methods

        #endregion Public Members

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // Leaves the reader untouched unless it is on <lessthan>.
            if (reader.IsStartElement(ServiceLookupResource.LessThan))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.LessThan); //<lessthan>

                    if (reader.IsStartElement(ServiceLookupResource.Left)) //<left>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Left); //<left>

                            // The operand's element name, joined to the resource namespace,
                            // selects the class, ignoring case; an unresolvable name throws.
                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            // After deserialization the reader rests on </left>, which
                            // ReadEndElement expects.
                            _left = (FilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</left>
                        }
                        else
                            reader.Skip(); //<left />
                    }

                    // <right> is read only after <left>; if it is missing, _right keeps its
                    // earlier value.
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

                    // An unexpected sibling, such as <left> after <right>, makes this throw an
                    // XmlException.
                    reader.ReadEndElement(); //</lessthan>
                }
                else
                    reader.Skip(); //<lessthan />
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    #endregion LessThan Class
}
