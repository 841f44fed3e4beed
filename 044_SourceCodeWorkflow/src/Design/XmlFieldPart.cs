namespace SourceCode.Workflow.Design
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Imaging;
	using System.Windows.Forms;
	using System.Security.Cryptography;
	using System.Xml;
	using SourceCode.Framework.Collections;
	using SourceCode.Framework.Design;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.Framework;
	using SourceCode.Framework.Data;
	using System.Globalization;

	/// <summary>
	/// Part for aggregating all XmlFieldParts
	/// </summary>
	public class XmlFieldPart : K2FieldPart
	{
		#region Member Variables
		private FieldListOption _listOption;
		private string _xmlFieldName = null;
		private string _extendedXPath;
		private string _scope;
		private string _xPath;

		private string _processGuid;
		string _activityGuid;
		private bool _saveParentProcessInfo;
		#endregion

		#region Constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public XmlFieldPart()
		{
			_listOption = FieldListOption.None;
			SetModified(false);
		}

		/// <summary>
		/// Constructor that takes an XmlField object
		/// </summary>
		/// <param name="xmlField">XmlField object</param>
		public XmlFieldPart(XmlField xmlField)
			: this(xmlField, string.Empty)
		{
		}

		/// <summary>
		/// Constructor that takes an XmlField object and an xpath expression
		/// </summary>
		/// <param name="xmlField">XmlField object</param>
		/// <param name="xPath">Xpath expression</param>
		public XmlFieldPart(XmlField xmlField, string xPath)
			: this(xmlField, xPath, string.Empty)
		{

		}

		/// <summary>
		/// Constructor that takes an XmlField object and an xpath expression
		/// </summary>
		/// <param name="xmlField">XmlField object</param>
		/// <param name="xPath">Xpath expression</param>
		public XmlFieldPart(XmlField xmlField, string xPath, string extendedXPath, bool isList)
			: this(xmlField, xPath, extendedXPath)
		{
			IsList = isList;
			SetModified(false);
		}

		/// <summary>
		/// Constructor that takes an XmlField object and an xpath expression
		/// </summary>
		/// <param name="xmlField">XmlField object</param>
		/// <param name="xPath">Xpath expression</param>
		public XmlFieldPart(XmlField xmlField, string xPath, string extendedXPath)
		{
			if (xmlField == null)
				throw new ArgumentNullException("xmlField");

			XmlField = xmlField;
			XPath = xPath;
			ExtendedXPath = extendedXPath;

			// A part built from a live field remembers the owning process and activity as
			// brace-formatted guids, so they can be written out later when SaveParentProcessInfo
			// is set.
			if (xmlField.Parent != null)
			{
				if (xmlField.Parent is Process)
				{
					_processGuid = (xmlField.Parent as Process).Guid.ToString("B");
				}
				else if (xmlField.Parent is Activity)
				{
					// An activity not yet attached to a process leaves the process guid null; only
					// the activity guid is recorded.
					if ((xmlField.Parent as Activity).Process != null)
						_processGuid = (xmlField.Parent as Activity).Process.Guid.ToString("B");

					_activityGuid = (xmlField.Parent as Activity).Guid.ToString("B");
				}
			}

			SetModified(false);
		}


		/// <summary>
		/// Constructor that takes XmlField Scope and XmlFieldName
		/// </summary>
		/// <param name="scope">Xmlfield scope (Activity or Process)</param>
		/// <param name="xmlFieldName">XmlField Name</param>
		public XmlFieldPart(string scope, string xmlFieldName) : this(scope, xmlFieldName, FieldListOption.All)
		{
		}

		/// <summary>
		/// Constructor that takes XmlField Scope and XmlFieldName
		/// </summary>
		/// <param name="scope">Xmlfield scope (Activity or Process)</param>
		/// <param name="xmlFieldName">XmlField Name</param>
		public XmlFieldPart(string scope, string xmlFieldName, FieldListOption listOption) : this(scope, xmlFieldName, string.Empty)
		{
			// ListOption is set after the chained constructor runs, so SetModified(false) is
			// repeated to clear the modified flag its change raised.
			ListOption = listOption;
            SetModified(false);
		}

		/// <summary>
		/// Constructor that takes XmlField Scope , Name and xpath
		/// </summary>
		/// <param name="scope">Xmlfield scope (Activity or Process)</param>
		/// <param name="xmlFieldName">XmlField Name</param>
		/// <param name="xPath">XPath Expression</param>
		public XmlFieldPart(string scope, string xmlFieldName, string xPath)
			: this(scope, xmlFieldName, xPath, xPath)
		{

		}

		/// <summary>
		/// Constructor that takes XmlField Scope , Name and xpath
		/// </summary>
		/// <param name="scope">Xmlfield scope (Activity or Process)</param>
		/// <param name="xmlFieldName">XmlField Name</param>
		/// <param name="xPath">XPath Expression</param>
		public XmlFieldPart(string scope, string xmlFieldName, string xPath, string extendedXPath)
			: this(scope, xmlFieldName, xPath, extendedXPath, false)
		{

		}

		public XmlFieldPart(string scope, string xmlFieldName, string xPath, string extendedXPath, bool isList)
		{
			Scope = scope;
			XmlFieldName = xmlFieldName;
			XPath = xPath;
			ExtendedXPath = extendedXPath;
			IsList = isList;
			SetModified(false);
		}
		#endregion

		#region Properties
		/// <summary>
		/// XPath Expression (internal storage)
		/// </summary>
		public string XPath
		{
			get { return _xPath; }
			set {OnNotifyPropertyChanged("XPath", ref _xPath, value);}
		}

		/// <summary>
		/// XPath Expression
		/// </summary>
		public string ExtendedXPath
		{
			get { return _extendedXPath; }
			set {OnNotifyPropertyChanged("ExtendedXPath", ref _extendedXPath, value);}
		}

		public FieldListOption ListOption
		{
			get { return _listOption; }
			set { OnNotifyPropertyChanged("ListOption", ref _listOption, value); }
		}

		public string ProcessGuid
		{
			get { return _processGuid; }
			set { OnNotifyPropertyChanged("ProcessGuid", ref _processGuid, value); }
		}

		public string ActivityGuid
		{
			get { return _activityGuid; }
			set { OnNotifyPropertyChanged("ActivityGuid", ref _activityGuid, value); }
		}


		/// <summary>
		/// XmlField Object to which this Xmlpart is bound
		/// </summary>
		public XmlField XmlField
		{
			// The bound field lives in the base Value; when Value holds anything else this returns
			// null and the name and scope fall back to the stored strings.
			get
			{
				return Value as XmlField;
			}
			private set
			{
				// A null assignment is ignored, so this setter can never unbind a field;
				// CheckBinding is what clears Value.
				if (value != null)
				{
                    // Name and scope are copied into the backing fields first, so they still
                    // answer after the field is later unbound.
                    XmlFieldName = value.Name;
                    Scope = value.Scope.ToString();
					Value = value;
				}
			}
		}

		public bool SaveParentProcessInfo
		{
			get { return _saveParentProcessInfo; }
			set { _saveParentProcessInfo = value; }
		}

        /// <summary>
        /// Returns the name of the XmlField object to which this XmlPart is bound
        /// </summary>
        public string XmlFieldName
        {
            get
            {
                // Runs first so that a field removed from its collection is dropped and the stored
                // name is returned instead of the stale one.
                CheckBinding();
                if (XmlField != null)
                    return XmlField.Name;
                return _xmlFieldName;
            }
            set {OnNotifyPropertyChanged("XmlFieldName", ref _xmlFieldName, value);}
        }

        /// <summary>
        /// Returns the Scope of the XmlField to which this XmlPart is bound
        /// </summary>
        public string Scope
        {
            get
            {
                CheckBinding();
                if (XmlField != null)
                    return XmlField.Scope.ToString();
                return _scope;
            }

            set {OnNotifyPropertyChanged("Scope", ref _scope, value); }
        }

		#endregion

		#region Methods
		/// <summary>
		/// Validates the XmlFieldPart
		/// </summary>
		/// <returns>Validation errors. Returns an empty collection if no errors found</returns>
		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection errors = base.Validate();
            // Enum.Parse below throws when Scope is null, empty or not a FieldScope name, so the
            // scope must be set before validation.
            CheckBinding();
			//Validate Xmlfield scope and name
			switch ((FieldScope)Enum.Parse(typeof(FieldScope), this.Scope))
			{
				case FieldScope.Process:
					Process process = GetProcess();
					// Only an unbound part is looked up; when it is found it is bound here, so
					// validation can change the part's state.
					if (process != null && XmlField == null)
					{
						if (!process.XmlFields.Contains(XmlFieldName))
							errors.Add(new ValidationError(String.Format(SourceCode.Workflow.Authoring.Resources.ValidationErrorXmlFieldDoesNoExistOnProcess, XmlFieldName), this));
						else
							XmlField = process.XmlFields[XmlFieldName];
					}
					break;
				case FieldScope.Activity:
				case FieldScope.Destination:
					// Destination scope resolves against the activity, the same as Activity scope.
					Activity activity = DataFieldPart.GetActivity(this);
					if (activity != null && XmlField == null)
					{
						if (!activity.XmlFields.Contains(XmlFieldName))
							errors.Add(new ValidationError(String.Format(SourceCode.Workflow.Authoring.Resources.ValidationErrorXmlFieldDoesNoExistOnActivity, XmlFieldName), this));
						else 
							XmlField = activity.XmlFields[XmlFieldName];
					}
					break;
			}

			return errors;
		}

		/// <summary>
		/// Gets the runtime data
		/// </summary>
		/// <returns>runtime string</returns>
		public override string OnGetGetRuntimeData()
		{
			// Six comma-separated values in a fixed order: scope, name, XPath, ExtendedXPath,
			// IsList, ListOption. Nothing is escaped, so a comma inside a path adds an extra
			// field. Example: "Process,Order,/a/b,/a/b,False,All".
			return String.Format("{0},{1},{2},{3},{4},{5}", this.Scope, this.XmlFieldName, this.XPath, this.ExtendedXPath, this.IsList, ListOption);
		}

		/// <summary>
		/// Gets the runtime data
		/// </summary>
		/// <returns>runtime string</returns>
		public override string OnGetSetRuntimeData()
		{
			// Same format as the get data above; the two must stay identical.
			return String.Format("{0},{1},{2},{3},{4},{5}", this.Scope, this.XmlFieldName, this.XPath, this.ExtendedXPath, this.IsList, ListOption);
		}

		/// <summary>
		/// Returns Static type unique string identifying the SubClass.
		/// </summary>
		protected internal override string ResolverId
		{
            // Fixed identifier for this part type; changing it would stop parts already saved from
            // resolving to this class.
            get { return "39F80EC4-3609-4a43-A995-41F3EC4D042D"; }
		}

		/// <summary>
		/// Saves xmlfieldpart to the serialized stream
		/// </summary>
		/// <param name="content">Serialized stream</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			CheckBinding();
            //Let us always try to find xml field at save
            if (XmlField == null)
            {
                // Tries to bind before saving, so a reference to the live field is written
                // whenever one can be resolved.
                XmlField = GetXmlField();
            }


            if (XmlField != null)
            {
                content.SetPropertyAsReference("Value", XmlField);
                content.SetProperty("XmlFieldName", XmlField.Name);
                content.SetProperty("Scope", XmlField.Scope.ToString());
            }
            else
            {
                // The raw backing fields are tested, but the value written comes from the getters,
                // which recheck the binding.
                if (!string.IsNullOrEmpty(_xmlFieldName))
                    content.SetProperty("XmlFieldName", XmlFieldName);
                if (!string.IsNullOrEmpty(_scope))
                    content.SetProperty("Scope", Scope);
            }
            if (!string.IsNullOrEmpty(_xPath))
                content.SetProperty("XPath", XPath);
            if (!string.IsNullOrEmpty(_extendedXPath))
                content.SetProperty("ExtendedXPath", ExtendedXPath);
            // None is the default set by the parameterless constructor, so it is not written and a
            // load without it keeps None.
            if (_listOption != FieldListOption.None)
                content.SetProperty("ListOption", ListOption);

			// Parent guids are written only on request, even though the constructor always
			// captures them when it can.
			if(_saveParentProcessInfo)
			{
				if(!string.IsNullOrEmpty(_processGuid))
					content.SetProperty("ProcessGuid", _processGuid);
				if(!string.IsNullOrEmpty(_activityGuid))
					content.SetProperty("ActivityGuid", _activityGuid);
			}

			SetModified(false);
		}

		public override T Clone<T>()
		{
			XmlFieldPart part = base.Clone<XmlFieldPart>();
			// The values are read through the getters, so a bound clone takes the name and scope
			// of the live field rather than the raw backing values.
			part._xmlFieldName = XmlFieldName;
			part._xPath = XPath;
			part._extendedXPath = ExtendedXPath;
			part._scope = Scope;
			part._listOption = this.ListOption;
			part.SaveParentProcessInfo = this.SaveParentProcessInfo;
			part.ProcessGuid = this.ProcessGuid;
			part.ActivityGuid = this.ActivityGuid;
			return part as T;
		}

		/// <summary>
		/// Loads XmLFieldPart from the serialization stream
		/// </summary>
		/// <param name="content">Serialization stream</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("ExtendedXPath"))
				this.ExtendedXPath = content.GetPropertyAsString("ExtendedXPath");
			if (content.HasProperty("XPath"))
				this.XPath = content.GetPropertyAsString("XPath");
			if (content.HasProperty("XmlFieldName"))
                this.XmlFieldName = content.GetPropertyAsString("XmlFieldName");
			if (content.HasProperty("Scope"))
                Scope = content.GetPropertyAsString("Scope");
			if (content.HasProperty("ListOption"))
				ListOption = (FieldListOption)content.GetPropertyAsEnum("ListOption", typeof(FieldListOption));

			// The field reference is resolved later by the serializer, so XmlField can stay null
			// until that resolution runs.
			if (content.HasProperty("Value"))
				content.RegisterReferenceProperty("Value");

			// Written straight to the fields so that loading does not raise change notifications
			// for the guids.
			if (content.HasProperty("ProcessGuid"))
				_processGuid = content.GetPropertyAsString("ProcessGuid");

			if (content.HasProperty("ActivityGuid"))
				_activityGuid = content.GetPropertyAsString("ActivityGuid");
		}

		/// <summary>
		/// Dispose Method
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			_extendedXPath = string.Empty;
			_scope = null;
			_xmlFieldName = null;
			_xPath = null;

			_processGuid = null;
			_activityGuid = null;

			base.Dispose(disposing);
		}

        public override string DesignTimeValue
        {
            get
            {
                XmlField xf = GetXmlField();
                string dtValue = string.Empty;
                if (xf != null)
                {
                    // ExtendedXPath is tried first and XPath only when it gives an empty result.
                    if (!string.IsNullOrEmpty(ExtendedXPath))
                        dtValue = GetDesignTimeValue(xf, ExtendedXPath);
                    if (string.IsNullOrEmpty(dtValue) && !string.IsNullOrEmpty(XPath))
                        dtValue = GetDesignTimeValue(xf, XPath);
                }

                return dtValue;
            }
        }

        private string GetDesignTimeValue(XmlField xf, string xpath)
        {
            if (xf == null)
                return string.Empty;
            if (xf.Value == null)
                return string.Empty;
            if (xf.Value.Trim().Length == 0)
                return string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading the sample value never fetches external DTDs or
                // entities.
                doc.XmlResolver = null;
                doc.LoadXml(xf.Value);
                XmlNode node = doc.SelectSingleNode(xpath);
                if (node != null)
                {
                    // Attributes return their Value; every other node returns the concatenated
                    // text of its descendants.
                    if (!(node is XmlAttribute))
                        return node.InnerText;
                    else
                        return (node as XmlAttribute).Value;
                }
                return string.Empty;
            }
            catch
            {
                //Its ok for the parsing to fail and we dont want this error been thrown just because we 
                //are not able to load the xml properly at design time
                return string.Empty;
            }
        }

        public override string Text
        {
            get
            {
                string text = XmlFieldName;

                
                if (!String.IsNullOrEmpty(XPath) && XPath != "/" )
                {
                    // The part after the last slash is added to the name. Example: name "Order"
                    // with XPath "/Order/Item" shows "Order_Item". A path ending in "/" gives an
                    // index equal to the length and adds nothing.
                    int index = XPath.LastIndexOf('/') + 1;
                    if (index >= 0 && index < XPath.Length)
                        text += String.Format("_{0}", XPath.Substring(index));
                }
                else if (!String.IsNullOrEmpty(ExtendedXPath))
                {
                    int index = ExtendedXPath.LastIndexOf("local-name()=");
                    if (index >= 0)
                    {
                        // Skips the 13 characters of "local-name()=" and the opening quote, then
                        // keeps text up to the closing quote. Example: "...[local-name()='Item']"
                        // gives "Item". A name with no closing quote makes IndexOf return -1 and
                        // Substring throw.
                        string temp = ExtendedXPath.Substring(index + 14);
                        temp = temp.Substring(0, temp.IndexOf("'"));
                        text += String.Format("_{0}", temp);
                    }

                }
                return text;
            }
        }

        public override string Description
        {
            get
            {
                string dtValue = string.IsNullOrEmpty(DesignTimeValue) ? SourceCode.Workflow.Authoring.Resources.EmptyDesignTimeValue : DesignTimeValue;
                // The resource text holds literal "\n" sequences, and these are turned into real
                // line breaks here.
                string description = SourceCode.Workflow.Authoring.Resources.XmlFieldPartDescription.Replace("\\n", "\n");
                if (!string.IsNullOrEmpty(XPath))
                {
                    description = SourceCode.Workflow.Authoring.Resources.XmlFieldPartDescriptionWithXPath.Replace("\\n", "\n");
                    // The format with a path takes three arguments, scope, XPath and value; the
                    // one without takes two, scope and value.
                    return string.Format(CultureInfo.CurrentUICulture, description, Scope, XPath, dtValue);
                }
                else
                    return string.Format(CultureInfo.CurrentUICulture, description, Scope, dtValue);
            }
        }

        private SourceCode.Workflow.Authoring.XmlField GetXmlField()
        {
            // A part not placed in a container, or with no scope or name, cannot be resolved.
            if (Container == null
                || string.IsNullOrEmpty(Scope) || string.IsNullOrEmpty(XmlFieldName))
                return null;

            XmlField xmlField = null;
            // Scope names are compared without regard to case here, while Validate uses
            // Enum.Parse, which is case-sensitive.
            if (string.Compare(Scope, "process", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                Process process = GetProcess();
                if (process != null && process.XmlFields.Contains(XmlFieldName))
                    xmlField = process.XmlFields[XmlFieldName];
            }
            else if (string.Compare(Scope, "activity", StringComparison.InvariantCultureIgnoreCase) == 0
                || string.Compare(Scope, "destination", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                Activity activity = DataFieldPart.GetActivity(this);
                if (activity != null && activity.XmlFields.Contains(XmlFieldName))
                    xmlField = activity.XmlFields[XmlFieldName];
            }
            return xmlField;
        }

		private Process GetProcess()
		{
			return FindContainerOfType<Process>();
		}

        /// <summary>
        /// Checks if the value is currently bound to a Xml Field which is no longer 
        /// part of the collection of fields represented by this FieldPart
        /// </summary>
        private void CheckBinding()
        {
            // A field that has been removed from its collection has no container, and the part
            // then falls back to its stored name and scope.
            if (XmlField != null && XmlField.Container == null)
            {
                Value = null;
            }
        }

		#endregion
	}
}
