/*
 * Represents a two-way logical or of logical filters, printed as "left or right". Both operands
 * are restricted to LogicalFilterExp and have public setters. XmlSerializer fills them through the
 * explicit ReadXml, which reads optional <left> then <right> elements and resolves each operand's
 * class from its element name. Visitors reach the node through accept.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region Or Class
    [XmlRoot("or")]
    public sealed class Or : LogicalFilterExp, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        /// Creates an empty or object.
        /// </summary>
        public Or()
            : this((LogicalFilterExp) null, (LogicalFilterExp) null)
        {
        }

        /// <summary>
        /// Creates an or object.
        /// </summary>
        public Or(LogicalFilterExp left, LogicalFilterExp right)
        {
            // Both operands may be null, as from the parameterless constructor, but ToString
            // dereferences both.
            this._left = left;
            this._right = right;
        }

        #endregion Constructors

        #region Public Members

        protected LogicalFilterExp _left;
        protected LogicalFilterExp _right;

        /// <summary>
        /// Unlike the comparison nodes, this setter is public.
        /// </summary>
        public LogicalFilterExp Left
        {
            get { return this._left; }
            set { this._left = value; }
        }

        public LogicalFilterExp Right
        {
            get { return this._right; }
            set { this._right = value; }
        }

        #region Methods

        /// <summary>
        /// Hands itself to the visit overload for Or and returns its result.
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
            // No parentheses are added, so operands printing as A = 1 and B = 2 give A = 1 or B =
            // 2.
            return String.Format("{0} or {1}", Left.ToString(), Right.ToString());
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
            // Returns without reading unless the reader is on <or>.
            if (reader.IsStartElement(ServiceLookupResource.Or)) //<or>
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.Or); //<or>

                    if (reader.IsStartElement(ServiceLookupResource.Left)) //<left>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Left); //<left>

                            // The operand class is resolved from its element name within the
                            // resource namespace, ignoring case; an unknown name throws.
                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            // The cast throws InvalidCastException when the element describes a
                            // class that is not a LogicalFilterExp.
                            _left = (LogicalFilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</left>
                        }
                        else
                            reader.Skip(); //<left />
                    }

                    // <right> is recognised only after <left>, because the reader moves forward
                    // only.
                    if (reader.IsStartElement(ServiceLookupResource.Right)) //<right>
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Right); //<right>

                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name),
                                true, true);

                            XmlSerializer xSer = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            _right = (LogicalFilterExp) xSer.Deserialize(reader);

                            reader.ReadEndElement(); //</right>
                        }
                        else
                            reader.Skip(); //<right />
                    }

                    // Any unread child left before the closing tag makes this throw an
                    // XmlException.
                    reader.ReadEndElement(); //</or>
                }
                else
                    reader.Skip(); //<or/>
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    #endregion Or Class
}
