using System;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceObjectMethodParameter : ContainerXmlTextSerializable, IMetadata
    {
        #region Fields

        private SmartObjectDataType _type;
        private string _servicePropertyType = string.Empty;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private Mapping _map;
        /// <summary>
        /// Defaults to true, so a missing or unparsable isrequired attribute leaves the parameter
        /// required.
        /// </summary>
        private bool _isRequired = true;

        #endregion 

        internal ServiceObjectMethodParameter() { }

        #region Public Properties

        public SmartObjectDataType Type { get => _type; internal set => _type = value; }

        public string ServicePropertyType { get => _servicePropertyType; internal set => _servicePropertyType = value; }
        
        public MetaDataDefinition Metadata { get => _metadata; internal set => _metadata = value; }

        public Mapping Map { get => _map; set => _map = value; }

        public bool IsRequired { get => _isRequired; internal set => _isRequired = value; }

        #endregion

        public override void ReadXml(XmlTextReader reader)
        {
            if (!reader.IsStartElement("parameter"))
            {
                return;
            }

            Name = reader.GetAttribute("name");

            if (reader.GetAttribute("sotype") != null)
            {
                // sotype is matched case-insensitively, and an unknown name makes Enum.Parse
                // throw; a missing attribute leaves Type at its default.
                Type = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), reader.GetAttribute("sotype"), true);
            }

            ServicePropertyType = reader.GetAttribute("type");

            // No need for catching, just verifiying format..
            if (bool.TryParse(reader.GetAttribute("isrequired"), out var required))
            {
                IsRequired = required;
            }

            // there is no IsEmptyElement..
            reader.ReadStartElement("parameter");
            // Metadata is read with no element check, so it must come first in the body, before
            // any mapping.
            Metadata.ReadXml(reader);

            if (reader.IsStartElement("mappings"))
            {
                reader.ReadStartElement("mappings");
                Map = new Mapping();
                Map.ReadXml(reader);
                reader.ReadEndElement();
            }

            // SMARTBOX-15952
            // SmartBox stores the mapping as a non-nested xml tag
            // We need to care about this because SmartObjects which are tied to SmartBox
            // need this on reveal
            if (reader.IsStartElement("mapping"))
            {
                // If both the wrapped and the bare form are present, this read replaces the Map
                // built from <mappings>.
                Map = new Mapping();
                Map.ReadXml(reader);
            }

            reader.ReadEndElement();
        }
    }
}
