/*
 * Describes one method of an extend object, with a type, an isdefined flag, metadata and
 * indicators. It reads and writes the method as a methoddata element whose children come in the
 * order metadata, then indicators.
 */
using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class ExtendObjectMethod : ContainerXmlTextSerializable, IMetadata
    {
        private MethodIndicatorCollection _indicators;
        private bool _isDefined;
        private MethodDefinitionType _type;
        private MetaDataDefinition _metadata = new MetaDataDefinition();

        public ExtendObjectMethod()
        {
            _indicators = new MethodIndicatorCollection(this);
        }

        public ExtendObject ExtendObject
        {
            get { return Container as ExtendObject; }
        }

        public MethodIndicatorCollection Indicators
        {
            get { return _indicators; }
            protected set { _indicators = value; }
        }

        /// <summary>
        /// ExtendObject moves methods with this flag false into its ExtendibleMethods on read, and
        /// writes only those methods into the execute package.
        /// </summary>
        public bool IsDefined
        {
            get { return _isDefined; }
            set { _isDefined = value; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        public MethodDefinitionType Type
        {
            get { return _type; }
            internal set { _type = value; }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // An empty methoddata element is skipped and leaves every field at its default; other
            // elements leave the reader untouched.
            if (reader.IsStartElement("methoddata"))
            {
                if (!reader.IsEmptyElement)
                {
                    Name = reader.GetAttribute("name");
                    // type is parsed ignoring case, matching the lowercase form WriteXml emits. A
                    // missing or unknown type throws, and so does a missing isdefined attribute or
                    // any value other than true or false.
                    Type = (MethodDefinitionType)Enum.Parse(typeof(MethodDefinitionType), reader.GetAttribute("type"), true);
                    IsDefined = System.Boolean.Parse(reader.GetAttribute("isdefined"));
                    reader.ReadStartElement("methoddata");
                    Metadata.ReadXml(reader);
                    Indicators.ReadXml(reader);
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("methoddata");
            writer.WriteAttributeString("name", Name);
            // The lowercased type and flag still parse back, because ReadXml ignores case.
            writer.WriteAttributeString("type", Type.ToString().ToLower());
            writer.WriteAttributeString("isdefined", IsDefined.ToString().ToLower());
            Metadata.WriteXml(writer);
            Indicators.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
