using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Framework;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.Picker
{
	public class Picker : FormsControl<PickerProperties>
	{
		private PickerTextBox _textBox = null;
		private PickerRuntimeSearch _search = null;

        public Shared.ControlState CurrentState;

		private string _controlID = string.Empty;	// this gets set in the CreateChildControls method
		/// <summary>
		/// The height of one row; Height multiplies it by MaxRows.
		/// </summary>
		private Unit _defaultHeight = new Unit(20, UnitType.Pixel);	// default height in pixels of a single row picker

        //Constants
        private const int _MINPAGESIZE = 1;
        private static List<string> booleanValues;

		#region private members

		// private members
		private string _dataSourceType;
		private string _associationSO;
		private string _associationMethod;

		private string _filterProperty;
		private string _valueProperty;
		private string _displayTemplate;
		private string _delimiter;
		private bool _saveXml;
		private bool _allowMultipleSelections;

		private string _toolTip;

		private int _maxRows;
		private int _searchLimit;
		private int _pageSize;

		private Unit _width;
		private Unit _height;

        private string _waterMarkText;
		#endregion

		#region property definitions

		// public properties
        public bool IsRuntimeSearchModalPicker { get; set; }

		public string DataSourceType
		{
			get { return _dataSourceType; }
			set { _dataSourceType = value; }
		}

		public string AssociationSO
		{
			get { return _associationSO; }
			set{ _associationSO = value; }
		}

		public string AssociationMethod
		{
			get { return _associationMethod; }
			set { _associationMethod = value; }
		}

		public string FilterProperty
		{
			get { return _filterProperty; }
			set { _filterProperty = value; }
		}


		public string ValueProperty
		{
			get { return _valueProperty; }
			set { _valueProperty = value; }
		}

		public string DisplayTemplate
		{
			get { return _displayTemplate; }
			set { _displayTemplate = value; }
		}

		public string Delimiter
		{
			// A null delimiter falls back to a semicolon the first time it is read.
			get { if (_delimiter == null) _delimiter = ";"; return _delimiter; }
			set { _delimiter = value; }
		}

		public bool SaveXML
		{
			get { return _saveXml; }
			set { _saveXml = value; }
		}

		public bool AllowMultipleSelections
		{
			get { return _allowMultipleSelections; }
			set { _allowMultipleSelections = value; }
		}

		public string Tooltip
		{
			get { return _toolTip; }
			set { _toolTip = value; }
		}

		public int MaxRows
		{
			// Reading clamps zero or negative values to 1 and stores the result.
			get { if (_maxRows <= 0) _maxRows = 1; return _maxRows; }
			set { _maxRows = value; }
		}

		//FYI: Hard coding SearchLimit default to 0 to return ALL results
		public int SearchLimit
		{
			// Negative values become 0; 0 is kept as is, which per the note above means all
			// results.
			get { if (_searchLimit <= 0) _searchLimit = 0; return _searchLimit; }
			set { _searchLimit = value; }
		}

		public int PageSize
		{
			// Values of zero or less are raised to the minimum page size of 1 when read.
			get { if (_pageSize <= 0) _pageSize = _MINPAGESIZE; return _pageSize; }
			set { _pageSize = value; }
		}

		public Unit Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public Unit Height
		{
			get {
				// Any set value is ignored; height is always recomputed from rows, for example 3
				// rows give 3 x 20 = 60.
				_height = new Unit((this.MaxRows * _defaultHeight.Value));
                return _height; 
            }
			set { _height = value; }
		}

        public string WaterMarkText
        {
            get { return _waterMarkText; }
            set { _waterMarkText = value; }
        }

		public short TabIndex { get; set; }

		#region Name Value Configuration

        // The values of these properties are available via configuration file appSettings
		//		 <add key="Forms.Controls.Picker.ChangeOnEditCompleted" value="true"/>
        //       <add key="Forms.Controls.Picker.SetValueUseContains" value="false"/>
		//		 <add key="Forms.Controls.Picker.TrimIdentifier" value="true"/>
        
        /// <summary>
		/// Determines how the Picker gets its InterimText.  
		/// If this is true (default), then the InterimText is populated when a user edits the TextBox.
		/// If not, then its populated when a user clicks Go.
		/// 
		/// This can be made a design property very easily.
		/// </summary>
		public static bool ChangeOnEditCompleted { get; private set; }

		/// <summary>
		/// Determines how the Picker populates itself when its Identifier is set.
		/// If false, it uses a Exact Match for an identifier.
		/// If true it uses a Wild Card or Contains (eg. *identifier*) match.
		/// 
		/// This can be made a design property very easily.
		/// </summary>
		public static bool SetValueUseContains { get; private set; }

		/// <summary>
		/// Determines if we append a ||DISPLAYTEXT preceded by TILDE ~ character
		/// during an update. 
		/// </summary>
		public static bool TrimIdentifier { get; private set; }

		public static bool ExecutionCacheEnabled { get; private set; }

		public static int ExecutionCacheDuration { get; private set; }

		/// <summary>
		///  FYI: These need to be explicitly Initialized if added to this class
		/// </summary>
		static Picker()
		{
			// Missing keys fall back to the defaults shown; a present but non-boolean value makes
			// Boolean.Parse throw, which fails the type initializer for every Picker.
			ChangeOnEditCompleted = Boolean.Parse(ConfigurationManager.AppSettings["Forms.Controls.Picker.ChangeOnEditCompleted"] ?? "false");
			SetValueUseContains = Boolean.Parse(ConfigurationManager.AppSettings["Forms.Controls.Picker.SetValueUseContains"] ?? "false");
			TrimIdentifier = Boolean.Parse(ConfigurationManager.AppSettings["Forms.Controls.Picker.TrimIdentifier"] ?? "true");

			//Execution Cache settings
			ExecutionCacheEnabled = Boolean.Parse(ConfigurationManager.AppSettings["Forms.Controls.Picker.ExecutionCache.Enabled"] ?? "true");
			// In milliseconds, so 5000 is five seconds unless the InitialDuration setting
			// overrides it; a non-integer setting throws.
			ExecutionCacheDuration = 5000;
			//Default the ExecutionCache to 5 seconds. To change this use the configuration forms.controls.picker.executioncache.initialduration.

			if (ConfigurationManager.AppSettings["Forms.Controls.Picker.ExecutionCache.InitialDuration"] != null)
				ExecutionCacheDuration = Int32.Parse(ConfigurationManager.AppSettings["Forms.Controls.Picker.ExecutionCache.InitialDuration"]);

            //Boolean values Initialized
            booleanValues = new List<string>();
            booleanValues.Add("1");
            booleanValues.Add("0");
            booleanValues.Add("true");
            booleanValues.Add("false");
            booleanValues.Add("yes");
            booleanValues.Add("no");
		}
		#endregion

        public Picker()
        {
            this.IsRuntimeSearchModalPicker = false;
            InitPaths();

            _textBox = new PickerTextBox(this);
			PrimaryControl = _textBox;

			_search = new PickerRuntimeSearch(this);

			// This parameterless constructor alone sets these defaults; the modal constructor
			// leaves them at the getter fallbacks and default values.
			if (_delimiter == null) _delimiter = ";";
			if (_maxRows == 0) _maxRows = 1;
			_allowMultipleSelections = true;
			_searchLimit = 100;
			_pageSize = 10;
        }

        public Picker(bool isRuntimeSearchModalPicker)
        {
            this.IsRuntimeSearchModalPicker = isRuntimeSearchModalPicker;
            InitPaths();

            _textBox = new PickerTextBox(this);
            PrimaryControl = _textBox;

            // A modal picker has no runtime search of its own, so _search stays null and
            // RenderControlRuntime must not use it.
            if (!isRuntimeSearchModalPicker)
            {
                _search = new PickerRuntimeSearch(this);
            }
        }

		#endregion

        void InitPaths()
        {
            FormattingPaths.Add("PickerGeneral", "SourceCode.Forms.Controls.Web.Picker.Resources.PickerStyleRuntime.css");
            DesignFormattingPaths.Add("PickerDesign", "SourceCode.Forms.Controls.Web.Picker.Resources.PickerStyle.css");

            this.DesignCodePaths.Add("RenderHelper", "SourceCode.Forms.Controls.Web.ControlUtil.js");
            this.DesignCodePaths.Add("PickerBehavior", "SourceCode.Forms.Controls.Web.Picker.Resources.PickerBehavior.js");
            this.DesignCodePaths.Add("PropertyConfigAnnotationBase", "SourceCode.Forms.Controls.Web.PropertyConfigAnnotationBase.js");
        }

		#region event handling

		// createchildcontrols
		protected override void CreateChildControls(ICollection<Control> controls)
		{
			// In design, a picker with no association object is shown read-only.
			if (string.IsNullOrEmpty(_associationSO) && this.State == ControlState.Design)
			{
				// if there is no SmartObject configuration then show the smartobject icon.
				this.IsReadOnly = true;
			}

			// populate our client properties object
			ClientProperties.DisplayTemplate = _displayTemplate;
			ClientProperties.DataSourceType = _dataSourceType;
			ClientProperties.FilterProperty = _filterProperty;
			ClientProperties.Identifier = _valueProperty;
			ClientProperties.SmartObject = _associationSO;
			ClientProperties.SmartObjectMethod = _associationMethod;
			ClientProperties.Delimiter = Delimiter;
			ClientProperties.SaveXML = _saveXml;
			ClientProperties.AllowMultipleSelections = _allowMultipleSelections;
			ClientProperties.IsEnabled = IsEnabled;
			ClientProperties.IsParentEnabled = IsParentEnabled;
			ClientProperties.IsVisible = IsVisible;
			ClientProperties.IsParentVisible = IsParentVisible;
			ClientProperties.IsParentReadOnly = IsParentReadOnly;
			ClientProperties.IsReadOnly = IsReadOnly;
			ClientProperties.Width = Width.IsEmpty ? "100%" : Width.ToString();
			ClientProperties.Tooltip = _toolTip;
			// Values are read through the MaxRows, SearchLimit and PageSize getters, so their
			// clamping is applied here.
			ClientProperties.MaxRows = MaxRows;
			ClientProperties.SearchLimit = SearchLimit;
			ClientProperties.PageSize = PageSize;
			ClientProperties.TabIndex = TabIndex;
			ClientProperties.SetValueUseContains = SetValueUseContains;
			ClientProperties.ChangeOnEditCompleted = ChangeOnEditCompleted;
			ClientProperties.TrimIdentifier = TrimIdentifier;
			ClientProperties.ExecutionCacheEnabled = ExecutionCacheEnabled;
			ClientProperties.ExecutionCacheDuration = ExecutionCacheDuration;

			// The control ID is captured here and reused later when rendering.
			_controlID = ClientProperties.ControlID;	//_controlID local to the control gets reused twice in the controls hierarchy.
                                                        //..... therefore we need to get its value out the callback.
            CurrentState = this.State;

			base.CreateChildControls(controls);
		}

		/// <summary>
		/// Override RenderControlRuntime and always include our custom modal control in this control's composite.
		/// 
		/// For configured Pickers the configuration textbox will be rendered from the webforms markup on the page.
		/// </summary>
		protected override void RenderControlRuntime(HtmlTextWriter writer)
		{
            if (!IsRuntimeSearchModalPicker)
            {
                _search.ControlID = this.ControlID;
                this.Controls.Add(_search);
            }
            else
            {
                // In modal mode the text box gets a prefixed ID so it does not clash with the host
                // picker's ID.
                _textBox.ControlID = "rtSearchConfig_AddTextBox_" + this.ControlID;
                this.Controls.Add(this._textBox);
            }

			base.RenderControlRuntime(writer);
		}
		#endregion
	}
}
