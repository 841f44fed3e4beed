/*
 * A collection of filter expressions meant to be combined with AND. The accept method routes to
 * the visitor's AndFilterCollection overload, which formats each entry and joins the results with
 * the configured prefix, operator and suffix. The explicit IXmlSerializable members forward to
 * this instance's own GetSchema, ReadXml and WriteXml.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    [XmlRootAttribute("andfiltercollection")]
    public sealed class AndFilterCollection : FilterCollection, IXmlSerializable
    {
        internal AndFilterCollection()
            : this(new FilterExp[] {})
        {}

        internal AndFilterCollection(FilterExp[] filters)
            : base(filters)
        {}

        public override string accept(FilterBase filter)
        {
            return filter.visit(this);
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return this.GetSchema();
        }
        
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            this.ReadXml(reader);
        }
        
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            this.WriteXml(writer);
        }
    }
}
