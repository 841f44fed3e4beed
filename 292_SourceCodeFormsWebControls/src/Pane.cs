/*
 * Renders a resizable div pane whose size settings are parsed from CSS-like strings ("120px",
 * "50%", "120") into a number and a unit, with -1 meaning unset. CreateChildControls assigns an ID
 * if none exists, then UpdateCssClassAndMetaData adds the "pane" class and writes the size limits,
 * autosize and resizable flags into a JSON data-options attribute. Width and Height are also
 * written as inline styles, and then the Content template is instantiated. RenderControl builds
 * children on demand, and UniqueID and ClientID follow the bare ID as in NavigationPanel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
	/// <summary>
	/// A pane is a resizable area within SmartForms.
	/// </summary>
	[ParseChildren(true), ToolboxData("<{0}:Pane runat=server></{0}:Pane>")]
	public class Pane : WebControl, INamingContainer
	{
		private bool _collapsed = false;
		/// <summary>
		/// Gets or sets an indication whether the pane is collapsed.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public bool Collapsed
		{
			get
			{
				return this._collapsed;
			}
			set
			{
				this._collapsed = value;
			}
		}

		private bool _autosize = false;
		/// <summary>
		/// Gets or sets an indication whether the width and height of the pane should be calculated automatically whenever the window is resized.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public bool AutoSize
		{
			get
			{
				return this._autosize;
			}
			set
			{
				this._autosize = value;
			}
		}

		/// <summary>
		/// The template is instantiated into a fresh plain Control on each build, so rebuilding
		/// replaces the previous content instance.
		/// </summary>
		private ITemplate _content = null;
		private Control _contentControl = null;
		/// <summary>
		/// Gets or sets the contents of the pane.
		/// </summary>
		[PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(TemplateControl)), TemplateInstance(TemplateInstance.Single)]
		public ITemplate Content
		{
			get
			{
				return this._content;
			}
			set
			{
				this._content = value;
			}
		}

		#region Dimension properties

		/// <summary>
		/// A value of -1 marks the width as unset; the getter then returns "" and
		/// CreateChildControls writes no width style.
		/// </summary>
		private int _width = -1;
		private UnitType _widthUnit = UnitType.Pixel;
		/// <summary>
		/// Gets or sets the width of the pane.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public string Width
		{
			// Example: _width 50 with Percentage gives "50%", and 120 with Pixel gives "120px".
			get
			{
				if (_width > -1) {
					switch (_widthUnit) {
						case UnitType.Pixel:
							return _width.ToString() + "px";
						case UnitType.Percentage:
							return _width.ToString() + "%";
					}
				}
				return "";
			}
			set
			{
				// Decimals are accepted but truncated. "33.5%" captures "33.5", parses to 33.5 and
				// is stored as 33 Percentage, so the getter returns "33%". "120" and "120px" both
				// give 120 Pixel, and anything else, such as "10em", throws before base.Width is
				// touched.
				if (Regex.IsMatch(value, @"^\d*(\.\d*)?\%$")) {
					_width = (int)float.Parse(Regex.Match(value, @"^(\d*(\.\d*)?)").Groups[1].Value);
					_widthUnit = UnitType.Percentage;
				} else if (Regex.IsMatch(value, @"^\d*(\.\d*)?(px)?$")) {
					_width = (int)float.Parse(Regex.Match(value, @"^(\d*(\.\d*)?)").Groups[1].Value);
					_widthUnit = UnitType.Pixel;
				} else {
					throw new System.FormatException("Unable to parse the value. Width should be specified in pixel or percentage format.");
				}

				// This string property hides WebControl.Width; the base property still receives
				// the value as a Unit built from the original string.
				base.Width = new Unit(value);
			}
		}

		private int _minWidth = -1;
		private UnitType _minWidthUnit = UnitType.Pixel;
		/// <summary>
		/// Gets or sets the minimum width of the pane.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public string MinWidth
		{
			get
			{
				if (_minWidth > -1) {
					switch (_minWidthUnit) {
						case UnitType.Pixel:
							return _minWidth.ToString() + "px";
						case UnitType.Percentage:
							return _minWidth.ToString() + "%";
					}
				}
				return "";
			}
			set
			{
				// Only whole numbers are accepted: "25%" gives 25 Percentage, "200" or "200px"
				// gives 200 Pixel, and "1.5px" throws. The value is not passed to the base control
				// and reaches the page only through data-options.
				if (Regex.IsMatch(value, @"^\d+\%$")) {
					_minWidth = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_minWidthUnit = UnitType.Percentage;
				} else if (Regex.IsMatch(value, @"^\d+(px)?$")) {
					_minWidth = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_minWidthUnit = UnitType.Pixel;
				} else {
					throw new System.FormatException("Unable to parse the value. Width should be specified in pixel or percentage format.");
				}
			}
		}

		private int _maxWidth = -1;
		private UnitType _maxWidthUnit = UnitType.Pixel;
		/// <summary>
		/// Gets or sets the maximum width of the pane.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public string MaxWidth
		{
			get
			{
				if (_maxWidth > -1) {
					switch (_maxWidthUnit) {
						case UnitType.Pixel:
							return _maxWidth.ToString() + "px";
						case UnitType.Percentage:
							return _maxWidth.ToString() + "%";
					}
				}
				return "";
			}
			set
			{
				// Same whole-number rules as MinWidth.
				if (Regex.IsMatch(value, @"^\d+\%$")) {
					_maxWidth = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_maxWidthUnit = UnitType.Percentage;
				} else if (Regex.IsMatch(value, @"^\d+(px)?$")) {
					_maxWidth = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_maxWidthUnit = UnitType.Pixel;
				} else {
					throw new System.FormatException("Unable to parse the value. Width should be specified in pixel or percentage format.");
				}
			}
		}

		private int _height = -1;
		private UnitType _heightUnit = UnitType.Pixel;
		/// <summary>
		/// Gets or sets the height of the pane.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public string Height
		{
			get
			{
				if (_height > -1) {
					switch (_heightUnit) {
						case UnitType.Pixel:
							return _height.ToString() + "px";
						case UnitType.Percentage:
							return _height.ToString() + "%";
					}
				}
				return "";
			}
			set
			{
				// Unlike Width, decimals are rejected here, so "1.5px" throws. A valid value is
				// also copied to base.Height.
				if (Regex.IsMatch(value, @"^\d+\%$")) {
					_height = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_heightUnit = UnitType.Percentage;
				} else if (Regex.IsMatch(value, @"^\d+(px)?$")) {
					_height = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_heightUnit = UnitType.Pixel;
				} else {
					throw new System.FormatException("Unable to parse the value. Width should be specified in pixel or percentage format.");
				}

				base.Height = new Unit(value);
			}
		}

		private int _minHeight = -1;
		private UnitType _minHeightUnit = UnitType.Pixel;
		/// <summary>
		/// Gets or sets the minimum height of the pane.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public string MinHeight
		{
			get
			{
				if (_minHeight > -1) {
					switch (_minHeightUnit) {
						case UnitType.Pixel:
							return _minHeight.ToString() + "px";
						case UnitType.Percentage:
							return _minHeight.ToString() + "%";
					}
				}
				return "";
			}
			set
			{
				// Same whole-number rules as MinWidth; stored for data-options only.
				if (Regex.IsMatch(value, @"^\d+\%$")) {
					_minHeight = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_minHeightUnit = UnitType.Percentage;
				} else if (Regex.IsMatch(value, @"^\d+(px)?$")) {
					_minHeight = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_minHeightUnit = UnitType.Pixel;
				} else {
					throw new System.FormatException("Unable to parse the value. Width should be specified in pixel or percentage format.");
				}
			}
		}

		private int _maxHeight = -1;
		private UnitType _maxHeightUnit = UnitType.Pixel;
		/// <summary>
		/// Gets or sets the maximum height of the pane.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public string MaxHeight
		{
			get
			{
				if (_maxHeight > -1) {
					switch (_maxHeightUnit) {
						case UnitType.Pixel:
							return _maxHeight.ToString() + "px";
						case UnitType.Percentage:
							return _maxHeight.ToString() + "%";
					}
				}
				return "";
			}
			set
			{
				// Same whole-number rules as MinWidth; stored for data-options only.
				if (Regex.IsMatch(value, @"^\d+\%$")) {
					_maxHeight = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_maxHeightUnit = UnitType.Percentage;
				} else if (Regex.IsMatch(value, @"^\d+(px)?$")) {
					_maxHeight = int.Parse(Regex.Match(value, @"^(\d+)").Value);
					_maxHeightUnit = UnitType.Pixel;
				} else {
					throw new System.FormatException("Unable to parse the value. Width should be specified in pixel or percentage format.");
				}
			}
		}

		#endregion

		#region ID and ClientID properties

		/// <summary>
		/// Defaults to true, so data-options carries "resizable":true unless this is switched off.
		/// </summary>
		private bool _resizable = true;
		private bool _overrideUniqueID = true;

		/// <summary>
		/// Gets or sets an indication whether the pane is resizable.
		/// </summary>
		[Bindable(true), Category("Appearance"), Localizable(true)]
		public bool Resizable
		{
			get
			{
				return this._resizable;
			}

			set
			{
				this._resizable = value;
			}
		}

		public bool OverrideUniqueID
		{
			get
			{
				return this._overrideUniqueID;
			}
			set
			{
				this._overrideUniqueID = value;
			}
		}

		/// <summary>
		/// With the override on, the form field name is the bare ID without the naming-container
		/// path.
		/// </summary>
		public override string UniqueID
		{
			get
			{
				return this._overrideUniqueID ? ID : base.UniqueID;
			}
		}

		public override string ClientID
		{
			get
			{
				return this.ID;
			}
		}
		#endregion

		/// <summary>
		/// The ID is assigned before the class and data-options are written, and the content
		/// template is instantiated last.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.Controls.Clear();

			if (this.ID == null) {
				this.ID = "pane-" + System.Guid.NewGuid().ToString();
			}

			UpdateCssClassAndMetaData();
			// The style uses the normalised getter value, so a Width set as "33.5%" renders as
			// width:33%.
			if (!string.IsNullOrEmpty(Width)) {
				Style.Add("width", Width);
			}
			if (!string.IsNullOrEmpty(Height)) {
				Style.Add("height", Height);
			}

			_contentControl = new Control();
			if (Content != null) {
				Content.InstantiateIn(_contentControl);
			}
			this.Controls.Add(_contentControl);
		}

		/// <summary>
		/// Merges rather than replaces. data-options JSON already present from markup is
		/// deserialized first, and its keys survive unless a size or flag below overwrites them.
		/// </summary>
		private void UpdateCssClassAndMetaData()
		{
			// Parse existing css classes.
			List<string> classList = new List<string>();
			Dictionary<string, object> data = new Dictionary<string, object>();
			JavaScriptSerializer js = new JavaScriptSerializer();
			if (Attributes != null && Attributes["data-options"] != null) {
				data = js.Deserialize<Dictionary<string, object>>(Attributes["data-options"]);
			}
			if (!string.IsNullOrEmpty(CssClass)) {
				string[] cssClasses = CssClass.Trim().Split(' ');
				for (int i = 0; i < cssClasses.Length; i++) {
					// A token starting with "{" skips every token up to one ending with "}". For
					// "x {a b} y" the tokens x, {a, b}, y yield the class list x, y.
					if (!string.IsNullOrEmpty(cssClasses[i]) && cssClasses[i][0] == '{') {
						while (i < cssClasses.Length && !cssClasses[i].EndsWith("}")) {
							i++;
						}
						continue;
					}
					classList.Add(cssClasses[i]);
				}
			}

			// The comparison ignores case, so an existing "Pane" keeps "pane" from being added a
			// second time.
			if (!classList.Contains("pane", System.StringComparer.OrdinalIgnoreCase)) {
				classList.Add("pane");
			}

			// Store size related settings as javascript.
			if (!string.IsNullOrEmpty(Width)) {
				data["width"] = Width;
			}
			if (!string.IsNullOrEmpty(MinWidth)) {
				data["minwidth"] = MinWidth;
			}
			if (!string.IsNullOrEmpty(MaxWidth)) {
				data["maxwidth"] = MaxWidth;
			}
			if (!string.IsNullOrEmpty(Height)) {
				data["height"] = Height;
			}
			if (!string.IsNullOrEmpty(MinHeight)) {
				data["minheight"] = MinHeight;
			}
			if (!string.IsNullOrEmpty(MaxHeight)) {
				data["maxheight"] = MaxHeight;
			}
			// Only true values are written. With AutoSize false the key is left absent, but a
			// value that came from markup data-options stays.
			if (AutoSize) {
				data["autosize"] = true;
			}
			if (Resizable) {
				data["resizable"] = true;
			}

			// Update css classes for control.
			StringBuilder classes = new StringBuilder();
			foreach (string newClass in classList) {
				if (classes.Length > 0) {
					classes.Append(' ');
				}
				classes.Append(newClass);
			}
			CssClass = classes.ToString();

			// Update data-options.
			if (data.Count > 0) {
				Attributes.Add("data-options", js.Serialize(data));
			}
		}

		/// <summary>
		/// Builds children only when none exist yet, then renders normally.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			if (this.Controls.Count == 0) {
				this.CreateChildControls();
			}
			base.RenderControl(writer);
		}

		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}
	}
}
