using System;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    public class SmartMethodParameterDefinition : ContainerXmlTextSerializable, IMetadata
    {
        #region Fields

        private SmartObjectDataType _type;		
        private string _defaultValue;
        private RequiredType _userRequired;
        private MetaDataDefinition _metadata = new MetaDataDefinition();

        #endregion

        public SmartMethodParameterDefinition() {}

        #region Properties

        public SmartObjectDataType Type { get => _type; set => _type = value; }

        public MetaDataDefinition Metadata { get => _metadata; internal set => _metadata = value; }

        public string DefaultValue { get => _defaultValue; set => _defaultValue = value; }

        public RequiredType UserRequired { get => _userRequired; set => _userRequired = value; }

        #endregion

        public override void ReadXml(XmlTextReader reader)
        {
            if (!reader.IsStartElement("parameter"))
            {
                return;
            }

            Name = reader.GetAttribute("name");
            // Unlike the service parameter's optional sotype, type is required here; a missing or
            // unknown name throws.
            Type = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), reader.GetAttribute("type"), true);
            // Enum.TryParse sets the out value to default on failure, so this Optional initializer
            // is never used. A missing or unknown required attribute simply leaves UserRequired
            // unchanged.
            RequiredType _isRequired = RequiredType.Optional;
            if (Enum.TryParse(reader.GetAttribute("required"), true, out _isRequired))
            {
                UserRequired = _isRequired;
            }

            reader.ReadStartElement("parameter");

            Metadata.ReadXml(reader);

            // An empty <defaultvalue/> is skipped, leaving DefaultValue null rather than an empty
            // string.
            if (reader.IsStartElement("defaultvalue"))
            {
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("defaultvalue");
                    DefaultValue = reader.ReadString();
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }
    }
}
