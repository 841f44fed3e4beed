/*
 * Represents the logical AND of two filter expressions. It joins them with "and" for plain text,
 * and hands itself to a FilterBase visitor through accept so that the visitor can format both
 * sides with its own AndFormat. ReadXml rebuilds it from an and element that holds an optional
 * left wrapper followed by an optional right wrapper. Each wrapper contains one child element, and
 * that child's name picks the concrete filter class to deserialize.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    [XmlRootAttribute("and")]
    public sealed class And : LogicalFilterExp, IXmlSerializable
    {
        /// <summary>
        /// Both operands stay null after the parameterless constructor, which XmlSerializer
        /// requires, and a side keeps its old value when ReadXml finds no wrapper for it.
        /// </summary>
        protected LogicalFilterExp _left = null;
        protected LogicalFilterExp _right = null;

        public And()
            : this(null, null)
        {}

        public And(LogicalFilterExp left, LogicalFilterExp right)
        {
            _left = left;
            _right = right;
        }

        public LogicalFilterExp Left
        {
            get
            {
                return _left;
            }
            set
            {
                _left = value;
            }
        }

        public LogicalFilterExp Right
        {
            get
            {
                return _right;
            }
            set
            {
                _right = value;
            }
        }

        /// <summary>
        /// Double dispatch: passing this with static type And selects the visitor's visit(And)
        /// overload, which in turn calls accept on Left and then Right, recursing down the tree.
        /// </summary>
        public override string accept(FilterBase filter)
        {
            return filter.visit(this);
        }

        /// <summary>
        /// Formats the filter expression with every sub-expression visited in the process.
        /// </summary>
        /// <returns>Formatted filter expression.</returns>
        public override string ToString()
        {
            return string.Format("{0} and {1}", Left.ToString(), Right.ToString());
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // If the reader is not on an and start element, nothing is consumed; an empty and
            // element is skipped whole, leaving both operands unchanged.
            if (reader.IsStartElement(ServiceLookupResource.And))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.And);

                    // The wrappers are checked in order, left then right, so a document with right
                    // before left does not load the left side here.
                    if (reader.IsStartElement(ServiceLookupResource.Left))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Left);

                            // The child element name is appended to the resource namespace and
                            // resolved case-insensitively, so an element named equals inside left
                            // resolves to the Equals class in that namespace; an unknown name
                            // throws because throwOnError is true.
                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name), true, true);
                            XmlSerializer xs = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            _left = (LogicalFilterExp)xs.Deserialize(reader);

                            // Consumes the closing left tag so the reader is positioned at the
                            // right wrapper.
                            reader.ReadEndElement();
                        }
                        else
                            reader.Skip();
                    }

                    if (reader.IsStartElement(ServiceLookupResource.Right))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(ServiceLookupResource.Right);

                            Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name), true, true);
                            XmlSerializer xs = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                            _right = (LogicalFilterExp)xs.Deserialize(reader);

                            reader.ReadEndElement();
                        }
                        else
                            reader.Skip();
                    }

                    // Consumes the closing and tag, leaving the reader after this element for the
                    // calling serializer.
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }
        
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
