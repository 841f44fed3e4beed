/*
 * Represents a SmartObject definition that round-trips through XML. Create builds an instance from
 * an XML string, and WriteXml emits a smartobject element with name, guid and version attributes
 * followed by metadata and properties. ReadXml walks the same element back in. The metadata and
 * property children are created lazily and released on dispose.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Authoring
{
	public class AssociationSmartObject : PersistableContainerObjectXmlTextSerializable, IMetadata
	{
		/// <summary>
		/// Owned child objects; both are disposed and cleared in Dispose, and the getters below
		/// recreate them whenever they are null.
		/// </summary>
		private SmartPropertyDefinitionCollection _properties;
		private MetaDataDefinition _metadata;
        private int _version;

		/// <summary>
		/// Only way to obtain an instance from outside, since the constructor is private; the
		/// string must describe a whole smartobject element.
		/// </summary>
		public static AssociationSmartObject Create(string XmlString)
		{
			AssociationSmartObject smo = new AssociationSmartObject();
			smo.FromXml(XmlString);
			return smo;
		}

        private AssociationSmartObject()
		{
			_properties = new SmartPropertyDefinitionCollection(this);
		}

		/// <summary>
		/// Repeated calls return early through IsDisposed. Children are disposed only when
		/// disposing is true, but the fields are cleared in both cases, so a later Properties or
		/// Metadata read builds fresh empty objects.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(IsDisposed)
				return;

			if (disposing)
			{
				if (_metadata != null)
					_metadata.Dispose();

				if (_properties != null)
					_properties.Dispose();
			}

			_metadata = null;
			_properties = null;

			base.Dispose(disposing);
		}

		public SmartPropertyDefinitionCollection Properties 
		{ 
			get 
			{
                if (_properties == null)
                    _properties = new SmartPropertyDefinitionCollection(this);
                 
				return _properties; 
			}
		}

		public MetaDataDefinition Metadata
		{
			get 
			{
				if (_metadata == null)
                    _metadata = new MetaDataDefinition(this); 
                    
				return _metadata; 
			}
		}

        public int Version 
        { 
            get { return _version; } 
        }

		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("smartobject");
			writer.WriteAttributeString("name", this.Name);
			writer.WriteAttributeString("guid", this.Guid.ToString());
            writer.WriteAttributeString("version", this.Version.ToString());

            // Called after the fixed attributes and before any child element, because attributes
            // can only be written while the start tag is still open.
            WriteXmlAttributes(writer);
            
            Metadata.WriteXml(writer);
			this.Properties.WriteXml(writer);

			writer.WriteEndElement();
		}
			

		public override void ReadXml(XmlTextReader reader)
		{
			if (reader.IsStartElement("smartobject"))
			{
                ReadXmlAttributes(reader);
                
                if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("smartobject");
					
					// Runs until the reader reaches the closing smartobject tag; each pass handles
					// at most one each of the name, guid, version, metadata and properties child
					// elements.
					while (reader.Name != "smartobject")
					{
                        int pos = reader.LinePosition;
                        int num = reader.LineNumber;                       
						
						if (reader.IsStartElement("name"))
						{
							this.Name = reader.ReadString();
							reader.ReadEndElement();
						}

						if (reader.IsStartElement("guid"))
						{
							this.Guid = new Guid(reader.ReadString());
							reader.ReadEndElement();
						}

                        if (reader.IsStartElement("version"))
                        {
                            // Parsed as a 16-bit value, so a version such as 70000 throws
                            // OverflowException even though the field is an int.
                            this._version = short.Parse(reader.ReadString());
                            reader.ReadEndElement();
                        }

						if (reader.IsStartElement("metadata"))
						{
							this.Metadata.ReadXml(reader);
						}


						if (reader.IsStartElement("properties"))
						{
							this.Properties.ReadXml(reader);
						}

                        // If no branch above moved the reader, for example on an unrecognised
                        // child such as <other/>, the position is unchanged and the loop would
                        // spin forever, so it throws instead.
                        if (pos == reader.LinePosition && num == reader.LineNumber)
                        {
                            throw new Exception("Error internal loop: AssociationSmartObject");
                        }
                    }

                    reader.ReadEndElement();
                    return;
                }

				// A self-closing smartobject element has no children, so Skip moves past it once
				// its attributes have been read.
				reader.Skip();
			}

			
		}
	}
}
