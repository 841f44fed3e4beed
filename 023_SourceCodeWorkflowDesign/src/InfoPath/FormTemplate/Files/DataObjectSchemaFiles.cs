/*
 * Tracks up to three XSD package files for a data object (main, import and input/output parameter
 * schemas) plus the root element name. SetSchemaFiles creates each missing file on demand,
 * registers it in the package file collection and then stores the given schema content in it. The
 * parent DataObject supplies the base for file names and, for web service adapters, namespace
 * properties written onto new files. The parameterless constructor leaves every field null, so the
 * first SetSchemaFiles call creates everything it is given content for.
 */
using System.Xml.Schema;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Files
{
  internal class DataObjectSchemaFiles : DesignerObject
  {
    private string _rootElementLocalName;
    private File _mainSchema;
    private File _importSchema;
    private File _inputOutputParamsSchema;

    #region Constructors

    internal DataObjectSchemaFiles()
    {
      // Used only for inital creation of data objects.
    }

    internal DataObjectSchemaFiles(string rootElementLocalName, File mainSchema,
      File importSchema, File inputOutputParamsSchema)
    {
      _rootElementLocalName = rootElementLocalName;
      _mainSchema = mainSchema;
      _importSchema = importSchema;
      _inputOutputParamsSchema = inputOutputParamsSchema;
    }

    #endregion

    #region Internal Properties

    internal string RootElementLocalName
    {
      get { return _rootElementLocalName; }
    }

    internal File MainSchema
    {
      get { return _mainSchema; }
    }

    internal File ImportSchema
    {
      get { return _importSchema; }
    }

    internal File InputOutputParamsSchema
    {
      get { return _inputOutputParamsSchema; }
    }

    internal DataObject Parent
    {
      get { return base.Parent as DataObject; }
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// A root name or file that is already set is kept; content, by contrast, is overwritten on
    /// every call that passes it. The root name step comes first because CreateMainSchemaFile
    /// writes the root name into the rootElement property.
    /// </summary>
    internal void SetSchemaFiles(string rootElementLocalName, FileCollection packageFiles, XmlSchema mainSchemaContent,
      XmlSchema importSchemaContent, XmlSchema inputOutputParamsSchemaContent)
    {
      if (string.IsNullOrEmpty(_rootElementLocalName) &&
        !string.IsNullOrEmpty(rootElementLocalName))
      {
        _rootElementLocalName = rootElementLocalName;
      }

      if (_mainSchema == null &&
          mainSchemaContent != null)
      {
        CreateMainSchemaFile(packageFiles);
      }

      if (_importSchema == null &&
          importSchemaContent != null)
      {
        CreateImportSchemaFile(packageFiles);
      }

      if (_inputOutputParamsSchema == null &&
          inputOutputParamsSchemaContent != null)
      {
        CreateInputOutputParamsSchemaFile(packageFiles);
      }

      // Only the first xs:import in the main schema is retargeted, to the import schema file's
      // name. This expects _importSchema to exist already, created in this call or an earlier one.
      if (mainSchemaContent != null)
      {
        // Needed in order to save the main schema file with the correct import schema file name.
        foreach (XmlSchemaObject item in mainSchemaContent.Includes)
        {
          if (item is XmlSchemaImport)
          {
            ((XmlSchemaImport)item).SchemaLocation = _importSchema.Name;

            break;
          }
        }

        _mainSchema.SetContent(mainSchemaContent);
      }

      if (importSchemaContent != null)
      {
        _importSchema.SetContent(importSchemaContent);
      }

      if (inputOutputParamsSchemaContent != null)
      {
        _inputOutputParamsSchema.SetContent(inputOutputParamsSchemaContent);
      }
    }

    private void CreateMainSchemaFile(FileCollection packageFiles)
    {
      // The name starts from the parent's name plus .xsd and goes through Utilities.GetNewName
      // with the package files; all three schema files start from this same base.
      string fileName = Utilities.GetNewName(string.Format("{0}.xsd", Parent.Name),
        packageFiles, true);

      _mainSchema = new File(fileName);

      // Web service data objects get a namespace property; other adapters get none.
      if (Parent.Adapter is WebServiceAdapter)
      {
        _mainSchema.Properties.Add(new FileProperty("namespace", Utilities.DfsNamespace.Namespace));
      }

      _mainSchema.Properties.Add(new FileProperty("dataObject", Parent.Name));
      _mainSchema.Properties.Add(new FileProperty("rootElement", _rootElementLocalName));
      _mainSchema.Properties.Add(new FileProperty("useOnDemandAlgorithm", "yes"));

      packageFiles.Add(_mainSchema);
    }

    private void CreateImportSchemaFile(FileCollection packageFiles)
    {
      string fileName = Utilities.GetNewName(string.Format("{0}.xsd", Parent.Name),
        packageFiles, true);

      _importSchema = new File(fileName);

      if (Parent.Adapter is WebServiceAdapter)
      {
        // The import schema's namespace is derived from the operation's SOAP action by
        // WebServiceOperation.GetNamespace.
        _importSchema.Properties.Add(new FileProperty("namespace", WebServiceOperation.GetNamespace(((WebServiceAdapter)Parent.Adapter).Operation.SoapAction)));
      }

      _importSchema.Properties.Add(new FileProperty("dataObject", Parent.Name));

      packageFiles.Add(_importSchema);
    }

    private void CreateInputOutputParamsSchemaFile(FileCollection packageFiles)
    {
      string fileName = Utilities.GetNewName(string.Format("{0}.xsd", Parent.Name),
        packageFiles, true);

      _inputOutputParamsSchema = new File(fileName);

      // This file carries only the dataObject property, with no namespace or root element.
      _inputOutputParamsSchema.Properties.Add(new FileProperty("dataObject", Parent.Name));

      packageFiles.Add(_inputOutputParamsSchema);
    }

    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
      _rootElementLocalName = null;
      _mainSchema = null;
      _importSchema = null;
      _inputOutputParamsSchema = null;

      base.Dispose(disposing);
    }

    #endregion
  }
}
