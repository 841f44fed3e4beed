/*
 * Extends ServiceObjectProperty with three lazily created parts: a mapping collection, an XML
 * schema and an XML document. Persistence runs two ways. OnSave and OnLoad store the schema and
 * document as declaration-free XML strings and the mappings as a list property. WriteXml and
 * ReadXml use a property element with name, sotype and type attributes, metadata and mappings, and
 * WriteXml emits no schema or document although ReadXml accepts them. Both Clone overloads save
 * the object into a MemoryStream with a SerializationInfoProvider and load it into a new instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.Framework;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Represents a XmlServiceObject property. This is a special service object for XML and XSD,
	/// typically created through the Import from XML wizard.
	/// </summary>
	public class XmlServiceObjectProperty : ServiceObjectProperty
	{
		#region Private Fields

		/// <summary>
		/// These stay null until a getter creates them; OnSave tests the fields directly, so parts
		/// never touched are not written.
		/// </summary>
		private MappingCollection _mappings;
		private XmlSchema _schema;
		private XmlDocument _xmlDocument;

		#endregion

		#region Constructor

		/// <summary>
		/// Internal, so outside code cannot construct one directly; it also sets IsPublicCreatable
		/// to false.
		/// </summary>
		internal XmlServiceObjectProperty()
		{
			IsPublicCreatable = false;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Repeat calls return at once. The mapping collection is disposed only when disposing is
		/// true, but all three references are dropped before the base cleanup either way.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed) {
				return;
			}
			if (disposing && (_mappings != null)) {
				_mappings.Dispose();
			}
			_mappings = null;
			_schema = null;
			_xmlDocument = null;
			base.Dispose(disposing);
		}

		#endregion

		#region Public Properties

/// <summary>
/// Define mapping of EntityComponent properties to Service Properties
/// </summary>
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
			protected set
			{
				OnNotifyPropertyChanged("Mappings", ref _mappings, value);

				// HasMapping follows the new collection's count: zero gives false, one or more
				// gives true. The value must not be null, since its Count is read.
				if (value.Count <= 0)
				{
					HasMapping = false;
				}
				else
				{
					HasMapping = true;
				}
			}
		}

		/// <summary>
		/// Gets the Service Object Schema
		/// </summary>
		/// <value>The schema.</value>
		public XmlSchema Schema
		{
			// Never returns null: an empty XmlSchema is created and kept on first access, so
			// OnSave will then write it.
			get { return _schema ?? (_schema = new XmlSchema()); }
			internal set
			{
				OnNotifyPropertyChanged("Schema", ref _schema, value);
			}
		}

		/// <summary>
		/// Gets the xml document.
		/// </summary>
		/// <value>The xml document.</value>
		public XmlDocument XmlDocument
		{
			// Like Schema, reading this creates and keeps an empty document, which OnSave will
			// then write.
			get { return _xmlDocument ?? (_xmlDocument = new XmlDocument()); }
			internal set
			{
				OnNotifyPropertyChanged("XmlDocument", ref _xmlDocument, value);
			}
		}

		#endregion

		#region Public Methods

		protected override string SerializationName => "XmlServiceObjectProperty";

		/// <summary>
		/// Empties this class's mappings before the base clears its own mapping state.
		/// </summary>
		public override void ClearMapping()
		{
			Mappings.Clear();
			base.ClearMapping();
		}

		public void ClearMapping(string smartObjectPropertyName)
		{
			Mappings.ClearMapping(smartObjectPropertyName);
		}

		/// <summary>
		/// The stream is rewound before Load, or Load would start at its end. The copy gets a fresh
		/// Guid, and "as T" yields null if T does not fit.
		/// </summary>
		public override T Clone<T>()
		{
			var result = new XmlServiceObjectProperty();

			using (var stream = new MemoryStream())
			{
				var info = new SerializationInfoProvider();

				info.Save(this, stream);
				stream.Seek(0, SeekOrigin.Begin);
				info.Load(result, stream);

				// Need to insure new Guid (original cloned Guid)
				result.Guid = Guid.NewGuid();

				return result as T;
			}
		}

		/// <summary>
		/// Unlike Clone&lt;T&gt;, this overload assigns no new Guid after loading.
		/// </summary>
		public override PersistableObject Clone()
		{
			using (var stream = new MemoryStream())
			{
				var info = new SerializationInfoProvider();
				info.Save(this, stream);

				var newSrv = new XmlServiceObjectProperty();
				stream.Seek(0, SeekOrigin.Begin);
				info.Load(newSrv, stream);

				return newSrv;
			}
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Mappings are written only when the collection exists and is non-empty.
			if ((_mappings != null) && (_mappings.Count > 0))
			{
				content.SetListProperty("Mappings", _mappings);
			}

			if (_schema != null)
			{
				var stringBuilder = new System.Text.StringBuilder();
				var xmlWriterSettings = new XmlWriterSettings
				{
					OmitXmlDeclaration = true
				};
				// Writing into a StringBuilder with OmitXmlDeclaration gives a bare schema string
				// that OnLoad reads back with XmlSerializer.
				using (var xtw = XmlWriter.Create(stringBuilder,
				                                  xmlWriterSettings))
				{
					Schema.Write(xtw);
					// Flush before reading the builder, because the writer is still open and may
					// hold buffered output.
					xtw.Flush();
					content.SetProperty("Schema", stringBuilder.ToString());
				}
			}

			if (_xmlDocument != null)
			{
				var stringBuilder = new System.Text.StringBuilder();
				var xmlWriterSettings = new XmlWriterSettings
				{
					OmitXmlDeclaration = true
				};
				using (var xtw = XmlWriter.Create(stringBuilder,
				                                  xmlWriterSettings))
				{
					XmlDocument.WriteTo(xtw);
					xtw.Flush();
					content.SetProperty("XmlDocument", stringBuilder.ToString());
				}
			}

			// Saving clears the modified flag.
			SetModified(false);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Missing keys leave each part as it was; mappings load into the lazily created
			// collection.
			if (content.HasProperty("Mappings"))
			{
				content.GetListProperty("Mappings", Mappings);
			}

			if (content.HasProperty("Schema"))
			{
				var schemaXml = content.GetPropertyAsString("Schema");
				// A null or empty stored string also leaves Schema unchanged.
				if (!string.IsNullOrEmpty(schemaXml))
				{
					using (
						var text = XmlExtensions.CreateXmlReader(schemaXml, true)
					)
					{
						var xmlSerializer =
						 new XmlSerializer(typeof (XmlSchema));
						Schema = (XmlSchema) xmlSerializer.Deserialize(text);
					}
				}
			}

			if (content.HasProperty("XmlDocument"))
			{
				var xmldoc = content.GetPropertyAsString("XmlDocument");
				if (!string.IsNullOrEmpty(xmldoc))
				{
					XmlDocument = XmlExtensions.CreateXmlDocument(xmldoc, true);
				}
			}

			// Clears the modified flag after the setters above have run.
			SetModified(false);
		}

		/// <summary>
		/// Creates a Mapping for the name "Mapping" and passes any other name to the base class.
		/// </summary>
		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			if (name == "Mapping")
			{
				return new Mapping();
			}
			return base.CreateNonPublicInstance(name);
		}

		private void schema_ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			// do nothing
		}

		public override void ReadXml(XmlTextReader reader)
		{
			// Acts only when positioned on a property start element; otherwise it reads nothing.
			if (reader.IsStartElement("property")) {
				Name = reader.GetAttribute("name");
				if (reader.GetAttribute("sotype") != null) {
					// Parsed case-insensitively, so the lowercase "text" written by WriteXml maps
					// back to Text; an unknown value makes Enum.Parse throw.
					Type =
						(PropertyDefinitionType)
							Enum.Parse(typeof (PropertyDefinitionType),
							           reader.GetAttribute("sotype"),
							           true);
				}
				if (reader.GetAttribute("type") != null) {
					ServicePropertyType = reader.GetAttribute("type");
				}
				// An empty property element has no children and is skipped whole.
				if (!reader.IsEmptyElement) {
					reader.ReadStartElement("property");
					// Reload datatypes
					if (reader.IsStartElement("metadata")) {
						Metadata.ReadXml(reader);
					}
					// Each pass tries mappings, an optional schema wrapper, an optional
					// xmldocument wrapper, then skips xpaths and value sections, until the closing
					// property tag is reached.
					while (reader.Name != "property") {
						// Records the position so that a pass which consumes nothing can be
						// detected below.
						int pos = reader.LinePosition, num = reader.LineNumber;
						Mappings.ReadXml(reader);
						if (Mappings.Count > 0) {
							HasMapping = true;
						}
						var startSchemaRead = false;
						// The schema may sit in a schema wrapper or appear directly as xs:schema
						// or xsd:schema; the wrapper end tag is read only if its start was.
						if (reader.IsStartElement("schema")) {
							startSchemaRead = true;
							reader.ReadStartElement("schema");
						}
						if (reader.IsStartElement("xs:schema") ||
						    reader.IsStartElement("xsd:schema")) {
							var schemaSerializer =
								new XmlSerializer(typeof (XmlSchema));
							Schema = new XmlSchema();
							Schema =
								(XmlSchema)
									schemaSerializer.Deserialize(reader);
						}
						if (startSchemaRead) {
							reader.ReadEndElement(); // schema element
						}

						var startXmlRead = false;
						// The document is read only inside an xmldocument wrapper, whose end tag
						// is then consumed.
						if (reader.IsStartElement("xmldocument")) {
							startXmlRead = true;
							reader.ReadStartElement("xmldocument");
						}
						if (startXmlRead) {
							var xmlDoc = new XmlSerializer(typeof (XmlDocument));
							XmlDocument = new XmlDocument();
							XmlDocument =
								(XmlDocument) xmlDoc.Deserialize(reader);
						}
						if (startXmlRead) {
							reader.ReadEndElement();
							// xmldoc element
						}
						if (reader.IsStartElement("xpaths")) {
							// Skip this section, unused.
							reader.Skip();
						}
						if (reader.IsStartElement("value")) {
							// Skip this section, unused.
							reader.Skip();
						}
						// An unrecognised child leaves the position unchanged, so the pass throws
						// here instead of looping forever.
						if (pos == reader.LinePosition && num == reader.LineNumber) {
							throw new Exception("Error internal loop: XmlServiceObjectProperty");
						}
					}
					reader.ReadEndElement(); // end property
				}
				else {
					reader.Skip();
				}
			}
		}

		/// <summary>
		/// Writes name, lowercase sotype and type attributes, then metadata, and mappings only when
		/// there are some.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("property");
			// Name
			writer.WriteAttributeString("name", Name);
			writer.WriteAttributeString("sotype",
			                            Type.ToString().ToLowerInvariant());
			writer.WriteAttributeString("type", ServicePropertyType);
			Metadata.WriteXml(writer);

			if (Mappings.Count > 0) {
				Mappings.WriteXml(writer);
			}

			// Close
			writer.WriteEndElement();
		}

		#endregion
	}
}
