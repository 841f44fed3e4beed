using System;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;
using System.IO;
using System.Xml;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// A web service adapter.
    /// </summary>
    public class WebServiceAdapter : DataAdapter
    {
        #region Fields (7)

        private WebServiceOperation _operation;
        private bool _isConverted = false;
        private string _wsdlUrl = string.Empty;
        /// <summary>
        /// Cast to -1 to mean that no link type is set until the adapter is converted.
        /// </summary>
        private DataConnectionLinkType _linkType = (DataConnectionLinkType)(-1);
        private string _dataConnectionFilePath = string.Empty;
        private string _dataConnectionSource = string.Empty;
        private XmlQualifiedName _namespace = XmlQualifiedName.Empty;

        #endregion Fields

        #region Constructors (4)

        /// <summary>
        /// This constructor rebuilds an adapter from existing data. The operation name falls back
        /// to the adapter name when none can be taken from the SOAP action.
        /// </summary>
        internal WebServiceAdapter(string name, AdapterOptions option, string wsdlUrl, string operationSoapAction, InputSourceFile operationInputSource)
            : base(name, option)
        {
            AttachToParentSet();

            // The URL is normalised through Utilities.AddWsdl before it is stored.
            _wsdlUrl = Utilities.AddWsdl(wsdlUrl);
            _operation = new WebServiceOperation(
                string.IsNullOrEmpty(WebServiceOperation.GetName(operationSoapAction)) ? name : WebServiceOperation.GetName(operationSoapAction), 
                operationSoapAction, operationInputSource, this);
        }

        // shortcut
        private WebServiceAdapter(AdapterOptions option, string name, string wsdlUrl, string soapAction, XmlDocument inputSourceContent)
            : base(name, option)
        {
            // This is the shared check for the public constructors. Both URLs must be non-null
            // URIs. Each caller creates the operation after this runs.
            ValidateArgument(ValidateThat.IsNotNull, "wsdlUrl", wsdlUrl);
            ValidateArgument(ValidateThat.IsNotNull, "soapAction", soapAction);
            ValidateArgument(ValidateThat.IsNotNull, "inputSourceContent", inputSourceContent);
            ValidateArgument(ValidateThat.IsUri, "wsdlUrl", wsdlUrl);
            ValidateArgument(ValidateThat.IsUri, "soapAction", soapAction);

            AttachToParentSet();

            _wsdlUrl = Utilities.AddWsdl(wsdlUrl);
        }

        private void AttachToParentSet()
        {
            ParentSet += new EventHandler<EventArgs>(this_ParentSet);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceAdapter"/> class.
        /// This constructor is used for web service receive adapter. Note the adapter option value will be AdapterOptions.RecieveData
        /// </summary>
        /// <param name="name">The name of the data adapter.</param>
        /// <param name="wsdlUrl">The WSDL location.</param>
        /// <param name="soapAction">The SOAP action.</param>
        /// <param name="inputSourceContent">The input source content.</param>
        public WebServiceAdapter(string name, string wsdlUrl, string soapAction, XmlDocument inputSourceContent)
            : this(AdapterOptions.ReceiveData, name, wsdlUrl, soapAction, inputSourceContent)
        {
            _operation = new WebServiceOperation(WebServiceOperation.GetName(soapAction), soapAction, inputSourceContent, this);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceAdapter"/> class.
        /// This constructor is used for web service submit adapter. Note the adapter option value will be AdapterOptions.SubmitData
        /// </summary>
        /// <param name="name">The name of the data adapter.</param>
        /// <param name="wsdlUrl">The WSDL location.</param>
        /// <param name="soapAction">The SOAP action.</param>
        /// <param name="inputSourceContent">The input source content.</param>
        /// <param name="submitInputParamPath">The data path to the object within the input source content.</param>
        /// <param name="submitInputValuePath">The OTV path to the parameter within the view.</param>
        public WebServiceAdapter(string name, string wsdlUrl, string soapAction, XmlDocument inputSourceContent,
            string submitInputParamPath, string submitInputValuePath, bool submitInputAsString)
            : this(AdapterOptions.SubmitData, name, wsdlUrl, soapAction, inputSourceContent)
        {
            // Both submit paths are required. Submit operations need them to map the view value
            // into the input.
            ValidateArgument(ValidateThat.IsNotNull, "submitInputParamPath", submitInputParamPath);
            ValidateArgument(ValidateThat.IsNotNull, "submitInputValuePath", submitInputValuePath);

            _operation = new WebServiceOperation(WebServiceOperation.GetName(soapAction), soapAction, inputSourceContent,
                submitInputParamPath, submitInputValuePath, submitInputAsString, this);
        }
        /// <summary>
        /// This constructor is used for web service submit adapter. Note the adapter option value will be AdapterOptions.SubmitData
        /// </summary>
        /// <param name="name">The name of the data adapter.</param>
        /// <param name="wsdlUrl">The WSDL location.</param>
        /// <param name="soapAction">The SOAP action.</param>
        /// <param name="inputSourceContent">The input source content.</param>
        /// <param name="submitInputParamPath">The data path to the object within the input source content.</param>
        /// <param name="submitInputValuePath">The OTV path to the parameter within the view.</param>
        public WebServiceAdapter(string name, string wsdlUrl, string soapAction, XmlDocument inputSourceContent,
            string submitInputParamPath, string submitInputValuePath)
            : this(name, wsdlUrl, soapAction, inputSourceContent, submitInputParamPath, submitInputValuePath, false)
        {
        }

        #endregion Constructors

        #region Events (2)

        /// <summary>
        /// Occurs when the connection is converted.
        /// </summary>
        internal event EventHandler<EventArgs> ConnectionConverting;
        // Raises the ConnectionConverting event.
        private void OnConnectionConverting(EventArgs e)
        {
            if (ConnectionConverting != null)
                ConnectionConverting(this, e);
        }

        /// <summary>
        /// Occurs when the connection is reverted.
        /// </summary>
        internal event EventHandler<EventArgs> ConnectionReverting;
        // Raises the ConnectionReverting event.
        private void OnConnectionReverting(EventArgs e)
        {
            if (ConnectionReverting != null)
                ConnectionReverting(this, e);
        }

        #endregion Events

        #region Properties (8)

        /// <summary>
        /// Gets whether the data connection has been converted.
        /// </summary>
        public bool IsConverted
        {
            get
            {
                return _isConverted;
            }
        }
        /// <summary>
        /// Gets/Sets the address of the WSDL.
        /// </summary>
        public string WsdlUrl
        {
            get
            {
                return _wsdlUrl;
            }
            set
            {
                // A converted connection gets its endpoint from the data connection file, so the
                // URL is locked until Revert.
                if (_isConverted)
                    throw new ArgumentException("The WsdlUrl cannot be changed because a data connection file (.udcx) is used to connect to the web service.");
                // An equal value does nothing and raises no event. A null value throws here, in
                // CompareTo, before the null check.
                if (_wsdlUrl.CompareTo(value) == 0)
                    return;

                ValidateArgument(ValidateThat.IsNotNull, "WsdlUrl", value);
                ValidateArgument("IsUri", "WsdlUrl", value);
                PropertyEventArgs e = new PropertyEventArgs("WsdlUrl", _wsdlUrl, value);
                OnPropertyChanging(e);
                _wsdlUrl = value;
            }
        }
        /// <summary>
        /// Gets the Web Service's operation.
        /// </summary>
        public WebServiceOperation Operation
        {
            get
            {
                return _operation;
            }
        }
        /// <summary>
        /// Gets whether the data connection is standalone or library.
        /// </summary>
        public DataConnectionLinkType LinkType
        {
            get
            {
                return _linkType;
            }
        }
        /// <summary>
        /// Gets the absolute path to the data connection relative to the form template.
        /// </summary>
        public string DataConnectionFilePath
        {
            get
            {
                return _dataConnectionFilePath;
            }
        }
        /// <summary>
        /// Gets the name of the data connection.
        /// </summary>
        public string DataConnectionFileName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(_dataConnectionFilePath);
            }
        }
        /// <summary>
        /// Gets the relative path to the data connection file. The relative path is relative to the form template path.
        /// </summary>
        public string DataConnectionSource
        {
            get
            {
                return _dataConnectionSource;
            }
        }
        /// <summary>
        /// Gets the data connection relative path to the form. e.g data-connection.udcx or lib/data-connection.udcx
        /// </summary>
        public string DataConnectionRelativeFilePath
        {
            get
            {
                // The source prefix is removed from the file path. When the source ends in '/', a
                // '/' is left behind. For example, a path "/lib/a.udcx" with a source "/lib/"
                // gives "/a.udcx".
                if (string.IsNullOrEmpty(_dataConnectionSource))
                    return _dataConnectionFilePath;
                if (_dataConnectionSource.LastIndexOf('/') == (_dataConnectionSource.Length - 1))
                    return _dataConnectionFilePath.Replace(_dataConnectionSource, "/");
                else
                    return _dataConnectionFilePath.Replace(_dataConnectionSource, string.Empty);
            }
        }
        /// <summary>
        /// Gets/Sets the namespace of the web service.
        /// </summary>
        public XmlQualifiedName Namespace
        {
            get
            {
                return _namespace;
            }
            internal set
            {
                _namespace = value;
            }
        }

        /// <summary>
        /// The input source file can only be created once the adapter can reach a solution's
        /// package files.
        /// </summary>
        private void this_ParentSet(object sender, EventArgs e)
        {
            SetOperationInputSource();
        }

        /// <summary>
        /// set the adapter operation input source if the adapter is a web service.
        /// </summary>
        internal void SetOperationInputSource()
        {
            // Runs at most once per input source. This covers adapters reached directly or through
            // a data object.
            if (_operation.InputSource == null && GetSolution() != null)
                _operation.SetInputSource(GetSolution().PackageFiles);
        }

        #endregion Properties

        #region Methods (8)

        /// <summary>
        /// Marks the adapter converted without raising ConnectionConverting or checking arguments,
        /// unlike Convert.
        /// </summary>
        internal void SetConvertedProperties(string dataConnectionFilePath, string dataConnectionSource, DataConnectionLinkType linkType)
        {
            _dataConnectionFilePath = dataConnectionFilePath;
            _dataConnectionSource = dataConnectionSource;
            _linkType = linkType;
            _isConverted = true;
        }

        // Public Methods (3) 

        /// <summary>
        /// Converts the web service connection and uses the specified data connection file.
        /// </summary>
        /// <param name="dataConnectionFilePath">The absolute path to the data connection file compatible with the file system (relative to the form root folder).</param>
        /// <param name="dataConnectionSource">The identifier of the data connection file (library=/ or standalone=/connectionname.udcx).</param>
        public void Convert(string dataConnectionFilePath, string dataConnectionSource, DataConnectionLinkType linkType)
        {
            // Converting needs the solution, because the listeners update the package files.
            if (GetSolution() == null)
                throw new Exception("First add the data connection to the data connection collection before proceeding.");

            if (_isConverted)
                throw new Exception("The data connection has already been converted.");

            ValidateArgument(ValidateThat.IsNotNull, "dataConnectionFilePath", dataConnectionFilePath);
            ValidateArgument(ValidateThat.IsNotNull, "dataConnectionSource", dataConnectionSource);
            ValidateArgument(ValidateThat.IsUri, "dataConnectionFilePath", dataConnectionFilePath);
            ValidateArgument(ValidateThat.IsUri, "dataConnectionSource", dataConnectionSource);

            // The fields are set before the event is raised, so handlers can read the new path,
            // source and link type. IsConverted stays false until the handlers finish, and becomes
            // true only if none of them throws.
            _dataConnectionFilePath = dataConnectionFilePath;
            _dataConnectionSource = dataConnectionSource;
            _linkType = linkType;

            // raise the connection conversion event
            EventArgs e = new EventArgs();
            OnConnectionConverting(e);

            _isConverted = true;
        }
        /// <summary>
        /// Reverts the web service connection to its original state.
        /// </summary>
        public void Revert()
        {
            // Reverting an unparented or unconverted adapter does nothing. The stored path and
            // link type are kept after Revert.
            if (GetSolution() == null || !_isConverted)
                return;

            // raise the connection reversion event
            EventArgs e = new EventArgs();
            OnConnectionReverting(e);

            _isConverted = false;
        }

        // Protected Methods (1) 

        protected override void Dispose(bool disposing)
        {
            // The handler is unsubscribed and the events are cleared so no solution callback
            // reaches a disposed adapter.
            ParentSet -= new EventHandler<EventArgs>(this_ParentSet);

            if (disposing && _operation != null)
                _operation.Dispose();

            ConnectionConverting = null;
            ConnectionReverting = null;
            _namespace = null;
            _operation = null;
            base.Dispose(disposing);
        }

        #endregion Methods
    }
}
