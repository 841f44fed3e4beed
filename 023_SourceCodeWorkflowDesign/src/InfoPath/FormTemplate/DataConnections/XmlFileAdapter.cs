/*
 * Receive-only data adapter whose XML comes either from a URL or from a ResourceFile in the
 * template resources. Assigning one source clears the other. For URL-based adapters the XML is
 * held in _inputSourceContent. When a file is set, InputSourceContent reparses the file on every
 * read. ValidateArgument is extended with a FileIsValid key that rejects files not yet added to a
 * resource collection.
 */
using System;
using System.IO;
using System.Web.Services.Description;
using System.Xml;
using SourceCode.Workflow.Design.Properties;
using SourceCode.Workflow.Design.InfoPath;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// Represents an XML file data adapter.
    /// </summary>
    public class XmlFileAdapter : DataAdapter
    {
        #region Fields
        //If a new XmlFileAdapter is being created, we need a temporary place to store the created XML
        private XmlDocument _inputSourceContent;
        /// <summary>
        /// Set when the XML comes from a resource file. The FileUrl setter clears it.
        /// </summary>
        private ResourceFile _file;
        private string _fileUrl = string.Empty;
        #endregion
        #region Constructors
        /// <summary>
        /// fileUrl may be null only when hasDataConnection is true.
        /// </summary>
        internal XmlFileAdapter(string name, string fileUrl, bool hasDataConnection)
            : base(name, AdapterOptions.ReceiveData)
        {
            if (!hasDataConnection)
                ValidateArgument(Validation.ValidateThat.IsNotNull, "fileUrl", fileUrl);
            _fileUrl = fileUrl;
        }
        /// <summary>
        /// Initializes a new instance of the XmlFileAdapter class.
        /// </summary>
        public XmlFileAdapter(string name, string fileUrl, XmlDocument inputSourceContent, bool hasDataConnection)
            : base(name, AdapterOptions.ReceiveData)
        {
            if (!hasDataConnection)
                ValidateArgument(Validation.ValidateThat.IsNotNull, "fileUrl", fileUrl);
            // Content is required here, unlike in the internal constructor.
            ValidateArgument(Validation.ValidateThat.IsNotNull, "inputSourceContent", inputSourceContent);
            _fileUrl = fileUrl;
            _inputSourceContent = inputSourceContent;
        }

        /// <summary>
        /// Initializes a new instance of the XmlFileAdapter class.
        /// </summary>
        public XmlFileAdapter(string name, ResourceFile file)
            : base(name, AdapterOptions.ReceiveData)
        {
            ValidateArgument(Validation.ValidateThat.IsNotNull, "file", file);
            // Throws ArgumentNullException when the file has no Parent, meaning it was not added
            // to a resource collection.
            ValidateArgument("FileIsValid", "file", file);
            _file = file;
        }
        #endregion
        #region Properties
        /// <summary>
        /// The URL of the XML file (e.g. http://localhost/Project1/Data.xml).
        /// </summary>
        public string FileUrl
        {
            get { return _fileUrl; }
            set
            {
                // string.Compare treats two nulls as equal, so reassigning null over null returns
                // early.
                if (string.Compare(_fileUrl, value) == 0) return;
                ValidateArgument(Design.InfoPath.FormTemplate.Validation.ValidateThat.IsNotNull, "FileUrl", value);
                PropertyEventArgs e = new PropertyEventArgs("FileUrl", _fileUrl, value);
                OnPropertyChanging(e);
                _fileUrl = value;
                // Switching to a URL drops the resource file, so both sources are never set
                // through these setters.
                _file = null;
            }
        }

        public ResourceFile File
        {
            get { return _file; }
            set
            {
                if (object.Equals(_file, value)) return;
                ValidateArgument(Design.InfoPath.FormTemplate.Validation.ValidateThat.IsNotNull, "File", value);
                ValidateArgument("FileIsValid", "File", value);
                PropertyEventArgs e = new PropertyEventArgs("File", _file, value);
                OnPropertyChanging(e);
                _file = value;
                // Switching to a file clears the URL, which makes SetInputSourceContent ignore
                // later calls.
                _fileUrl = string.Empty;
            }
        }
        #endregion

        internal XmlDocument InputSourceContent
        {
            get
            {
                if (_file != null)
                {
                    if (_file.Content == null) _file.Load();
                    // Reparsed from the file on every read and cached in _inputSourceContent,
                    // replacing any earlier content.
                    _inputSourceContent = Utilities.LoadXmlFile(_file.Content);
                }
                return _inputSourceContent;
            }
        }

        #region Methods
        public void SetInputSourceContent(XmlDocument content)
        {
            // Only URL-based adapters keep content here. With an empty URL the call does nothing,
            // not even validation.
            if (string.IsNullOrEmpty(_fileUrl)) return;
            ValidateArgument(Design.InfoPath.FormTemplate.Validation.ValidateThat.IsNotNull, "content", content);
            PropertyEventArgs e = new PropertyEventArgs("InputSourceContent", _inputSourceContent, content);
            OnPropertyChanging(e);
            _inputSourceContent = content;
        }

        public string GetFileUrl()
        {
            if (!string.IsNullOrEmpty(_fileUrl)) return _fileUrl;
            // Falls back to the resource file's name, so _file must be set whenever the URL is
            // empty.
            return _file.Name;
        }
        #endregion

        #region Validate Arguments
        /// <summary>
        /// The FileIsValid check runs before base validation. Every key, including FileIsValid, is
        /// then passed on to the base.
        /// </summary>
        protected override void ValidateArgument(string key, string name, object value)
        {
            //didn't want to change ValidateThat since it is in the core libraries and could break more things.
            if (key.CompareTo("FileIsValid") == 0 && (value as ResourceFile).Parent == null)
                throw new ArgumentNullException("The file has not been added to the resource file collection. First add the file to the collection.");
            base.ValidateArgument(key, name, value);
        }
        #endregion Validate Arguments

        #region Dispose
        protected override void Dispose(bool disposing)
        {
            _fileUrl = null;
            _inputSourceContent = null;
            _file = null;
            base.Dispose(disposing);
        }
        #endregion
    }
}
