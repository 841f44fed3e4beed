/*
 * Reads a SmartObject property from a <property> element. The data type and the unique, system and
 * required flags come from attributes; metadata and an optional default value come from the body.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    public class SmartPropertyDefinition : ContainerXmlTextSerializable, IMetadata
    {
        #region Fields

        private SmartObjectDataType _type;

        private bool _isUnique;
        private bool _isSystem;
        private bool _userRequired;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private string _defaultValue;
        #endregion

        public SmartPropertyDefinition() {}

        #region Properties

        public SmartObjectDataType Type { get => _type; set => _type = value; }

        public MetaDataDefinition Metadata { get => _metadata; internal set => _metadata = value; }

        public bool IsUnique { get => _isUnique; set => _isUnique = value; }

        public bool IsSystem { get => _isSystem; set => _isSystem = value; }

        public bool UserRequired { get => _userRequired; set => _userRequired = value; }

        public string DefaultValue { get => _defaultValue; set => _defaultValue = value; }

        #endregion

        public override void ReadXml(XmlTextReader reader)
        {
            if (!reader.IsStartElement("property"))
            {
                return;
            }

            Name = reader.GetAttribute("name");
            // type is required; a missing or unknown name throws.
            Type = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), reader.GetAttribute("type"), true);
            // Convert.ToBoolean turns a missing attribute into false but throws on any text other
            // than true or false, in any letter case.
            IsUnique = Convert.ToBoolean(reader.GetAttribute("unique"));
            IsSystem = Convert.ToBoolean(reader.GetAttribute("system"));
            UserRequired = Convert.ToBoolean(reader.GetAttribute("required"));

            // There is no self-closing check here, unlike ServiceObjectProperty, so the element
            // needs a body and an end tag.
            reader.ReadStartElement("property");
            Metadata.ReadXml(reader);

            if (reader.IsStartElement("defaultvalue"))
            {
                // An empty <defaultvalue/> is skipped, leaving DefaultValue null.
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
