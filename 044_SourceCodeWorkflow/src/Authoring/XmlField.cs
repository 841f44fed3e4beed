using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// <para>
	/// An <see cref="XmlField"/> is used for capturing data to be used throughout the course of a <see cref="Process"/> or <see cref="Activity">Step</see>.
	/// </para>
	/// <para>
	/// Remarks:
	/// </para>
	/// <para>
	/// Xml fields may be used to hold complex data, i.e.: a data set or a complex collection of elements.
	/// They are defined by associating a 'schema' with the field. Schemas are defined using the
	/// W3C Xml Schema language and may be supplied for the XmlField by providing the schema inline within a Schemas element,
	/// or may be stored in other CALRELIO objects, such as the Form and referencing it using a URI in the form: 
	/// CALRELIO://[Name of CALRELIO Object]/[Name of field storing schema reference within the object]
	/// </para>
	/// <para>
	/// When validating the XmlField, if a schema is available, the design component will attempt to validate <see cref="XmlField.Value"/> against all available schemas.
	/// If a schema can not be located or is invalid, a validation warning will appear for this field.
	/// </para>
	/// <para>
	/// Warning: if providing inline Xml for the Schemas element, be sure to enclose the data properly. <see cref="XmlField.AddSchemas"/> will assist in enclosing Xml schemas properly.
	/// For example, a field may be created holding multiple XSD schemas by using <see cref="XmlField.AddSchemas"/> to set the <see cref="XmlField.SchemaURI"/> during design time.
	/// The <see cref="XmlField.AddSchemas"/> method formats the schema(s) in XML that will be processed by the CALRELIO engines at runtime.
	/// </para>
	/// </summary>
	/// <remarks>
	///  <para>
	/// Xml fields may be used to hold complex data, i.e.: a data set or a complex collection of elements.
	/// They are defined by associating a 'schema' with the field. Schemas are defined using the
	/// W3C Xml Schema language and may be supplied for the XmlField by providing the schema inline within a Schemas element,
	/// or may be stored in other CALRELIO objects, such as the Form and referencing it using a URI in the form: 
	/// CALRELIO://[Name of CALRELIO Object]/[Name of field storing schema reference within the object]
	/// </para>
	/// <para>
	/// When validating the XmlField, if a schema is available, the design component will attempt to validate <see cref="XmlField.Value"/> against all available schemas.
	/// If a schema can not be located or is invalid, a validation warning will appear for this field.
	/// </para>
	/// <para>
	/// Warning: if providing inline Xml for the Schemas element, be sure to enclose the data properly. <see cref="XmlField.AddSchemas"/> will assist in enclosing Xml schemas properly.
	/// For example, a field may be created holding multiple XSD schemas by using <see cref="XmlField.AddSchemas"/> to set the <see cref="XmlField.SchemaURI"/> during design time.
	/// The <see cref="XmlField.AddSchemas"/> method formats the schema(s) in XML that will be processed by the CALRELIO engines at runtime.
	/// </para>
	/// </remarks>
	public sealed class XmlField : K2Object
	{
		private string _schemaURI;
		private string _category = null;
		private bool _audit;
		private bool _hidden;
		private bool _onDemand;
		private bool _isSchemaSet = false;
		private string _xslDocument;
		private FieldScope _scope;
		private string _value;
		private bool _log;
		private ValidationErrorCollection _errors;
		private bool _importedScema = false;

		/// <summary>
		/// Default constructor to create a new instance of <see cref="XmlField"/>
		/// </summary>
		public XmlField()
		{
			//Set default values
			Log = true;
			// The parent is still null here, so no scope check applies; OnContainerChanged later
			// assigns the real scope.
			Scope = FieldScope.Unknown;
			OnDemand = true;
			_xslDocument = String.Empty;
			_schemaURI = String.Empty;
			_value = String.Empty;
			_category = String.Empty;
			// The default values above are set through the setters, so the new field is then
			// marked as unmodified.
			SetModified(false);
		}

		/// <summary>
		/// Constructor for creating a new instance of <see cref="XmlField"/>
		/// </summary>
		/// <param name="name">The name of the field. <see cref="ProcessField.Name"/></param>
		public XmlField(string name)
			: this()
		{
			Name = name;
			SetModified(false);
		}

		/// <summary>
		/// Constructor for creating a new instance of <see cref="XmlField"/>
		/// </summary>
		/// <param name="name">The name of the field. <see cref="ProcessField.Name"/></param>
		/// <param name="schemaURI">The URI to the location where the referenced schemas are kept. <see cref="SchemaURI"/>.</param>
		public XmlField(string name, string schemaURI)
			: this(name)
		{
			SchemaURI = schemaURI;
			SetModified(false);
		}

		/// <summary>
		/// Process designers may use this optional property to categorize the data held in this field.
		/// The meaning and content of this string is a contract between the process designer and external users of the workflow.
		/// </summary>
		/// <value></value>
		public string Category
		{
			get
			{
				return _category;
			}
			set
			{
				OnNotifyPropertyChanged("Category", ref _category, value);
			}
		}

		/// <summary>
		/// The <see cref="K2Object"/> that this instance is associated with.  
		/// This may be a <see cref="Process"/> or an <see cref="SourceCode.Workflow.Authoring.Activity"/> instance.
		/// </summary>
		public K2Object Parent
		{
			get
			{
				return (K2Object)Container;
			}
			internal set
			{
				Container = value;
			}
		}

		/// <summary>
		/// If true, indicates auditing is desired.  
		/// It is up to the server to implement the desired behavior.  
		/// Implementations may ignore this value, or use it.
		/// </summary>
		public bool Audit
		{
			get
			{
				return _audit;
			}
			set
			{
				OnNotifyPropertyChanged("Audit", ref _audit, value);
			}
		}

		/// <summary>
		/// If true, the field will be hidden from display.  
		/// It is up to the runtime implementation to use this, or ignore it.
		/// </summary>
		public bool Hidden
		{
			get
			{
				return _hidden;
			}
			set
			{
				OnNotifyPropertyChanged("Hidden", ref _hidden, value);
			}
		}

		/// <summary>
		/// If true (the default), the <see cref="XmlField"/> will be loaded on-demand.
		/// If false, the <see cref="XmlField"/> will be loaded and serialized along with the process or activity instance data.
		/// </summary>
		public bool OnDemand
		{
			get
			{
				return _onDemand;
			}
			set
			{
				OnNotifyPropertyChanged("OnDemand", ref _onDemand, value);
			}
		}

		/// <summary>
		/// The location of the W3C Schema which describes the structure of the contents of this field.  
		/// In SmartForms, this should be of the format:
		///	<c>Form://[process/activity]/[Path to field].[Property on field]</c>
		///	In defining Forms schemas this form URI may be used: <c>Form://[Name of Form]/XMLFields/Collection/[Name of Field]</c>
		/// </summary>
		public string SchemaURI
		{
			get
			{
				return _schemaURI;
			}
			set
			{
				// Any new value, even one set directly, counts as a raw schema and not as a
				// wrapped list; AddSchemas sets the flag back to true afterwards.
				IsSchemaSet = false;
				OnNotifyPropertyChanged("SchemaURI", ref _schemaURI, value);
			}
		}

		/// <summary>
		/// Identifies if the schema for the field was imported. These values are used for UI purposes only.
		/// </summary>
		public bool ImportedSchema
		{
			get
			{
				return _importedScema;
			}
			set
			{
				OnNotifyPropertyChanged("ImportedSchema", ref _importedScema, value);
			}
		}

		/// <summary>
		/// Adds schemas for reference to the <see cref="XmlField"/>. This method will enclose the schemas properly in XML to prevent misparsing of the data during runtime.
		/// Use this method over manually enclosing inline schemas for the XmlField.
		/// </summary>
		/// <param name="schemas">Fully qualified schema(s) to be entered into the XmlField.</param>
		public void AddSchemas(string[] schemas)
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();

			try
			{
				// The setting is Auto, so the writer emits only the element content and adds no
				// XML declaration.
				settings.ConformanceLevel = ConformanceLevel.Auto;

				using (XmlWriter xw = XmlWriter.Create(sb, settings))
				{
					xw.WriteStartElement("Schemas");

					foreach (string s in schemas)
					{
						xw.WriteStartElement("Schema");
						// WriteValue escapes each schema as element text. GetSchemas reads it back
						// through InnerText, which gives the original schema text again.
						xw.WriteValue(s);
						xw.WriteEndElement();
					}

					xw.WriteEndElement();
					xw.Flush();
					// SchemaURI is assigned before IsSchemaSet, because its setter clears the
					// flag; reversing the order would leave the flag false.
					SchemaURI = sb.ToString();
				}
				IsSchemaSet = true;
			}
			finally
			{
				settings = null;
				sb = null;
			}
		}

		/// <summary>
		/// Identifies if the schema for the field could be resolved. These values are used for UI purposes only.
		/// </summary>
		public bool IsSchemaSet
		{
			get
			{
				return _isSchemaSet;
			}
			set
			{
				OnNotifyPropertyChanged("IsSchemaSet", ref _isSchemaSet, value);
			}
		}

		/// <summary>
		/// Supplies XSLT Document that is used to display the XmlField in ClientAgent or DataView contexts.
		/// </summary>
		public string XslDocument
		{
			get
			{
				return _xslDocument;
			}
			set
			{
				OnNotifyPropertyChanged("XslDocument", ref _xslDocument, value);
			}
		}

		/// <summary>
		/// The scope in which this <see cref="ProcessField"/> is exposed and accessible.
		/// This property should not be set, and is implementation dependent on process creation.
		/// For a process (<see cref="Process.XmlFields"/>), value is <see cref="FieldScope.Process"/>, 
		/// for an activity see (<see cref="Activity.XmlFields"/>) scope is either <see cref="FieldScope.Destination"/> or <see cref="FieldScope.Activity"/> and may not be changed.
		/// </summary>
		public FieldScope Scope
		{
			get
			{
				return _scope;
			}
			set
			{
				// Without a parent any value is accepted. Under a process only Process is allowed;
				// under an activity only Activity or Destination.
				if (Parent is Process)
				{
					if (value != FieldScope.Process)
						throw new InvalidOperationException(Resources.ErrorXmlFieldScopeCannotBeChanged);
				}
				else if (Parent is Activity)
				{
					if (value != FieldScope.Activity && value != FieldScope.Destination)
						throw new InvalidOperationException(Resources.ErrorXmlFieldScopeCannotBeChanged);
				}
				OnNotifyPropertyChanged("Scope", ref _scope, value);
			}
		}

		/// <summary>
		/// The Xml Document value.
		/// </summary>
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				OnNotifyPropertyChanged("Value", ref _value, value);
			}
		}

		/// <summary>
		/// If true, indicates this field should be logged.
		/// If false, this field will not be logged.
		/// </summary>
		public bool Log
		{
			get
			{
				return _log;
			}
			set
			{
				OnNotifyPropertyChanged("Log", ref _log, value);
			}
		}

		/// <summary>
		/// See <see cref="PersistableObject.OnLoad"/> for more infomration.
		/// </summary>
		/// <param name="content">See <see cref="PersistableObject.OnLoad"/> for more infomration.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Audit"))
				Audit = content.GetPropertyAsBoolean("Audit");
			if (content.HasProperty("Hidden"))
				Hidden = content.GetPropertyAsBoolean("Hidden");
			if (content.HasProperty("OnDemand"))
				OnDemand = content.GetPropertyAsBoolean("OnDemand");
			if (content.HasProperty("XslDocument"))
				XslDocument = content.GetPropertyAsString("XslDocument");
			if (content.HasProperty("SchemaURI"))
				SchemaURI = content.GetPropertyAsString("SchemaURI");
			if (content.HasProperty("Value"))
				Value = content.GetPropertyAsString("Value");
			if (content.HasProperty("Log"))
				Log = content.GetPropertyAsBoolean("Log");
			// Scope is loaded through the checked setter, so a stored scope that does not match
			// the current parent throws here.
			if (content.HasProperty("Scope"))
				Scope = (FieldScope)content.GetPropertyAsEnum("Scope", typeof(FieldScope));
			if (content.HasProperty("Category"))
				Category = content.GetPropertyAsString("Category");
			// The schema flag is loaded after SchemaURI, because the SchemaURI setter clears it;
			// loading it first would lose the stored flag.
			if (content.HasProperty("IsSchemaSet"))
			{
				IsSchemaSet = content.GetPropertyAsBoolean("IsSchemaSet");
			}
			if (content.HasProperty("ImportedSchema"))
			{
				ImportedSchema = content.GetPropertyAsBoolean("ImportedSchema");
			}

			SetModified(false);
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				if (_errors != null)
					_errors.Dispose();
			}

			_schemaURI = null;
			_category = null;
			_xslDocument = null;
			_value = null;
			_errors = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// See <see cref="PersistableObject.OnSave"/> for more information.
		/// </summary>
		/// <param name="content">See <see cref="PersistableObject.OnSave"/> for more information.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (_audit)
				content.SetProperty("Audit", _audit);
			if (_hidden)
				content.SetProperty("Hidden", _hidden);
			// OnDemand and Log default to true, so only a false value is written; other flags are
			// written only when true.
			if (!_onDemand)
				content.SetProperty("OnDemand", _onDemand);
			if (!String.IsNullOrEmpty(_xslDocument))
				content.SetProperty("XslDocument", _xslDocument, true);
			if (!String.IsNullOrEmpty(_schemaURI))
				content.SetProperty("SchemaURI", _schemaURI, true);
			if (!String.IsNullOrEmpty(_value))
				content.SetProperty("Value", _value, true);

			// Scope is written every time, even when it is Unknown.
			content.SetProperty("Scope", _scope);

			if (!_log)
				content.SetProperty("Log", Log);
			if (!String.IsNullOrEmpty(_category))
				content.SetProperty("Category", _category);
			if (_isSchemaSet)
				content.SetProperty("IsSchemaSet", _isSchemaSet);
			if (_importedScema)
				content.SetProperty("ImportedSchema", _importedScema);

			SetModified(false);
		}

		/// <summary>	
		/// See <see cref="PersistableObject.OnContainerChanged"/> for more infomration.
		/// </summary>
		protected override void OnContainerChanged()
		{
			base.OnContainerChanged();

			// A process parent forces Process scope. An activity parent keeps Activity or
			// Destination, and any other scope becomes Destination.
			if (Parent != null)
			{
				if (Parent is Process)
				{
					Scope = FieldScope.Process;
				}
				else if (Parent is Activity)
				{
					if (Scope != FieldScope.Activity && Scope != FieldScope.Destination)
						Scope = FieldScope.Destination;
				}
			}
		}

		/// <summary>
		/// See <see cref="PersistableObject.Clone&lt;T&gt;"/> for more information.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>()
		{
			XmlField field = base.Clone<XmlField>();

			field.Audit = Audit;
			field.Hidden = Hidden;
			field.OnDemand = OnDemand;
			field.XslDocument = XslDocument;
			// SchemaURI is copied before IsSchemaSet, because its setter clears that flag.
			field.SchemaURI = SchemaURI;
			field.Value = Value;
			field.Scope = Scope;
			field.Log = Log;
			field.Category = Category;
			field.IsSchemaSet = IsSchemaSet;
			field.ImportedSchema = ImportedSchema;

			return field as T;
		}

		/// <summary>
		/// See <see cref="PersistableObject.ContainedList"/> for more information.
		/// </summary>
		protected sealed override IEnumerable ContainedList
		{
			get
			{
				// The contained list is the parent's XmlFields collection, or null if the field
				// has no parent of a known type.
				if (Parent is Process)
					return ((Process)Parent).XmlFields;
				if (Parent is Activity)
					return ((Activity)Parent).XmlFields;
				return null;
			}
		}

		/// <summary>
		/// See <see cref="PersistableObject.SerializationName"/> for more information.
		/// </summary>
		protected sealed override string SerializationName
		{
			get
			{
				return "XmlField";
			}
		}

		/// <summary>
		/// See <see cref="PersistableObject.Validate"/> for more information.
		/// </summary>
		/// <returns>See <see cref="PersistableObject.Validate"/> for more information.</returns>
		protected override ValidationErrorCollection Validate()
		{
			// _errors is kept in a field so that the reader's validation callback can add to the
			// same collection.
			_errors = base.Validate();

			// An empty or whitespace-only value only produces a warning, and no schema check is
			// done.
			if (String.IsNullOrEmpty(Value) || Value.Trim().Length == 0)
			{
				_errors.Add(new ValidationError(String.Format(Resources.ValidationWarningXmlFiledInitialValueIsEmpty, Name), true, this));
			}
			else
			{
				StringReader reader = new StringReader(Value);
				XmlReaderSettings xmlSettings = new XmlReaderSettings();
				xmlSettings.ValidationType = ValidationType.Schema;
				xmlSettings.ValidationFlags |= XmlSchemaValidationFlags.ProcessInlineSchema;
				xmlSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;

				try
				{
					// When schemas fail to load, the error is not a warning, and validation
					// continues with whatever schemas were added before the failure.
					xmlSettings.Schemas.Add(GetSchemas());
				}
				catch (Exception ex)
				{
					string message = ex.Message;

					// Example: a message "Bad element" becomes "Bad element." so that the sentence
					// closes properly.
					if (!message.EndsWith("."))
						message += ".";

					_errors.Add(new ValidationError(String.Format("The schema for XmlField '{0}' is invalid. {1}", Name, message), false, this));
				}

				// With no schemas, for example an empty SchemaURI, the value is not parsed or
				// validated at all.
				if (xmlSettings.Schemas.Count > 0)
				{
					xmlSettings.ValidationEventHandler += XmlReader_ValidationEventHandler;
					XmlReader xmlReader = XmlReader.Create(reader, xmlSettings);

					try
					{
						// The document is read through to the end only so that the validation
						// events fire. A parse error ends the read and is reported as a warning.
						while (xmlReader.Read())
						{
						}
					}
					catch (Exception ex)
					{
						_errors.Add(new ValidationError(String.Format(Resources.ValidationWarningXmlFieldInvalidInitialValue, Name, ex.Message), true, this));
					}
					finally
					{
						if (xmlReader != null)
							xmlReader.Close();

						if (xmlSettings != null)
						{
							xmlSettings.ValidationEventHandler -= XmlReader_ValidationEventHandler;
							xmlSettings = null;
						}
					}
				}
			}
			return _errors;
		}

		void XmlReader_ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			// Validation events are ignored when no error collection has been created.
			if (_errors != null)
			{
				// Schema warnings, such as finding no matching schema for an element, are reported
				// apart from real validation failures; both are warnings.
				if (e.Severity == XmlSeverityType.Warning)
				{
					_errors.Add(new ValidationError(String.Format(Resources.ValidationWarningXmlFieldMatchingSchemaNotFound, Name, e.Message), true, this));
				}
				else
				{
					_errors.Add(new ValidationError(String.Format(Resources.ValidationWarningXmlFieldSchemaValidationFailed, Name, e.Message), true, this));
				}
			}
		}

		/// <summary>
		/// SchemaURI holds either a wrapper written by AddSchemas, used when IsSchemaSet is true,
		/// or one inline schema. The first schema that fails stops the loop and is rethrown to
		/// Validate.
		/// </summary>
		private XmlSchemaSet GetSchemas()
		{
			XmlSchemaSet schemas = new XmlSchemaSet();

			if (IsSchemaSet)
			{
				XmlDocument schemaInformation = new XmlDocument();
				// The resolver is null, so external entities and DTDs in the wrapper are not
				// resolved.
				schemaInformation.XmlResolver = null;
				schemaInformation.LoadXml(SchemaURI);

				// Each child element's text is one complete schema, as AddSchemas writes it.
				foreach (XmlNode schema in schemaInformation.DocumentElement)
				{
					StringReader schemaReader = null;

					try
					{
						schemaReader = new StringReader(schema.InnerText);
						XmlSchema xSchema = ReadSchema(schemaReader);
						schemas.Add(xSchema);
					}
					catch (Exception ex)
					{
						if (schemaReader != null)
							schemaReader.Dispose();

						// "throw ex" resets the stack trace; only the message is used by Validate.
						throw ex;
					}
				}
			}
			else if (!String.IsNullOrEmpty(SchemaURI))
			{
				StringReader schemaReader = null;

				try
				{
					schemaReader = new StringReader(SchemaURI);
					XmlSchema schema = ReadSchema(schemaReader);
					schemas.Add(schema);
				}
				catch (Exception ex)
				{
					if (schemaReader != null)
						schemaReader.Dispose();

					throw ex;
				}
			}

			return schemas;
		}

		private XmlSchema ReadSchema(TextReader schemaReader)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			// DTDs are ignored and no resolver is set, so reading a schema never fetches external
			// resources.
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;

			// The handler receives schema compile messages and discards them, so only exceptions
			// thrown by Read reach the caller.
			return XmlSchema.Read(XmlReader.Create(schemaReader, settings), SchemaValidationEventHandler);
		}

		private void SchemaValidationEventHandler(object sender, ValidationEventArgs e)
		{
			//Swallow schema validation event, we're only validating the XML against the Schema
		}
	}
}
