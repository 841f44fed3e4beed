/*
 * Holds the definition of one parameter of a service object method and reads and writes it as a
 * "parameter" XML element. The element carries name, type and sotype attributes, then metadata,
 * then an optional mapping. ReadXml accepts the mapping either inside a "mappings" wrapper or as a
 * bare "mapping" element. WriteXml always emits the wrapper form, and only when HasMapping is
 * true. The owning method is found by casting the serialization container.
 */
using System;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.MetadataWebServicesClient.Description;
using SourceCode.Runtime.WebServices;
using SourceCode.SmartObjects.Runtime;

namespace SourceCode.Runtime.Services.SmartObjects {
	///<summary>Service Object Method Parameters</summary>
	public class ServiceObjectMethodParameter : ContainerXmlTextSerializable, IMetadata {
		///<summary>{ServiceObjectMethodParameter.Constructors.Initialize}</summary>
		public ServiceObjectMethodParameter() {}
		#region Fields (5) 
		/// <summary>
		/// Stored apart from _map. The Map setter can only turn it on; setting Map to null or to a
		/// None-type mapping leaves it as it was.
		/// </summary>
		private bool _hasMapping;
		private Mapping _map;

		private PropertyDefinitionType _type;

		private MetaDataDefinition _metadata = new MetaDataDefinition();

		private string _servicePropertyType = string.Empty;
		#endregion Fields 

		#region Properties (6) 

		///<summary>{ServiceObjectMethodParameter.Properties.HasMapping}</summary>
		public bool HasMapping {
			get { return _hasMapping; }
			set { _hasMapping = value; }
		}

		///<summary>{ServiceObjectMethodParameter.Properties.Map}</summary>
		public Mapping Map {
			get { return _map; }
			set {
				_map = value;
				// A mapping counts only when its type is something other than None.
				if( value != null && value.MappingType != PropertyMappingType.None )
					_hasMapping = true;
			}
		}

		///<summary>{ServiceObjectMethodParameter.Properties.Metadata}</summary>
		public MetaDataDefinition Metadata {
			get { return _metadata; }
			internal set { _metadata = value; }
		}

		///<summary>{ServiceObjectMethodParameter.Properties.ServiceObjectMethod}</summary>
		public ServiceObjectMethod ServiceObjectMethod {
			// Null when the container is missing or is not a ServiceObjectMethod.
			get { return Container as ServiceObjectMethod; }
		}

		/// <summary>
		/// The ServicePropertyType for this Service Object Method Parameter.
		/// </summary>
		public string ServicePropertyType {
			get { return _servicePropertyType; }
			internal set { _servicePropertyType = value; }
		}

		///<summary>{ServiceObjectMethodParameter.Properties.Type}</summary>
		public PropertyDefinitionType Type {
			get { return _type; }
			internal set { _type = value; }
		}
		#endregion Properties 

		#region Methods (2) 

		///<summary>{ServiceObjectMethodParameter.Methods.ReadXml}</summary>
		///<param name="reader">{ServiceObjectMethodParameter.Methods.ReadXml.Params.reader}</param>
		public override void ReadXml( XmlTextReader reader ) {
			// If the reader is not on a "parameter" start tag, nothing is read or consumed.
			if( reader.IsStartElement( "parameter" ) == true )
			{
				this.Name = reader.GetAttribute( "name" );
				// Parsed ignoring case, which matches the lowercase text WriteXml emits. A missing
				// or unknown sotype makes Enum.Parse throw.
				this.Type = (PropertyDefinitionType)Enum.Parse( typeof( PropertyDefinitionType ), reader.GetAttribute( "sotype" ), true );
				ServicePropertyType = reader.GetAttribute( "type" );
				if( reader.IsEmptyElement == false )
				{
					reader.ReadStartElement( "parameter" );

					// Child content is read only when the first node inside the parameter is not
					// itself an empty element.
					if( reader.IsEmptyElement == false )
					{
						this.Metadata.ReadXml( reader );

						// This is the wrapped form that WriteXml produces: <mappings><mapping
						// .../></mappings>.
						if( reader.IsStartElement( "mappings" ) == true )
						{
							reader.ReadStartElement( "mappings" );
							this.Map = new Mapping();
							this.Map.ReadXml( reader );
							if( this.Map.MappingType != PropertyMappingType.None )
								this.HasMapping = true;
							reader.ReadEndElement();
						}

						// This is the bare form. Here HasMapping becomes true only through the Map
						// setter, and only when the mapping type is not None.
						if( reader.IsStartElement( "mapping" ) == true )
						{
							this.Map = new Mapping();
							this.Map.ReadXml( reader );
						}

						reader.ReadEndElement();
					}
				}
				else
					reader.Skip();
			}
		}

		///<summary>{ServiceObjectMethodParameter.Methods.WriteXml}</summary>
		///<param name="writer">{ServiceObjectMethodParameter.Methods.WriteXml.Params.writer}</param>
		public override void WriteXml( XmlTextWriter writer ) {
			writer.WriteStartElement( "parameter" );

			writer.WriteAttributeString( "name", this.Name );
			writer.WriteAttributeString( "type", this.ServicePropertyType );
			// Written lowercase; ReadXml parses it ignoring case, so the value round-trips.
			writer.WriteAttributeString( "sotype", this.Type.ToString().ToLower() );

			this.Metadata.WriteXml( writer );

			// HasMapping true with a null Map would throw here, so the two must be set together.
			if( this.HasMapping == true )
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
