/*
 * Concrete filter collection for an or over any number of filters. It hands itself to FilterBase
 * visitors and routes its IXmlSerializable members to the public ones inherited from
 * FilterCollection, so it reads from an <orfiltercollection> root.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region OrFilterCollection Class
    [XmlRoot("orfiltercollection")]
    public sealed class OrFilterCollection : FilterCollection, IXmlSerializable
    {
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        internal OrFilterCollection() : this(new FilterExp[0])
        {
        }

        /// <summary>
        /// The base constructor appends every non-null entry of filters.
        /// </summary>
        internal OrFilterCollection(FilterExp[] filters)
            : base(filters)
        {
        }
        #region Methods
        public override String accept(FilterBase filter)
        {
            // Calls the FilterBase.visit overload for OrFilterCollection.
            return filter.visit(this);
        }

        #endregion Methods

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            return GetSchema();
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // The unqualified name binds to the public FilterCollection.ReadXml, not back to this
            // explicit implementation, so there is no recursion.
            ReadXml(reader);
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            WriteXml(writer);
        }

        #endregion
    }
    #endregion OrFilterCollection Class
}
