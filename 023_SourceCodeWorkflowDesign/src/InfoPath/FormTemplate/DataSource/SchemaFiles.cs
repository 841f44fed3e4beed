using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.PublicObjects.EventArgs;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource
{
	/// <summary>
	/// Keeps the editable schema and the root schema of a form template package in step with added
	/// or removed data groups. Schemas are loaded lazily on the first AddElements or RemoveElements
	/// call.
	/// </summary>
	internal class SchemaFiles : IDisposable
	{
		private ManifestFile _manifest;
		private DirectoryInfo _folder;
		private TemplateFile _template;

		private bool _isEditable;
		private bool _editableSchemaIsRootSchema;

		const string _defaultSchemaFileName = "myschema.xsd";
		private FileInfo _rootSchemaFile;
		private FileInfo _editableSchemaFile;
		private XmlSchema _rootSchema;
		private XmlSchema _editableSchema;

		private bool _isDisposed;

		internal SchemaFiles(DirectoryInfo folder, ManifestFile manifest, TemplateFile template)
		{
			_folder = folder;
			_manifest = manifest;
			_template = template;

			// determine whether or not the form columns are editable and add the relevant schema if so
			_isEditable = !_manifest.EditableNamespace.Equals(XmlQualifiedName.Empty);
			// determine whether or not the editable namespace is the root namespace
			_editableSchemaIsRootSchema = _template.Xml.DocumentElement.NamespaceURI.CompareTo(_manifest.EditableNamespace.Namespace) == 0;
		}

		internal void Update()
		{
			// Nothing is written until a schema has been loaded or created, so calling this before
			// any edit is a no-op.
			if (_editableSchemaFile == null
				|| _editableSchema == null)
			{
				return;
			}

			Utilities.SaveXsdFile(_editableSchema, _editableSchemaFile.FullName);
		}

		private void InitializeSchemas(FileCollection packageFiles)
		{
			if (_isEditable)
			{
				// process the editable schema
				_editableSchemaFile = new FileInfo(Path.Combine(_folder.FullName, GetFileName(_folder, _manifest.EditableNamespace.Namespace, true)));
				// The package file entry and the manifest schema reference are registered before
				// the schema is read, so a newly created file is already listed even though it is
				// only written by Update.
				AddFileToManifest(packageFiles);
				AddSchemaToManifest();
				// createNew is true, so a missing file yields a fresh schema that imports the root
				// schema.
				_editableSchema = GetSchema(_editableSchemaFile, true);

				// process the root schema
				if (!_editableSchemaIsRootSchema)
				{
					// the root schema is a different file to the editable schema
					_rootSchemaFile = new FileInfo(Path.Combine(_folder.FullName, GetFileName(_folder, _template.Xml.DocumentElement.NamespaceURI, false)));
					// createNew is false here, so a missing root schema file leaves _rootSchema
					// null.
					_rootSchema = GetSchema(_rootSchemaFile, false);
				}
			}

			// now to compile the schemas one last time to ensure that everything is in line
			Compile();
		}


		private string GetFileName(DirectoryInfo directoryPath, string targetNamespace, bool createNew)
		{
			if (string.IsNullOrEmpty(targetNamespace))
			{
				// An empty namespace is stored in the manifest under the key "[null]", which
				// GetRootSchemaFileName and AddImport also use.
				targetNamespace = "[null]";
			}

			if (!_manifest.SchemaFileNames.ContainsKey(targetNamespace))
			{
				if (!createNew)
				{
					// Without createNew an unknown namespace yields an empty file name, not a new
					// manifest entry.
					return string.Empty;
				}

				// A new mapping gets a file name derived from "myschema.xsd" that does not clash
				// with files already in the folder.
				_manifest.SchemaFileNames.Add(targetNamespace, Utilities.GetNewFileName(_defaultSchemaFileName, directoryPath));
			}

			return _manifest.SchemaFileNames[targetNamespace];
		}

		private void AddFileToManifest(FileCollection packageFiles)
		{
			// Matched by file name only, so an existing entry keeps its own namespace and
			// editability properties.
			if (packageFiles.Contains(_editableSchemaFile.Name))
			{
				return;
			}

			// create a new file
			var newFile = new Files.File(_editableSchemaFile.Name);
			newFile.Properties.Add(new FileProperty("namespace", _manifest.EditableNamespace.Namespace));
			newFile.Properties.Add(new FileProperty("editability", "full"));

			// and add it to the form template
			packageFiles.Add(newFile);
		}

		private void AddSchemaToManifest()
		{
			if (_manifest.HasDocumentSchema(_editableSchemaFile.Name))
			{
				return;
			}

			// add new schema reference
			_manifest.AddDocumentSchema(_manifest.EditableNamespace.Namespace, _editableSchemaFile.Name);
		}

		private XmlSchema GetSchema(FileInfo file, bool createNew)
		{
			if (!file.Exists
				&& !createNew)
			{
				return null;
			}

			XmlSchema schema = null;

			// An existing file always wins over createNew; a new schema is built only when the
			// file is absent.
			if (file.Exists)
			{
				using (XmlReader reader = XmlReader.Create(file.FullName))
				{
					schema = XmlSchema.Read(reader, Utilities.RaiseXmlValidationErrors);
					reader.Close();
				}
			}
			else
			{
				schema = CreateEditableSchema();
			}

			return schema;
		}


		internal string[] GetSchemaFilesAsStringArray()
		{
			// get the list of the filenames
			var filenames = GetSchemaFiles();

			// convert this into a string array of the files
			var xmlFileStrings = new List<string>();
			foreach (var file in filenames)
			{
				var xml = new XmlDocument();
				xml.XmlResolver = null;
				xml.Load(file.FullName);
				xmlFileStrings.Add(xml.OuterXml);
			}

			return xmlFileStrings.ToArray();
		}

		private FileInfo[] GetSchemaFiles()
		{
			var files = new List<FileInfo>();

			var rootSchemaFileName = GetRootSchemaFileName();

			// get list of files
			foreach (var filename in _manifest.SchemaFileNames.Keys)
			{
				var fi = _folder.GetFiles(_manifest.SchemaFileNames[filename]);
				if (fi != null && fi.Length >= 1)
				{
					// ensures that the schema file containing the root element isn't declared after a schema file importing it
					if (rootSchemaFileName.CompareTo(fi[0].Name) == 0)
					{
						files.Insert(0, fi[0]);
					}
					else
					{
						files.Add(fi[0]);
					}
				}
			}

			return files.ToArray();
		}

		private string GetRootSchemaFileName()
		{
			if (string.IsNullOrEmpty(_template.Xml.DocumentElement.NamespaceURI))
			{
				return _manifest.SchemaFileNames["[null]"];
			}

			return _manifest.SchemaFileNames[_template.Xml.DocumentElement.NamespaceURI];
		}


		/// <summary>
		/// The new schema targets the editable namespace and imports the document element's schema
		/// by its manifest file name.
		/// </summary>
		private XmlSchema CreateEditableSchema()
		{
			// create a schema
			var schema = new XmlSchema();

			// add a target namespace to the schema
			schema.TargetNamespace = _manifest.EditableNamespace.Namespace;

			// add namespaces to the schema
			schema.Namespaces.Add(_manifest.EditableNamespace.Name, _manifest.EditableNamespace.Namespace);

			// add any required namespaces
			AddDefaultNamespaces(schema);

			// add an import of the schema containing the actual data source root element
			AddImport(schema);

			return schema;
		}

		private void AddDefaultNamespaces(XmlSchema schema)
		{
			// add any required namespaces

			foreach (var xsdNamespace in Utilities.DefaultSchemaNamespaces)
			{
				AddNamespace(xsdNamespace, schema);
			}
		}

		private void AddNamespace(XmlQualifiedName ns, XmlSchema schema)
		{
			var existingNamespaces = GetNamespaces(schema);

			// only add the namespace if it isn't already defined
			if (existingNamespaces.ContainsValue(ns.Namespace))
			{
				return;
			}

			// get a unique prefix if one already exists with the same namespace
			var schemaPrefix = ns.Name;
			// A prefix clash with a different URI gets a new prefix, so the existing binding is
			// not overwritten.
			if (existingNamespaces.ContainsKey(ns.Name))
			{
				schemaPrefix = Utilities.GetNewNamespacePrefix(ns.Name, existingNamespaces);
			}

			schema.Namespaces.Add(schemaPrefix, ns.Namespace);
		}

		private Dictionary<string, string> GetNamespaces(XmlSchema schema)
		{
			var qnames = schema.Namespaces.ToArray();
			var nss = new Dictionary<string, string>();

			foreach (var qname in qnames)
			{
				// Adding a duplicate prefix would throw here. XmlSerializerNamespaces does not
				// normally keep duplicate prefixes.
				nss.Add(qname.Name, qname.Namespace);
			}

			return nss;
		}

		private void AddImport(XmlSchema schema)
		{
			// add any required namespaces
			var importNs = new XmlQualifiedName(_template.Xml.DocumentElement.Prefix, _template.Xml.DocumentElement.NamespaceURI);
			AddNamespace(importNs, schema);

			// create new import
			var import = new XmlSchemaImport();
			import.Namespace = _template.Xml.DocumentElement.NamespaceURI;

			var rootNamespace = "[null]";
			if (!string.IsNullOrEmpty(_template.Xml.DocumentElement.NamespaceURI))
			{
				rootNamespace = _template.Xml.DocumentElement.NamespaceURI;
			}

			import.SchemaLocation = _manifest.SchemaFileNames[rootNamespace];
			
			// references an existing file, so doesn't need an include object
			schema.Includes.Add(import);
		}


		private void Compile()
		{
			var schemas = new List<XmlSchema>();
			
			// add the root schema
			if (!_editableSchemaIsRootSchema)
			{
				schemas.Add(_rootSchema);
			}

			// add the editable schema
			schemas.Add(_editableSchema);

			var set = CreateSchemaSet(schemas);
			set.Compile();
		}

		private XmlSchemaSet CreateSchemaSet(List<XmlSchema> schemas)
		{
			var newSet = new XmlSchemaSet();
			
			foreach (var s in schemas)
			{
				if (!isSchemaInSchemaSet(newSet, s))
				{
					newSet.Add(s);
				}
			}

			return newSet;
		}

		private static bool isSchemaInSchemaSet(XmlSchemaSet set, XmlSchema item)
		{
			// Set membership is judged by target namespace alone, so a second schema with the same
			// namespace is skipped.
			return (set.Schemas(item.TargetNamespace).Count > 0);
		}





		private XmlSchemaObjectCollection GetParticleItems(XmlSchemaElement parent)
		{
			// Only a complex type with a sequence or all particle can hold child references.
			// Choice or simple content is rejected.
			if (parent == null
				|| parent.SchemaType == null
				|| !(parent.SchemaType is XmlSchemaComplexType)
				|| !(((XmlSchemaComplexType)parent.SchemaType).Particle is XmlSchemaSequence
				|| ((XmlSchemaComplexType)parent.SchemaType).Particle is XmlSchemaAll))
			{
				throw new Exception("The type of the element is not valid.");
			}

			var type = ((XmlSchemaComplexType)parent.SchemaType);
			if (type.Particle is XmlSchemaSequence)
			{
				return ((XmlSchemaSequence)type.Particle).Items;
			}

			return ((XmlSchemaAll)type.Particle).Items;
		}

		private XmlSchemaElement GetReferenceElement(XmlSchemaObjectCollection particleItems, XmlQualifiedName name)
		{
			foreach (XmlSchemaObject item in particleItems)
			{
				// A direct cast, so any non-element particle item (any, group, choice) throws
				// InvalidCastException.
				var child = (XmlSchemaElement)item;
				if (child.RefName.Equals(name))
				{
					return child;
				}
			}

			// not found
			return null;
		}



		/// <summary>
		/// short and int map to xs:integer. Any unlisted type, such as long or decimal, falls back
		/// to string.
		/// </summary>
		private string GetSimpleTypeAsString(Type type)
		{
			// default to string if null
			if (type == null)
			{
				return "string";
			}

			if (type.Equals(typeof(string)))
			{
				return "string";
			}

			// Int32 is the same type as int, so its check is always redundant.
			if (type.Equals(typeof(int))
				|| type.Equals(typeof(short))
				|| type.Equals(typeof(Int32)))
			{
				return "integer";
			}

			if (type.Equals(typeof(double)))
			{
				return "double";
			}

			if (type.Equals(typeof(bool)))
			{
				return "boolean";
			}

			if (type.Equals(typeof(DateTime)))
			{
				return "dateTime";
			}

			return "string";
		}

		private XmlElement GetParent(string xpath, XmlDocument xml, XmlNamespaceManager nss)
		{
			return xml.SelectSingleNode(xpath, nss) as XmlElement;
		}



		internal void AddElements(DataSourceGroup groupField, MainDataSource mainDataSource)
		{
			// load the schema if it isn't already
			if (_editableSchema == null)
			{
				InitializeSchemas(mainDataSource.Parent.PackageFiles);
			}

			// find the main data source root element in the root schema, if not found create a new one
			var qname = new XmlQualifiedName(groupField.Name, _manifest.EditableNamespace.Namespace);
			// Groups and fields are declared as global elements in the editable namespace and
			// referenced by ref from their parents.
			var groupElement = _editableSchema.Elements[qname] as XmlSchemaElement;
			if (groupElement == null)
			{
				groupElement = CreateGroupElement(groupField);
				_editableSchema.Items.Add(groupElement);
			}

			// find the parent element
			var parent = GetParent(groupField.ParentXPath, _template.Xml, _template.Namespaces);
			// GetParent returns null when the parent XPath matches nothing, and the next line
			// would then throw.
			var parentName = new XmlQualifiedName(parent.LocalName, parent.NamespaceURI);
			var parentSchemaElement = _editableSchema.Elements[parentName] as XmlSchemaElement;

			// the parent element needs to have a reference to the new group
			bool parentIsRootElement = (parent.Name.CompareTo(_template.Xml.DocumentElement.Name) == 0);
			// A reference is skipped only when the parent is the document element and that element
			// lives in a separate root schema, which is not edited here.
			if (!(!_editableSchemaIsRootSchema && parentIsRootElement))
			{
				if (parentSchemaElement == null)
				{
					throw new Exception(string.Format("The schema does not contain the following element: {0}", parent.LocalName));
				}

				XmlSchemaObjectCollection particleItems = GetParticleItems(parentSchemaElement);
				if (GetReferenceElement(particleItems, qname) == null)
				{
					particleItems.Add(CreateReferenceElement(qname, groupField.IsRepeating));
				}
			}

			// populate the new group element
			XmlSchemaObjectCollection groupParticleItems = GetParticleItems(groupElement);
			foreach (IDataSourceElement item in groupField.Items)
			{
				XmlQualifiedName elementName = new XmlQualifiedName(item.Name, _manifest.EditableNamespace.Namespace);
				XmlSchemaElement childSchemaElement = _editableSchema.Elements[elementName] as XmlSchemaElement;

				// create a new element if it doesn't exist
				if (childSchemaElement == null
					&& item is DataSourceElement)
				{
					childSchemaElement = CreateElement(item as DataSourceElement);
					_editableSchema.Items.Add(childSchemaElement);
				}
				else if (childSchemaElement == null
					&& item is DataSourceGroup)
				{
					// need to check children of the new group we are adding
					AddElements(item as DataSourceGroup, mainDataSource);
				}

				// add a reference to the new element
				if (GetReferenceElement(groupParticleItems, elementName) == null)
				{
					// Child references are never repeating, whatever the child item says.
					groupParticleItems.Add(CreateReferenceElement(elementName, false));
				}
			}

			// Compile is run after every edit, so an invalid combination throws at once, but the
			// in-memory change is already made.
			Compile();
		}

		private XmlSchemaElement CreateGroupElement(DataSourceGroup groupField)
		{
			var element = new XmlSchemaElement();
			element.Name = groupField.Name;
			element.SchemaType = CreateSequenceType();
			return element;
		}

		private XmlSchemaComplexType CreateSequenceType()
		{
			var type = new XmlSchemaComplexType();
			type.Particle = new XmlSchemaSequence();
			return type;
		}

		private XmlSchemaElement CreateReferenceElement(XmlQualifiedName name, bool isRepeating)
		{
			var element = new XmlSchemaElement();
			element.RefName = name;

			// default these values to zero to ensure that there is no inheritance from the parent element
			element.MinOccursString = "0";
			if (isRepeating)
			{
				element.MaxOccursString = "unbounded";
			}

			return element;
		}

		private XmlSchemaElement CreateElement(DataSourceElement field)
		{
			bool isNillable;
			
			var element = new XmlSchemaElement();
			element.Name = field.Name;
			element.SchemaTypeName = CreateSimpleType(field, out isNillable);
			element.IsNillable = isNillable;

			return element;
		}

		private XmlQualifiedName CreateSimpleType(DataSourceElement field, out bool isNillable)
		{
			isNillable = false;

			string typeName = GetSimpleTypeAsString(field.Type);

			// if the field is not of string type, need to allow empty nodes
			if (typeName.CompareTo("string") != 0)
			{
				isNillable = true;
			}

			var schemaType = new XmlQualifiedName(typeName, Utilities.XsdNamespace.Namespace);

			return schemaType;
		}






		internal void RemoveElements(DataSourceGroup groupField, MainDataSource mainDataSource, bool onlyItems)
		{
			// load the schema if it isn't already
			if (_editableSchema == null)
			{
				InitializeSchemas(mainDataSource.Parent.PackageFiles);
			}

			// find the group element in the editable schema
			var qname = new XmlQualifiedName(groupField.Name, _manifest.EditableNamespace.Namespace);
			var groupElement = _editableSchema.Elements[qname] as XmlSchemaElement;
			if (groupElement == null)
			{
				// A group absent from the schema means nothing to remove. Its items are not
				// examined.
				return;
			}

			// When onlyItems is true the group declaration and its parent reference are kept and
			// only its fields are removed.
			if (!onlyItems)
			{
				RemoveElement(qname);

				// find the parent element
				var parent = GetParent(groupField.ParentXPath, _template.Xml, _template.Namespaces);
				var parentName = new XmlQualifiedName(parent.LocalName, parent.NamespaceURI);
				var parentSchemaElement = _editableSchema.Elements[parentName] as XmlSchemaElement;

				// the parent element holds a reference to the group
				bool parentIsRootElement = (parent.Name.CompareTo(_template.Xml.DocumentElement.Name) == 0);
				if (!(!_editableSchemaIsRootSchema && parentIsRootElement))
				{
					if (parentSchemaElement == null)
					{
						// the parent element cannot be found
						throw new Exception(string.Format("The schema does not contain the following element: {0}", parent.LocalName));
					}

					var particleItems = GetParticleItems(parentSchemaElement);
					RemoveReferenceElement(particleItems, qname);
				}
			}

			// clear the group element
			var groupParticleItems = GetParticleItems(groupElement);
			// A nested DataSourceGroup item has its own items cleared before it is removed.
			foreach (IDataSourceElement item in groupField.Items)
			{
				var name = new XmlQualifiedName(item.Name, _manifest.EditableNamespace.Namespace);
				if (item is DataSourceGroup)
				{
					RemoveElements(item as DataSourceGroup, mainDataSource, true);
				}

				RemoveElement(name);
				RemoveReferenceElement(groupParticleItems, name);
			}

			Compile();
		}

		private void RemoveElement(XmlQualifiedName name)
		{
			var schemaElement = _editableSchema.Elements[name] as XmlSchemaElement;
			if (schemaElement == null)
			{
				return;
			}

			_editableSchema.Items.Remove(schemaElement);
		}

		private void RemoveReferenceElement(XmlSchemaObjectCollection particleItems, XmlQualifiedName name)
		{
			XmlSchemaElement schemaElement = GetReferenceElement(particleItems, name);
			if (schemaElement == null)
			{
				return;
			}

			particleItems.Remove(schemaElement);
		}









		private string[] GetSchemaFilesAsString()
		{
			// get the list of the filenames
			var filenames = GetSchemaFiles();

			// convert this into a string array of the files
			var xmlFileStrings = new List<string>();
			foreach (var file in filenames)
			{
				var xml = new XmlDocument();
				xml.XmlResolver = null;
				xml.Load(file.FullName);
				xmlFileStrings.Add(xml.OuterXml);
			}

			return xmlFileStrings.ToArray();
		}


		#region Disposable Design Pattern
		~SchemaFiles()
		{
			Dispose(false);
			_isDisposed = true;
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			Dispose(true);
			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Only drops references. No file or unmanaged resource is held, and the finalizer calls
		/// the same method.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_editableSchema = null;
			_editableSchemaFile = null;
			_folder = null;
			_manifest = null;
			_rootSchema = null;
			_rootSchemaFile = null;
			_template = null;
		}

		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		#endregion
	}
}
