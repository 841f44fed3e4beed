/*
 * Reads one service-object property from a <property> element. Name, service type, extension type
 * and data type come from attributes; the last three are optional and keep their defaults when
 * absent. A self-closing element ends the read there. Otherwise the body is read in a fixed order:
 * metadata, then an optional <value> element that is passed over without being stored, then an
 * optional <mappings> wrapper whose content builds a new Mapping.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceObjectProperty : ContainerXmlTextSerializable, IMetadata
    {
        #region Fields

        private SmartObjectDataType _type;
        private Mapping _map;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private ExtendPropertyType _extendType;
        /// <summary>
        /// Starts as an empty string rather than null, so a missing type attribute leaves it empty.
        /// </summary>
        private string _servicePropertyType = string.Empty;

        #endregion

        internal ServiceObjectProperty() { }

        #region Properties

        public string ServicePropertyType { get => _servicePropertyType; internal set => _servicePropertyType = value; }

        public SmartObjectDataType Type { get => _type;internal set => _type = value; }

        public MetaDataDefinition Metadata { get => _metadata; internal set => _metadata = value; }

        public Mapping Map { get => _map; set => _map = value; }

        public ExtendPropertyType ExtendType { get => _extendType; internal set => _extendType = value; }
        #endregion

        public override void ReadXml(XmlTextReader reader)
        {
            if (!reader.IsStartElement("property"))
            {
                return;
            }

            // A missing name attribute makes the ToString call throw, so every property element
            // needs one.
            Name = reader.GetAttribute("name").ToString();
            if (reader.GetAttribute("type") != null)
            {
                ServicePropertyType = reader.GetAttribute("type");
            }

            if (reader.GetAttribute("extendtype") != null)
            {
                // extendtype and sotype are both matched case-insensitively, and unknown names
                // throw.
                ExtendType = (ExtendPropertyType)Enum.Parse(typeof(ExtendPropertyType), reader.GetAttribute("extendtype"), true);
            }

            if (reader.GetAttribute("sotype") != null)
            {
                Type = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), reader.GetAttribute("sotype"), true);
            }

            // A self-closing property has no body and no end tag, so Skip moves past it and
            // Metadata and Map keep the values they had before the call.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement("property");
            Metadata.ReadXml(reader);
            // The value content is not stored; both branches only move the reader past the
            // element, so the mappings check sees the next sibling.
            if (reader.IsStartElement("value"))
            {
                if (reader.IsEmptyElement)
                {
                    reader.Skip();
                }
                else
                {
                    reader.Skip();
                }
            }

            if (reader.IsStartElement("mappings"))
            {
                reader.ReadStartElement("mappings");
                Map = new Mapping();
                Map.ReadXml(reader);
                reader.ReadEndElement();
            }          

            reader.ReadEndElement();
        }
    }
}
