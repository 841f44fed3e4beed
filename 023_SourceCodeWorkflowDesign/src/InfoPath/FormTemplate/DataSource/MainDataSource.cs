using System;
using System.Linq;
using System.Xml;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource
{
    /// <summary>
    /// Wraps the manifest, template, sample data and schema files so that one group change is
    /// applied to all of them together, keeping the three XML views of the main data source
    /// consistent.
    /// </summary>
    public class MainDataSource : DesignerObject
    {
        private ManifestFile _manifest = null;
        private TemplateFile _template = null;
        private SampleDataFile _sampleData = null;
        private SchemaFiles _schemas = null;

        internal MainDataSource(ManifestFile manifest, TemplateFile template, SampleDataFile sampleData, SchemaFiles schemas)
        {
            _manifest = manifest;
            _template = template;
            _sampleData = sampleData;
            _schemas = schemas;
        }

        #region Properties
        /// <summary>
        /// Gets a value indicating if the main data source is editable. This value is determined by the manifest file.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                // An empty qualified name in the manifest means no editable namespace is declared,
                // so Add and Remove refuse to change anything.
                if (_manifest.EditableNamespace.Equals(XmlQualifiedName.Empty))
                    return false;
                return true;
            }
        }
        
        /// <summary>
        /// Gets the name of the Editable Namespace.
        /// </summary>
        public XmlQualifiedName EditableNamespace
        {
            get { return _manifest.EditableNamespace; }
        }
        
        /// <summary>
        /// Gets the publish URL of the form template.
        /// </summary>
        public string PublishUrl
        {
            get { return _manifest.PublishUrl; }
        }

        /// <summary>
        /// Gets the the root element of the main data source.
        /// </summary>
        public XmlQualifiedName RootElement
        {
            get { return _template.MainDataSourceRoot; }
        }

        /// <summary>
        /// Gets the file paths for each of the schema files.
        /// </summary>
        public string[] SchemaFiles
        {
            get { return _schemas.GetSchemaFilesAsStringArray(); }
        }

        /// <summary>
        /// Gets the namespace manager containing all of the namespaces in the template file.
        /// </summary>
        public XmlNamespaceManager Namespaces
        {
            get { return _template.Namespaces; }
        }

        /// <summary>
        /// Gets the solution that contains the data source.
        /// </summary>
        internal Solution Parent
        {
            get { return base.Parent as Solution; }
        }
        #endregion
        
        #region methods
        #region override
        protected override void ValidateArgument(string key, string name, object value)
        {
            // Handles the two keys specific to this class; every other key falls through to the
            // base validation below.
            if (key.CompareTo("IsEditable") == 0)
            {
                if (!(value as MainDataSource).IsEditable)
                    throw new Exception("The main data source is not editable.");
            }
            else if (key.CompareTo("ValidParentXPath") == 0)
            {
                if (!(value is XmlElement))
                    throw new ArgumentException("The parent XPath of the data source group is not valid.", name);
                // A parent whose first child is a text node holds a value rather than child
                // elements, so a group cannot be placed under it.
                if ((value as XmlElement).FirstChild != null && (value as XmlElement).FirstChild.NodeType == XmlNodeType.Text)
                    throw new ArgumentException("The parent XPath of the data source group is not a group element.", name);
            }

            base.ValidateArgument(key, name, value);
        }
        #endregion
        
        /// <summary>
        /// Adds a DataSourceGroup to the editable namespace.
        /// </summary>
        /// <param name="groupField">An instance of DataSourceGroup class.</param>
        public void Add(DataSourceGroup groupField)
        {
            ValidateArgument("IsEditable", "", this);
            ValidateArgument(ValidateThat.IsNotNull, "groupField", groupField);
            ValidateArgument(ValidateThat.IsNotNull, "ParentXPath", groupField.ParentXPath);
            ValidateArgument("HasItems", "groupField", groupField.Items.Count);

            #region Node validation
            // The same XPath is resolved in both the template and the sample data, so both
            // documents must share the parent structure and prefixes.
            XmlElement parent = GetParent(groupField.ParentXPath, _template.Xml, _template.Namespaces);
            XmlElement sampleParent = GetParent(groupField.ParentXPath, _sampleData.Xml, _sampleData.Namespaces);
            // Only the template parent is validated; the sample parent is used as found, even if
            // the XPath selects nothing in the sample data.
            ValidateArgument("ValidParentXPath", "ParentXPath", parent);
            #endregion

            // The name of the document element's last child is passed to AddElements for both
            // documents, so both insertions use the template's layout; it stays empty when the
            // root has no children.
            string lastChild = string.Empty;
            if (_template.Xml.DocumentElement.LastChild != null)
                lastChild = _template.Xml.DocumentElement.LastChild.Name;

            // The template is changed first, then the sample data, then the schemas; a failure
            // partway leaves the earlier files already modified.
            TemplateFile.AddElements(groupField, parent, _template.Namespaces, _manifest.EditableNamespace, lastChild);
            TemplateFile.AddElements(groupField, sampleParent, _sampleData.Namespaces, _manifest.EditableNamespace, lastChild);
            _schemas.AddElements(groupField, this);
        }

        /// <summary>
        /// Removes a DataSourceGroup from the editable namespace.
        /// </summary>
        /// <param name="groupField">An instance of DataSourceGroup class.</param>
        public void Remove(DataSourceGroup groupField, bool onlyItems)
        {
            ValidateArgument("IsEditable", "", this);
            ValidateArgument(ValidateThat.IsNotNull, "groupField", groupField);
            ValidateArgument(ValidateThat.IsNotNull, "ParentXPath", groupField.ParentXPath);
            ValidateArgument("HasItems", "groupField", groupField.Items.Count);

            #region Node validation
            XmlElement parent = GetParent(groupField.ParentXPath, _template.Xml, _template.Namespaces);
            XmlElement sampleParent = GetParent(groupField.ParentXPath, _sampleData.Xml, _sampleData.Namespaces);
            ValidateArgument("ValidParentXPath", "ParentXPath", parent);
            #endregion

            // onlyItems is passed through unchanged to all three files so that they remove the
            // same set of nodes.
            TemplateFile.RemoveElements(groupField, parent, _template.Namespaces, _manifest.EditableNamespace, onlyItems);
            TemplateFile.RemoveElements(groupField, sampleParent, _sampleData.Namespaces, _manifest.EditableNamespace, onlyItems);
            _schemas.RemoveElements(groupField, this, onlyItems);
        }

        private XmlElement GetParent(string xpath, XmlDocument xml, XmlNamespaceManager nss)
        {
            return xml.SelectSingleNode(xpath, nss) as XmlElement;
        }

        /// <summary>
        /// Builds the updated template.xml file and returns it as a string.
        /// </summary>
        /// <returns>A string containing the contents of the updated template.xml file.</returns>
        public string GetTemplateXml()
        {
            // Uses the manifest's publish URL as the solution href and passes no name.
            return _template.GetTemplateAsString(PublishUrl, null);
        }

        /// <summary>
        /// Builds the template.xml with with specified solution href and name parameters.
        /// </summary>
        /// <param name="href">The value to be added to the href attribute for the solution tag in the template.xml.</param>
        /// <param name="name">The value to be added to the name attribute for the solution tag in the template.xml.</param>
        /// <returns>A string containing the contents of the template.xml file.</returns>
        public string GetTemplateXml(string href, string name)
        {
            return _template.GetTemplateAsString(href, name);
        }

        /// <summary>
        /// Determines if the specified xpath is a valid path in the main data source.
        /// </summary>
        /// <param name="xpath">The xpath to be evaluated.</param>
        /// <returns>True if the xpath is valid; otherwise, False.</returns>
        public bool IsValidPath(string xpath)
        {
            // Both null and empty input throw ArgumentNullException rather than returning false.
            if (String.IsNullOrEmpty(xpath))
                throw new ArgumentNullException("xpath");
            return _template.IsValidPath(xpath);
        }

        protected override void Dispose(bool disposing)
        {
            // Clears only the references; the file objects themselves are not disposed here.
            _manifest = null;
            _template = null;
            _sampleData = null;
            _schemas = null;
            base.Dispose(disposing);
        }
        #endregion
    }
}
