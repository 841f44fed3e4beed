/*
 * One method of an extend object: its name, broker method type, IsDefined flag, metadata and
 * indicators. It reads from and writes to a "methoddata" element with the same attribute names,
 * and it writes the type lower-cased, which ReadXml accepts because it parses case-insensitively.
 */
namespace SourceCode.SmartObjects.Runtime
{
    using ServiceBroker = SourceCode.SmartObjects.ServiceBrokerStore;

    public class ExtendObjectMethod : ContainerXmlTextSerializable, IMetadata 
    {
        private ServiceBroker.MethodType _type;
        private bool _isDefined;
        private MethodIndicatorCollection _indicators;
        private MetaDataDefinition _metadata = new MetaDataDefinition();

        internal ExtendObjectMethod()
        {
            // The indicator collection is given this method as owner.
            this._indicators = new MethodIndicatorCollection(this);
        }

        /// <summary>
        /// Gets the Metadata for the Extend Object Method.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return this._metadata; }
            internal set { this._metadata = value; }
        }

        /// <summary>
        /// Gets the Type of the Method.
        /// </summary>
        public ServiceBroker.MethodType Type
        {
            get { return this._type; }
            internal set { this._type = value; }
        }

        /// <summary>
        /// Gets or sets if the method is Defined.
        /// </summary>
        public bool IsDefined
        {
            get { return this._isDefined; }
            set { this._isDefined = value; }
        }

        /// <summary>
        /// Gets the indicators of the method.
        /// </summary>
        public MethodIndicatorCollection Indicators
        {
            get { return this._indicators; }
            // ReSharper disable once MemberCanBePrivate.Global
            protected set { this._indicators = value; }
        }

        /// <summary>
        /// Gets the Extend Object interface.
        /// </summary>
        public ExtendObject ExtendObject
        {
            // Null when the method has no container or the container is not an ExtendObject.
            get { return this.Container as ExtendObject; }
        }

        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("methoddata"))
            {
                // A self-closing methoddata is skipped without reading its attributes, so Name
                // stays unchanged and Type keeps its current value.
                if (!reader.IsEmptyElement)
                {
                    this.Name = reader.GetAttribute("name");
                    // Throws when "type" is missing or names no MethodType member.
                    this.Type = (ServiceBroker.MethodType)System.Enum.Parse(typeof(ServiceBroker.MethodType), reader.GetAttribute("type"), true);
                    // Boolean.Parse throws when "isdefined" is missing or is not "true" or
                    // "false"; case is ignored.
                    this.IsDefined = System.Boolean.Parse(reader.GetAttribute("isdefined"));

                    reader.ReadStartElement("methoddata");
                    // Metadata must come before the indicators inside methoddata, because each
                    // reader consumes only its own element.
                    this.Metadata.ReadXml(reader);
                    this.Indicators.ReadXml(reader);
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        public void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("methoddata");
            writer.WriteAttributeString("name", this.Name);
            // Lower-cased, e.g. "Read" is written as "read" and read back case-insensitively.
            writer.WriteAttributeString("type", this.Type.ToString().ToLowerInvariant());
            writer.WriteAttributeString("isdefined", this.IsDefined.ToString().ToLowerInvariant());
            this.Metadata.WriteXml(writer);
            this.Indicators.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
