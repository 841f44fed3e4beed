/*
 * Reads and writes one smart property as a "property" element: name, type and three boolean flags
 * as attributes, then a metadata child, then an optional "defaultvalue" child. WriteXml emits the
 * same layout ReadXml expects, with the type and flags lowercased, so a written property can be
 * read back. The owning smart object is found by casting Container, and Metadata starts as a new
 * MetaDataDefinition so reading and writing can use it straight away.
 */
using SourceCode.Runtime.Services.SmartObjects;
using System;
using System.Xml;
using System.Linq;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Contains the SmartProperty Definitions.
    /// </summary>
    public class SmartPropertyDefinition : ContainerXmlTextSerializable, IMetadata, ISmartPropertyDefinition
    {
        #region Variables
        string _defaultValue;
        bool _isSystem;
        bool _isUnique;
        /// <summary>
        /// Created with the object, so Metadata.ReadXml and Metadata.WriteXml have an instance to
        /// work on unless the internal setter replaces it.
        /// </summary>
        MetaDataDefinition _metadata = new MetaDataDefinition();
        PropertyDefinitionType _type;
        bool _userRequired;
        #endregion

        #region Properties
        /// <summary>
        /// Smartproperty default value
        /// </summary>
        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// Is smartproperty a system property
        /// </summary>
        public bool IsSystem
        {
            get { return _isSystem; }
            set { _isSystem = value; }
        }

        /// <summary>
        /// Is the smartproperty unique or part of a composite key
        /// </summary>
        public bool IsUnique
        {
            get { return _isUnique; }
            set { _isUnique = value; }
        }

        /// <summary>
        /// Metadata for the SmartProperty
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        /// <summary>
        /// SmartObject definition this property belongs to
        /// </summary>
        public SmartObjectDefinition SmartObjectDefinition
        {
            // Null when the container is not a SmartObjectDefinition, because the as-cast returns
            // null instead of throwing.
            get { return this.Container as SmartObjectDefinition; }
        }

        /// <summary>
        /// SmartProperty SmartObjectName
        /// </summary>
        public string SmartObjectName { get; internal set; }

        /// <summary>
        /// Type of SmartProperty
        /// </summary>
        public PropertyDefinitionType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Inidicates whether the property is required.
        /// </summary>
        public bool UserRequired
        {
            get { return _userRequired; }
            set { _userRequired = value; }
        }
        #endregion

        #region ReadXML
        /// <summary>
        /// Xml reading method
        /// </summary>
        /// <param name="reader">XmlTextReader object</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Any other node is left unread: the reader does not move and no property is set.
            if (reader.IsStartElement("property"))
            {
                #region Attributes
                Name = reader.GetAttribute("name");
                // Enum.Parse is case-insensitive here, so the lowercase names WriteXml produces
                // parse back. A missing or unknown "type" attribute throws.
                Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("type"), true);
                // Convert.ToBoolean returns false for a missing attribute (null) and accepts
                // "true" or "True" alike. Any other text throws a FormatException.
                IsUnique = Convert.ToBoolean(reader.GetAttribute("unique"));
                IsSystem = Convert.ToBoolean(reader.GetAttribute("system"));
                UserRequired = Convert.ToBoolean(reader.GetAttribute("required"));
                // The attributes must be read before this call, because ReadStartElement moves the
                // reader past the start tag and its attributes.
                reader.ReadStartElement("property");
                #endregion

                #region metadata
                // Metadata is expected as the first child, so the defaultvalue check below only
                // runs after it.
                Metadata.ReadXml(reader);
                #endregion

                #region defaultvalue
                if (reader.IsStartElement("defaultvalue"))
                {
                    // An empty <defaultvalue/> is skipped, so DefaultValue keeps whatever it held
                    // before.
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement("defaultvalue");
                        //use ReadString instead of ReadContentAsString to handle entities (which ReadContentAsString cant)
                        DefaultValue = reader.ReadString();
                        reader.ReadEndElement(); //</defaultvalue>
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                #endregion

                // Consumes </property>. Any child other than metadata and defaultvalue is still
                // current at this point, so this call throws.
                reader.ReadEndElement();
            }
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("property");
            #region Attributes
            writer.WriteAttributeString("name", Name);
            // Lowercased, for example "true" for true. ReadXml relies on case-insensitive parsing
            // to read these values back.
            writer.WriteAttributeString("type", Type.ToString().ToLower());
            writer.WriteAttributeString("unique", IsUnique.ToString().ToLower());
            writer.WriteAttributeString("system", IsSystem.ToString().ToLower());
            writer.WriteAttributeString("required", UserRequired.ToString().ToLower());
            #endregion

            #region metadata
            Metadata.WriteXml(writer);
            #endregion

            #region defaultvalue
            // Null omits the element entirely, while an empty string still writes it. On reading,
            // an absent element leaves DefaultValue unchanged.
            if (DefaultValue != null)
            {
                writer.WriteStartElement("defaultvalue");
                writer.WriteString(DefaultValue);
                writer.WriteEndElement();
            }
            #endregion

            writer.WriteEndElement();
        }
        #endregion
    }
}
