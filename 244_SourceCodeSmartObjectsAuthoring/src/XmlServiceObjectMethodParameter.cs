using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SourceCode.Framework;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Authoring
{
	public class XmlServiceObjectMethodParameter : ServiceObjectMethodParameter
	{
		private MappingCollection _mappings;
		private System.Xml.Schema.XmlSchema _schema;
		private System.Xml.XmlDocument _xmlDocument;

		/// <summary>
		/// Instances can only be created inside the assembly, and each is flagged as not publicly
		/// creatable.
		/// </summary>
		internal XmlServiceObjectMethodParameter()
		{
			base.IsPublicCreatable = false;
		}

		public MappingCollection Mappings
		{
			get
			{
				if (_mappings == null)
				{
					_mappings = new MappingCollection(this);
				}
				return _mappings;
			}
		}

		/// <summary>
		/// Reading Schema stores a new empty schema when none is set, so a later OnSave will
		/// serialize it. The same holds for XmlDocument.
		/// </summary>
		public System.Xml.Schema.XmlSchema Schema
		{
			get
			{
				if (_schema == null)
				{
					_schema = new System.Xml.Schema.XmlSchema();
				}
				return _schema;
			}
			internal set
			{
				OnNotifyPropertyChanged("Schema", ref _schema, value);
			}
		}

		public System.Xml.XmlDocument XmlDocument
		{
			get
			{
				if (_xmlDocument == null)
				{
					_xmlDocument = new XmlDocument();
				}
				return _xmlDocument;
			}
			internal set
			{
				OnNotifyPropertyChanged("XmlDocument", ref _xmlDocument, value);
			}
		}

		protected override string SerializationName
		{
			get
			{
				return "XmlServiceObjectMethodParameter";
			}
		}

		#region Methods

		/// <summary>
		/// Clears the current name mapping between the <see cref="SmartObjectMethodParameter"/> 
		/// and the <see cref="ServiceObjectMethod"/> parameter.
		/// </summary>
		public override void ClearMapping()
		{
			// Clear all mappings
			Mappings.Clear();

			// call base
			base.ClearMapping();
		}

		/// <summary>
		/// Clears the name mapping between the specificed <see cref="SmartObjectMethodParameter"/> 
		/// and the <see cref="ServiceObjectMethod"/> parameter.
		/// </summary>
		/// <param name="smartObjectMethodParameterName">The parameter name.</param>
		public void ClearMapping(String smartObjectMethodParameterName)
		{
			// Delegates to the mapping collection for the given name and, unlike the parameterless
			// overload, does not call the base ClearMapping.
			Mappings.ClearMapping(smartObjectMethodParameterName);
		}

		#endregion // Methods

		#region Disposal

		/// <summary>
		/// Release all references.
		/// </summary>
		/// <param name="disposing"/>
		protected override void Dispose(bool disposing)
		{
			// A second call returns at once. Mappings are disposed only when disposing, while all
			// references are dropped in both cases.
			if (IsDisposed)
				return;

			if (_mappings != null && disposing)
				_mappings.Dispose();
			_mappings = null;

			_schema = null;
			_xmlDocument = null;

			base.Dispose(disposing);
		}

		#endregion

		#region Cloning and serialization

		/// <summary>
		/// Copies by saving this parameter to a memory stream and loading it into a new instance,
		/// then gives the copy a fresh Guid. The result is always built as
		/// XmlServiceObjectMethodParameter, so a T it cannot be cast to yields null.
		/// </summary>
		public override T Clone<T>()
		{
			XmlServiceObjectMethodParameter clone = new XmlServiceObjectMethodParameter();

			using (System.IO.MemoryStream MemStream = new System.IO.MemoryStream())
			{
				SerializationInfoProvider si = new SerializationInfoProvider();
				si.Save(this, MemStream);

				MemStream.Seek(0, System.IO.SeekOrigin.Begin);

				si.Load(clone, MemStream);

				clone.Guid = Guid.NewGuid();

				return clone as T;
			}
		}

		/// <summary>
		/// Mappings are stored only when there is at least one. The schema and document are stored
		/// as strings only if their fields are set, so this step never creates the lazy objects.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Save the specific properties for this
			// object to the serialization info.

			// Save mappings as a straight ready-only property
			if (_mappings != null && _mappings.Count > 0)
				content.SetListProperty("Mappings", _mappings);

			// Serialize Schema as a nested ready-only property
			if (_schema != null)
			{
				// Save the Schema without the xml declaration.
				StringBuilder schemaStr = new StringBuilder();
				XmlWriterSettings schemaSettings = new XmlWriterSettings();
				schemaSettings.OmitXmlDeclaration = true;
				using (XmlWriter schemaWriter = XmlWriter.Create(schemaStr, schemaSettings))
				{
					this.Schema.Write(schemaWriter);
					schemaWriter.Flush();
				}

				// Store as a string to preserve the xml
				content.SetProperty("Schema", schemaStr.ToString());
				schemaStr = null;
				schemaSettings = null;
			}
			if (_xmlDocument != null)
			{
				// Serialize XmlDocument as a nested readonly property.
				// Save the XmlDocument without the xml declaration.
				StringBuilder xmlDocStr = new StringBuilder();
				XmlWriterSettings xmlDocSettings = new XmlWriterSettings();
				xmlDocSettings.OmitXmlDeclaration = true;
				using (XmlWriter xmlWriter = XmlWriter.Create(xmlDocStr, xmlDocSettings))
				{
					this.XmlDocument.WriteTo(xmlWriter);
					xmlWriter.Flush();

					// Store as a string to preserve the xml
					content.SetProperty("XmlDocument", xmlDocStr.ToString());
				}
				xmlDocSettings = null;
				xmlDocStr = null;
			}

			// Object is no longer dirty
			SetModified(false);
		}

		/// <summary>
		/// Empty or missing schema and document strings leave the current values in place.
		/// Otherwise the schema is deserialized with XmlSerializer and the document is rebuilt from
		/// its string, both through the change-notifying setters.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Load the specific properties for this
			// object from the serialization info.

			// Load mappings, its a straight ready only
			if (content.HasProperty("Mappings"))
				content.GetListProperty("Mappings", this.Mappings);

			// Reload schema
			if (content.HasProperty("Schema"))
			{
				string schemaStr = content.GetPropertyAsString("Schema");
                if (!String.IsNullOrEmpty(schemaStr))
				{
                    using (XmlReader schemaReader = XmlExtensions.CreateXmlReader(schemaStr, true))
					{
						System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(System.Xml.Schema.XmlSchema));
						this.Schema = (System.Xml.Schema.XmlSchema)xs.Deserialize(schemaReader);
						xs = null;
					}
				}
			}

			// Rebuild XmlDocument
			if (content.HasProperty("XmlDocument"))
			{
				string xmlDocStr = content.GetPropertyAsString("XmlDocument");
                if (!String.IsNullOrEmpty(xmlDocStr))
				{
                    this.XmlDocument = XmlExtensions.CreateXmlDocument(xmlDocStr, true);
				}
			}

			// This object should not be dirty
			SetModified(false);
		}

		/// <summary>
		/// Lets the loader create the Mapping items of the stored Mappings list; any other name
		/// goes to the base.
		/// </summary>
		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			if (name == "Mapping")
				return new Mapping();
			else
				return base.CreateNonPublicInstance(name);
		}

		#endregion // Cloning and serialization

		private void schema_ValidationEventHandler(object sender, ValidationEventArgs e)
		{
		}

		public override void ReadXml(XmlTextReader reader)
		{
			if (reader.IsStartElement("parameter"))
			{
				if (!reader.IsEmptyElement)
				{
					this.Name = reader.GetAttribute("name");
					if (reader.GetAttribute("sotype") != null)
						this.Type = (PropertyDefinitionType)(Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true)); ;
					this.ServicePropertyType = reader.GetAttribute("type");
					reader.ReadStartElement("parameter");

					this.Metadata.ReadXml(reader);

					this.Mappings.ReadXml(reader);

					// HasMapping is set here when mappings were read, but never cleared here.
					if (this.Mappings.Count > 0)
						this.HasMapping = true;

					bool hasSchema = false;
					// The <schema> wrapper is optional, and its end tag is consumed only if its
					// start tag was. The schema itself is recognised only under the xs or xsd
					// prefix, matched by qualified name.
					if (reader.IsStartElement("schema"))
					{
						hasSchema = true;
						reader.ReadStartElement("schema");
					}

					if (reader.IsStartElement("xs:schema") || reader.IsStartElement("xsd:schema"))
					{
						System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(System.Xml.Schema.XmlSchema));
						this.Schema = new System.Xml.Schema.XmlSchema();
						this.Schema = (System.Xml.Schema.XmlSchema)xs.Deserialize(reader);
					}
					if (hasSchema)
					{
						reader.ReadEndElement();
					}

					bool hasXmldocument = false;
					if (reader.IsStartElement("xmldocument"))
					{
						hasXmldocument = true;
						reader.ReadStartElement("xmldocument");
					}

					// Inside <xmldocument> the next node is deserialized as an XmlDocument with
					// XmlSerializer, and then the wrapper is closed.
					if (hasXmldocument)
					{
						System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(System.Xml.XmlDocument));
						this.XmlDocument = new System.Xml.XmlDocument();
						this.XmlDocument = (System.Xml.XmlDocument)xs.Deserialize(reader);
					}
					if (hasXmldocument)
					{
						reader.ReadEndElement();
					}

					if (reader.IsStartElement("xpaths"))
					{
						reader.Skip();
					}

					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
		}

		/// <summary>
		/// Writes the name, the lower-case sotype and the type, then metadata, and mappings only
		/// when HasMapping is set. The schema and document are not written here, so they travel
		/// only through OnSave.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("parameter");
			writer.WriteAttributeString("name", this.Name);

			writer.WriteAttributeString("sotype", this.Type.ToString().ToLowerInvariant());

			writer.WriteAttributeString("type", this.ServicePropertyType);

			this.Metadata.WriteXml(writer);

			if (this.HasMapping)
			{
				this.Mappings.WriteXml(writer);
			}

			writer.WriteEndElement();
		}
	}
}
