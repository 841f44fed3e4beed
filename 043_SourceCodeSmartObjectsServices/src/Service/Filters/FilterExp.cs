/*
 * Acts as the root node of a filter tree, holding a single inner expression in Filter; other
 * filter classes derive from it and override accept to reach their own visitor overload.
 * FilterBase deserializes its XML string into this type, then visits it; ReadXml expects a filter
 * element whose one child names the concrete class to load.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    [XmlRootAttribute("filterexp")]
    public class FilterExp : IXmlSerializable
    {
        private FilterExp _filter = null;

        public FilterExp()
        {}

        public FilterExp(FilterExp filter)
        {
            _filter = filter;
        }

        public FilterExp Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;
            }
        }
        
        internal Assembly FilterAssembly
        {
            set
            {}
        }

        /// <summary>
        /// True when no inner expression is held, for example after reading an empty filter
        /// element.
        /// </summary>
        internal bool IsEmpty
        {
            get
            {
                return Filter == null;
            }
        }

        /// <summary>
        /// Accepts a filter to visit this.
        /// </summary>
        /// <param name="filter">The filter to visit with.</param>
        /// <returns>Formatted filter expression.</returns>
        public virtual string accept(FilterBase filter)
        {
            // This base version reaches visit(FilterExp), which formats the inner Filter and wraps
            // the result with FilterFormat when that is set.
            return filter.visit(this);
        }

        /// <summary>
        /// Formats the filter with every sub-expression visited in the process.
        /// </summary>
        /// <returns>Formatted filter expression.</returns>
        public override string ToString()
        {
            return Filter == null ? string.Empty : Filter.ToString();
        }

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.IsStartElement(ServiceLookupResource.Filter))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(ServiceLookupResource.Filter);

                    // The child element name, matched case-insensitively, selects the class inside
                    // the resource namespace; unknown names throw.
                    Type t = Type.GetType(string.Format("{0}.{1}", ServiceLookupResource.NameSpace, reader.Name), true, true);
                    XmlSerializer xs = SerializerCache.Instance.GetSerializer(t.TypeHandle);

                    _filter = (FilterExp)xs.Deserialize(reader);

                    // Closes the filter element after the child is read, so the reader ends past
                    // this expression.
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
