/*
 * Describes one property of a service object and reads and writes it as a "property" XML element.
 * The element carries name, type, extendtype and sotype attributes, then metadata, an optional
 * value, and an optional "mappings" wrapper. HasMapping is not stored but derived from Map, and
 * WriteXml uses the same test to decide whether to emit mappings. The owning service object is
 * found by casting the serialization container.
 */
using System;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.MetadataWebServicesClient.Description;
using SourceCode.Runtime.WebServices;
using SourceCode.SmartObjects.Runtime;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.Runtime.Services.SmartObjects {
	///<summary>{ServiceObjectProperty}</summary>
	public class ServiceObjectProperty : ContainerXmlTextSerializable, IMetadata {
		///<summary>{ServiceObjectProperty.Constructors.Initialize}</summary>
		public ServiceObjectProperty() {}
		#region Fields (5) 
		private ExtendPropertyType _extendType;
		private Mapping _map;

		private PropertyDefinitionType _type;

		private MetaDataDefinition _metadata = new MetaDataDefinition();

		private string _servicePropertyType = string.Empty;
		#endregion Fields 

		#region Properties (7) 

		///<summary>{ServiceObjectProperty.Properties.ExtendType}</summary>
		public ExtendPropertyType ExtendType {
			get { return _extendType; }
			internal set { _extendType = value; }
		}

		///<summary>{ServiceObjectProperty.Properties.HasMapping}</summary>
		public virtual bool HasMapping {
			// A Map whose Name is null or empty counts as no mapping. Example: Map = new Mapping()
			// with no name gives false.
			get { return Map != null && string.IsNullOrEmpty( Map.Name ) == false; }
		}

		///<summary>{ServiceObjectProperty.Properties.Map}</summary>
		public Mapping Map {
			get { return _map; }
			set { _map = value; }
		}

		///<summary>{ServiceObjectProperty.Properties.Metadata}</summary>
		public MetaDataDefinition Metadata {
			get { return _metadata; }
			internal set { _metadata = value; }
		}

		///<summary>{ServiceObjectProperty.Properties.ServiceObject}</summary>
		public ServiceObject ServiceObject {
			get { return Container as ServiceObject; }
		}

		/// <summary>
		/// The ServicePropertyType for this Service Object Property.
		/// </summary>
		public string ServicePropertyType {
			get { return _servicePropertyType; }
			internal set { _servicePropertyType = value; }
		}

		///<summary>{ServiceObjectProperty.Properties.Type}</summary>
		public PropertyDefinitionType Type {
			get { return _type; }
			internal set { _type = value; }
		}
		#endregion Properties 

		#region Methods (2) 

		///<summary>{ServiceObjectProperty.Methods.ReadXml}</summary>
		///<param name="reader">{ServiceObjectProperty.Methods.ReadXml.Params.reader}</param>
		public override void ReadXml( XmlTextReader reader ) {
			if( reader.IsStartElement( "property" ) == true ) {
			    // The name attribute is required; if it is absent, the ToString call on null
			    // throws.
			    this.Name = reader.GetAttribute( "name" ).ToString();
			    // The type, extendtype and sotype attributes are each optional. When one is
			    // absent, its field keeps its current value: an empty string for the type, or the
			    // enum's existing value.
			    if( reader.GetAttribute( "type" ) != null ) {
			        this.ServicePropertyType = reader.GetAttribute( "type" );
			    }

			    if( reader.GetAttribute( "extendtype" ) != null ) {
			        // Parsed ignoring case, which matches the lowercase names WriteXml emits.
			        this.ExtendType =
			            (ExtendPropertyType)Enum.Parse( typeof( ExtendPropertyType ), reader.GetAttribute( "extendtype" ), true );
			    }

			    if( reader.GetAttribute( "sotype" ) != null ) {
			        this.Type = (PropertyDefinitionType)Enum.Parse( typeof( PropertyDefinitionType ), reader.GetAttribute( "sotype" ), true );
				}

				// A self-closing <property/> yields only the attributes and is stepped past with
				// Skip.
				if( reader.IsEmptyElement == false )
				{
					reader.ReadStartElement( "property" );

					// Metadata is read unconditionally as the first child, matching the order
					// WriteXml writes it.
					this.Metadata.ReadXml( reader );

					// A "value" element is passed over whole in both branches; its content is not
					// kept on this object.
					if( reader.IsStartElement( "value" ) )
					{
						if( reader.IsEmptyElement == false )
							reader.Skip();
						else
							reader.Skip();
					}

					// Reads the single mapping inside the wrapper. This replaces any Map already
					// set.
					if( reader.IsStartElement( "mappings" ) == true )
					{
						reader.ReadStartElement( "mappings" );
						this.Map = new Mapping();
						this.Map.ReadXml( reader );
						reader.ReadEndElement();
					}

					// Consumes the closing property tag.
					reader.ReadEndElement();
				}
				else
					reader.Skip();
			}
		}

		///<summary>{ServiceObjectProperty.Methods.WriteXml}</summary>
		///<param name="writer">{ServiceObjectProperty.Methods.WriteXml.Params.writer}</param>
		public override void WriteXml( XmlTextWriter writer ) {
			writer.WriteStartElement( "property" );

			writer.WriteAttributeString( "name", this.Name );
			writer.WriteAttributeString( "type", this.ServicePropertyType );

			// Enum names are written lowercase; ReadXml parses them ignoring case, so they
			// round-trip.
			writer.WriteAttributeString( "extendtype", this.ExtendType.ToString().ToLower() );
			writer.WriteAttributeString( "sotype", this.Type.ToString().ToLower() );

			this.Metadata.WriteXml( writer );

			// This is the same test as HasMapping, so a mapping with no name is dropped on write.
			if( this.Map != null && string.IsNullOrEmpty( this.Map.Name ) == false )
			{
				writer.WriteStartElement( "mappings" );
				this.Map.WriteXml( writer );
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
		#endregion Methods 
	}
}
