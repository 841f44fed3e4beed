/*
 * Abstract base for the comparison and logical filter nodes. Its public IXmlSerializable members
 * throw, and each subclass shown here re-implements the interface explicitly, so calls made
 * through IXmlSerializable reach the subclass's ReadXml instead.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    #region LogicalFilterExp Class
    /// <summary>
    /// Defines the logical operators that may be used.
    /// </summary>
    public abstract class LogicalFilterExp : FilterExp, IXmlSerializable
    {
        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected LogicalFilterExp()
        {
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }

    #endregion LogicalFilterExp Class
}
