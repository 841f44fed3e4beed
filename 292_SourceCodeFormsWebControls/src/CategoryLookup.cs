/*
 * Renders a read-only lookup field as a div. CreateChildControls builds three things from the
 * current property values: the CSS class list, a JSON data-options attribute holding the
 * configuration and current selection, and a fixed tree of child elements with a read-only text
 * box and an ellipsis button. RenderControl calls CreateChildControls only when no children exist
 * yet, so properties must be set before the first render or child creation. The ControlID property
 * supplies both UniqueID and ClientID, so the control's identifiers equal that value rather than
 * being built from its naming containers.
 */
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Collections.Generic;

namespace SourceCode.Forms.Web.Controls
{
	/// <summary>
	/// Server control for the Category Field
	/// </summary>
	[
	DefaultProperty("Text"),
	ToolboxData("<{0}:CategoryLookup runat=server></{0}:CategoryLookup>")
	]
	
	public class CategoryLookup : WebControl, INamingContainer
	{
		#region Constructor
		public CategoryLookup()
		{
			
		}
		#endregion

		#region Properties
		/// <summary>
		/// Backing fields for the properties below; every string starts empty, the category id
		/// starts at 0 (treated as no selection in CreateChildControls) and only _droppable starts
		/// true.
		/// </summary>
		private bool _required = false;
		private bool _disabled = false;
		private string _watermark = "";
		private string _validationMessage = "";
		private string _dialogHeader = "";
		private string _objectTypes = "";
		private string _description = "";
		private bool _droppable = true;
		private int _selectedCatID = 0;
		private string _selectedCatName = "";
		private string _selectedPath = "";
		private string _selectedFullPath = "";
		private string _selectedObjectID = "";
		private string _selectedObjectName = "";
		private string _selectedObjectType = "";

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public bool Required
		{
			get
			{
				return _required;
			}
			set
			{
				_required = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public bool Disabled
		{
			get
			{
				return _disabled;
			}
			set
			{
				_disabled = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string ValidationMessage
		{
			get
			{
				return _validationMessage;
			}
			set
			{
				_validationMessage = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string Watermark
		{
			get
			{
				return _watermark;
			}
			set
			{
				_watermark = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string DialogHeader
		{
			get
			{
				return _dialogHeader;
			}
			set
			{
				_dialogHeader = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string ObjectTypes
		{
			get
			{
				return _objectTypes;
			}
			set
			{
				_objectTypes = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public bool Droppable
		{
			get
			{
				return _droppable;
			}
			set
			{
				_droppable = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public int SelectedCategoryID
		{
			get
			{
				return _selectedCatID;
			}
			set
			{
				_selectedCatID = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string SelectedCategoryName
		{
			get
			{
				return _selectedCatName;
			}
			set
			{
				_selectedCatName = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string SelectedPath
		{
			get
			{
				return _selectedPath;
			}
			set
			{
				_selectedPath = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string SelectedFullPath
		{
			get
			{
				return _selectedFullPath;
			}
			set
			{
				_selectedFullPath = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string SelectedObjectID
		{
			get
			{
				return _selectedObjectID;
			}
			set
			{
				_selectedObjectID = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string SelectedObjectName
		{
			get
			{
				return _selectedObjectName;
			}
			set
			{
				_selectedObjectName = value;
			}
		}

		[
		Bindable(true),
		Category("Appearance"),
		DefaultValue(""),
		Localizable(true)
		]

		public string SelectedObjectType
		{
			get
			{
				return _selectedObjectType;
			}
			set
			{
				_selectedObjectType = value;
			}
		}

		/// <summary>
		/// Makes the outer element that WebControl renders a div instead of the default span.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get { return HtmlTextWriterTag.Div; }
		}

		#endregion
		    
		protected override void CreateChildControls()
		{
			// Clearing first means each call rebuilds the child tree from the current property
			// values instead of appending a second copy.
			this.Controls.Clear();

			this.CssClass = "input-control select-box lookup-box icon-control category-lookup";

			// An empty ObjectTypes is treated as "category" and stored back, so later reads of the
			// property see that default.
			if (string.IsNullOrEmpty(this.ObjectTypes))
			{
				this.ObjectTypes = "category";
			}

			// Splits the comma-separated list, dropping empty entries, and adds only the first
			// type as a class. Example: ObjectTypes "Category,Folder" with Required set gives
			// "input-control select-box lookup-box icon-control category-lookup category
			// required".
			var Type = this.ObjectTypes.Split(new[]{","}, System.StringSplitOptions.RemoveEmptyEntries);

			this.CssClass += " " + Type[0].ToLower();

			if (this.Required)
			{
				this.CssClass += " required";
			}

			if (this.Disabled)
			{
				this.CssClass += " disabled";
			}

			// Options becomes the data-options JSON and Selected holds the current selection,
			// which is nested under "selected" only when it has entries; null or empty string
			// settings are left out so the JSON carries only configured keys.
			var Options = new Dictionary<string, object>();
			var Selected = new Dictionary<string, object>();

			if (!string.IsNullOrEmpty(this.Watermark))
			{
				Options["watermark"] = this.Watermark;
			}

			if (!string.IsNullOrEmpty(this.ValidationMessage))
			{
				Options["validation"] = this.ValidationMessage;
			}

			if (!string.IsNullOrEmpty(this.DialogHeader))
			{
				Options["dialogheader"] = this.DialogHeader;
			}

			if (this.ObjectTypes != "" || this.ObjectTypes.ToLower() != "category")
			{
				Options["objecttypes"] = this.ObjectTypes.ToLower();
			}

			// Droppable is written unconditionally, so Options is never empty and the data-options
			// attribute is always emitted.
			Options["droppable"] = this.Droppable;

			// Ids of 0 or below count as no selection and are omitted.
			if (this.SelectedCategoryID > 0)
			{
				Selected["catid"] = this.SelectedCategoryID;
			}
			if (!string.IsNullOrEmpty(this.SelectedCategoryName))
			{
				Selected["catname"] = this.SelectedCategoryName;
			}
			if (!string.IsNullOrEmpty(this.SelectedPath))
			{
				Selected["path"] = this.SelectedPath;
			}
			if (!string.IsNullOrEmpty(this.SelectedFullPath))
			{
				Selected["fullpath"] = this.SelectedFullPath;
			}
			// Object id and type are lowercased, while names and paths keep their case.
			if (!string.IsNullOrEmpty(this.SelectedObjectID))
			{
				Selected["objectid"] = this.SelectedObjectID.ToLower();
			}
			if (!string.IsNullOrEmpty(this.SelectedObjectName))
			{
				Selected["objectname"] = this.SelectedObjectName;
			}
			if (!string.IsNullOrEmpty(this.SelectedObjectType))
			{
				Selected["objecttype"] = this.SelectedObjectType.ToLower();
			}

			// Example: Watermark "Pick", SelectedCategoryID 5 and the default ObjectTypes
			// serialize to
			// {"watermark":"Pick","objecttypes":"category","droppable":true,"selected":{"catid":5}}.
			JavaScriptSerializer Serializer = new JavaScriptSerializer();
			if (Selected.Count > 0)
			{
				Options["selected"] = Selected;
			}
			if (Options.Count > 0)
			{
				Attributes.Add("data-options", Serializer.Serialize(Options));
			}
			
			// The description becomes the title attribute on the outer div.
			if (!string.IsNullOrEmpty(this.Description))
			{
				this.Attributes.Add("title", this.Description);
			}

			// Builds four nested divs (input-control-body, input-control-m, input-control-m-c,
			// input-control-wrapper) that hold the text box.
			HtmlGenericControl InputControlBody = new HtmlGenericControl("div");
			InputControlBody.Attributes.Add("class", "input-control-body");
			this.Controls.Add(InputControlBody);

			HtmlGenericControl InputControlM = new HtmlGenericControl("div");
			InputControlM.Attributes.Add("class", "input-control-m");
			InputControlBody.Controls.Add(InputControlM);

			HtmlGenericControl InputControlMC = new HtmlGenericControl("div");
			InputControlMC.Attributes.Add("class", "input-control-m-c");
			InputControlM.Controls.Add(InputControlMC);

			HtmlGenericControl InputControlWrapper = new HtmlGenericControl("div");
			InputControlWrapper.Attributes.Add("class", "input-control-wrapper");
			InputControlMC.Controls.Add(InputControlWrapper);

			// The text box is read-only and shows SelectedFullPath when that is set; otherwise it
			// is left empty.
			HtmlInputText TextBox = new HtmlInputText("text");
			TextBox.Attributes.Add("class", "input-control");
			TextBox.Attributes.Add("readonly", "readonly");

			if (!string.IsNullOrEmpty(this.SelectedFullPath))
			{
				TextBox.Value = this.SelectedFullPath;
			}

			InputControlWrapper.Controls.Add(TextBox);

			// The watermark is also rendered as its own div beside the input, in addition to the
			// watermark key in the JSON options.
			if (!string.IsNullOrEmpty(this.Watermark))
			{
				HtmlGenericControl input_control_watermark = new HtmlGenericControl("div");
				input_control_watermark.Attributes.Add("class", "input-control-watermark");
				input_control_watermark.InnerText = this.Watermark;
				InputControlWrapper.Controls.Add(input_control_watermark);
			}

			// The buttons div is added directly under the control as a sibling of the body div,
			// not inside the wrapper.
			HtmlGenericControl InputControlButtons = new HtmlGenericControl("div");
			InputControlButtons.Attributes.Add("class", "input-control-buttons");
			this.Controls.Add(InputControlButtons);

			// The "javascript:;" href keeps a click from navigating; the anchor's span holds an
			// inner span with the "..." label.
			HtmlAnchor Button = new HtmlAnchor();
			Button.Attributes.Add("class", "ellipsis");
			Button.HRef = "javascript:;";
			InputControlButtons.Controls.Add(Button);

			HtmlGenericControl Attribute = new HtmlGenericControl("span");
			Button.Controls.Add(Attribute);

			HtmlGenericControl Attribute2 = new HtmlGenericControl("span");
			Attribute2.InnerText = "...";
			Attribute.Controls.Add(Attribute2);
		}

		/// <summary>
		/// Builds children on demand only when none exist yet; if children were already created
		/// they render as they are, so property changes made after creation do not show.
		/// </summary>
		public override void RenderControl(HtmlTextWriter writer)
		{
			if (this.Controls.Count == 0)
			{
				this.CreateChildControls();
			}
			
			base.RenderControl(writer);
		}

#region UI5 Support!
		/// <summary>
		/// Backs ControlID. Setting it also sets ID, and UniqueID and ClientID return it unchanged,
		/// so the id is exactly this value and stays empty until set.
		/// </summary>
		private string _controlID = "";
		public string ControlID
		{
			get
			{
				return _controlID;
			}
			set
			{
				this.ID = value;
				_controlID = value;
			}
		}

		///<summary>Overrides base class definition.</summary>
		public override string UniqueID
		{
			get
			{
				return _controlID;
			}
		}

		///<summary>Overrides base class definition.</summary>
		public override string ClientID
		{
			get
			{
				return _controlID;
			}
		}

#endregion

	}
}
