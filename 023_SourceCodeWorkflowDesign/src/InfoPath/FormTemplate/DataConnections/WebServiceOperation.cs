/*
 * Models one Web service operation of a WebServiceAdapter, named from the last segment of its SOAP
 * action. Its input XML lives either in an InputSourceFile in the package or, until one exists, in
 * a detached XmlDocument. SetInputSource(FileCollection) later wraps that document in a new
 * package file. Setters validate the value, announce the old and new values through
 * OnPropertyChanging, and then store it. GetInputSource hands out clones, so editing the returned
 * document leaves the stored one unchanged.
 */
using System;
using System.Xml;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections 
{
	/// <summary>
	/// Represents a single Web service operation.
	/// </summary>	
	public class WebServiceOperation : DesignerNameSetObject
    {
	    #region Fields
	    /// <summary>
	    /// Base file name for submit operations. It is passed to Utilities.GetNewName along with
	    /// the package files to get the name actually used.
	    /// </summary>
	    private const string _defaultSubmitFileName = "Submit.xml";
		private string _soapAction;
		private InputSourceFile _inputSource;
        private XmlDocument _inputSourceContent;
        private string _submitInputParamPath;
        private string _submitInputValuePath;
        /// <summary>
        /// The submit path fields stay null, and this flag stays false, when the shorter
        /// constructors are used.
        /// </summary>
        private bool _submitInputAsString;
        #endregion
		#region Constructors
		/// <summary>
		/// Used when the input already exists as a package file. _inputSourceContent stays null.
		/// </summary>
		internal WebServiceOperation(string name, string soapAction, InputSourceFile inputSource, WebServiceAdapter parent) : base(name) 
		{
			SetParent(parent);
			_soapAction = soapAction;
			_inputSource = inputSource;
		}

		/// <summary>
		/// Used when only XML content exists. SetInputSource(FileCollection) creates the file from
		/// it later.
		/// </summary>
		internal WebServiceOperation(string name, string soapAction, XmlDocument inputSourceContent, WebServiceAdapter parent): base(name)
		{
			SetParent(parent);
			_soapAction = soapAction;
			_inputSourceContent = inputSourceContent;
		}

        internal WebServiceOperation(string name, string soapAction, XmlDocument inputSourceContent, string submitInputParamPath, string submitIntputValuePath, bool submitInputAsString, WebServiceAdapter parent)
            : this(name, soapAction, inputSourceContent, parent)
        {
            _submitInputParamPath = submitInputParamPath;
            _submitInputValuePath = submitIntputValuePath;
            _submitInputAsString = submitInputAsString;
        }

        /// <summary>
        /// Same as the constructor above, with SubmitInputAsString set to false.
        /// </summary>
        internal WebServiceOperation(string name, string soapAction, XmlDocument inputSourceContent, string submitInputParamPath, string submitIntputValuePath, WebServiceAdapter parent):
            this(name, soapAction, inputSourceContent, submitInputParamPath, submitIntputValuePath, false, parent)
        { }
		#endregion
		#region Properties
		/// <summary>
		/// The SOAP action of the Web service operation.
		/// </summary>
		public string SoapAction
		{
			get { return _soapAction; }
			set
			{
				// An equal value returns early, with no validation and no event. This line
				// requires _soapAction to be non-null.
				if (_soapAction.CompareTo(value) == 0) return;
				ValidateArgument(Design.InfoPath.FormTemplate.Validation.ValidateThat.IsNotNull, "SoapAction", value);
				ValidateArgument(Design.InfoPath.FormTemplate.Validation.ValidateThat.IsUri, "SoapAction", value);
				base.Name = GetName(value);
				PropertyEventArgs e = new PropertyEventArgs("SoapAction", _soapAction, value);
				OnPropertyChanging(e);
				_soapAction = value;
			}
		}

		internal InputSourceFile InputSource
		{
			get { return _inputSource; }
        }

        public string SubmitInputParamPath
        {
            get { return _submitInputParamPath; }
            set
            {
                // A null current value skips the equality check, so the first assignment always
                // reaches validation and notification.
                if (_submitInputParamPath != null && _submitInputParamPath.CompareTo(value) == 0) return;
                ValidateArgument(Design.InfoPath.FormTemplate.Validation.ValidateThat.IsNotNull, "SubmitInputParamPath", value);
                PropertyEventArgs e = new PropertyEventArgs("SubmitInputParamPath", _submitInputParamPath, value);
                OnPropertyChanging(e);
                _submitInputParamPath = value;
            }
        }
        public string SubmitInputValuePath
        {
            get { return _submitInputValuePath; }
            set
            {
                if (_submitInputValuePath != null && _submitInputValuePath.CompareTo(value) == 0) return;
                ValidateArgument(Design.InfoPath.FormTemplate.Validation.ValidateThat.IsNotNull, "SubmitInputValuePath", value);
                PropertyEventArgs e = new PropertyEventArgs("SubmitInputValuePath", _submitInputValuePath, value);
                OnPropertyChanging(e);
                _submitInputValuePath = value;
            }
        }
        public bool SubmitInputAsString
        {
            get { return _submitInputAsString; }
            set
            {
                // Returns early only when the current value is true and unchanged. Setting false
                // over false still raises the event.
                if (_submitInputAsString && _submitInputAsString == value) return;
                PropertyEventArgs e = new PropertyEventArgs("SubmitInputAsString", _submitInputAsString, value);
                OnPropertyChanging(e);
                _submitInputAsString = value;
            }
        }
		internal WebServiceAdapter Parent
		{
			get { return base.Parent as WebServiceAdapter; }
		}

        internal string ServiceUrl
        {
            // Derived from the parent adapter's WsdlUrl through Utilities.RemoveWsdl, so a parent
            // must be set.
            get { return Utilities.RemoveWsdl(Parent.WsdlUrl); }
        }
		#endregion
		#region Methods
        /// <summary>
        /// Gets the input source.
        /// </summary>
        public XmlDocument GetInputSource()
        {
            // With no package file, the detached content is cloned, or null is returned when there
            // is none.
            if (_inputSource == null)
                return _inputSourceContent == null ? null : _inputSourceContent.Clone() as XmlDocument;
			// The file is loaded on first read. If loading leaves Content null, the method returns
			// null.
			if (_inputSource.Content == null) 
				_inputSource.Load();
			if (_inputSource.Content == null)
				return null;
			return _inputSource.Content.Clone() as XmlDocument;
		}

        /// <summary>
        /// Sets the input source content.
        /// </summary>
        /// <param name="sourceContent">The content.</param>
        public void SetInputSource(XmlDocument sourceContent)
        {
            ValidateArgument(Design.InfoPath.FormTemplate.Validation.ValidateThat.IsNotNull, "sourceContent", sourceContent);
            // Before a package file exists, content is stored directly with no change event.
            // Afterwards, the change is announced and the file content is replaced.
            if (_inputSource == null)
                _inputSourceContent = sourceContent;
            else
            {
                PropertyEventArgs e = new PropertyEventArgs("InputSourceContent", _inputSource.Content, sourceContent);
                OnPropertyChanging(e);
                _inputSource.SetContent(sourceContent);
            }
        }
        #endregion
        #region Internal Methods

        internal void SetInputSource(FileCollection packageFiles)
        {
            // Runs only once: an operation that already has a file keeps it.
            if (_inputSource != null) 
                return;
            // Submit operations get a file based on Submit.xml. Other operations are named after
            // the adapter's parent DataObject, for example 'Orders.xml', and are tagged with a
            // dataObject property holding that name.
            if (Parent.Option == AdapterOptions.SubmitData)
            {
                string fileName = Utilities.GetNewName(_defaultSubmitFileName, packageFiles, true);
                _inputSource = new InputSourceFile(fileName, _inputSourceContent);
                packageFiles.Add(_inputSource);
            }
            else
            {
                string fileName = Utilities.GetNewName(string.Format("{0}.xml", (Parent.Parent as DataObject).Name), packageFiles, true);
                _inputSource = new InputSourceFile(fileName, _inputSourceContent);
                _inputSource.Properties.Add(new FileProperty("dataObject", (Parent.Parent as DataObject).Name));
                packageFiles.Add(_inputSource);
            }
        }
        #endregion
        #region Static Methods

        /// <summary>
        /// Gets the name of the operation based on the SOAP action.
        /// </summary>
        /// <param name="soapAction">The SOAP action.</param>
        public static string GetName(string soapAction)
        {
            // Returns everything after the last '/'. A value without '/' is returned whole, since
            // LastIndexOf gives -1 and Substring then starts at 0.
            if (string.IsNullOrEmpty(soapAction)) 
                return string.Empty;
            else return soapAction.Substring(soapAction.LastIndexOf('/') + 1);
        }
            
        /// <summary>
        /// Gets the namespace of the operation based on the SOAP action.
        /// </summary>
        /// <param name="soapAction">The SOAP action.</param>
        public static string GetNamespace(string soapAction)
        {
            if (string.IsNullOrEmpty(soapAction)) return string.Empty;
            else if (soapAction.Contains("/")) return soapAction.Substring(0, soapAction.LastIndexOf('/'));
            else return soapAction;
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool disposing)
        {
			// References are only released before base disposal. The file object itself is not
			// disposed here.
			_inputSource = null;
			_inputSourceContent = null;
            base.Dispose(disposing);
        }
        #endregion
    }
}
