/*
 * Carries the radio button list settings to the client behaviour script and attaches to the
 * TextArea whose ID RadioButtonList puts in TargetControlID. Each property reads and writes a
 * named entry through GetPropertyValue and SetPropertyValue, returning a fallback when unset that
 * matches its DefaultValue attribute. ClientPropertyName gives the field name the script sees.
 */
using System.ComponentModel;
using System.Web.UI;

using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.Controls.Web
{
	/// <summary>
	/// Declares the behaviour script and limits the target to TextArea controls; RadioButtonList
	/// fills every property of this class in CreateChildControls.
	/// </summary>
	[ClientScriptResource("SourceCode.Forms.Controls.Web.RadioButtonListBehavior",
		"SourceCode.Forms.Controls.Web.RadioButtonList.JS.RadioButtonListBehaviour.js")]
	[TargetControlType(typeof(TextArea))]
	public class RadioButtonListExtender : ExtenderControlBase
	{
		/// <summary>
		/// Items per stack on the client; the fallback of 1 matches the RadioButtonList
		/// constructor.
		/// </summary>
		[DefaultValue(1)]
		[ExtenderControlProperty]
		[ClientPropertyName("_stackCapacity")]
		public int StackCapacity
		{
			get
			{
				return GetPropertyValue("StackCapacity", 1);
			}

			set
			{
				SetPropertyValue("StackCapacity", value);
			}
		}

		/// <summary>
		/// Copied from RadioButtonList.IsVisible, which also defaults to true and disables the
		/// server-drawn buttons when false.
		/// </summary>
		[DefaultValue(true)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isVisible")]
		public bool IsVisible
		{
			get
			{
				return GetPropertyValue("IsVisible", true);
			}

			set
			{
				SetPropertyValue("IsVisible", value);
			}
		}

		/// <summary>
		/// Copied from the form control's IsParentVisible; true when unset.
		/// </summary>
		[DefaultValue(true)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isParentVisible")]
		[Description("Indicates whether the control's parent is visible or not")]
		public bool IsParentVisible
		{
			get
			{
				return GetPropertyValue("IsParentVisible", true);
			}

			set
			{
				SetPropertyValue("IsParentVisible", value);
			}
		}
		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_displayTemplate")]
		public string DisplayTemplate
		{
			get
			{
				return GetPropertyValue("DisplayTemplate", string.Empty);
			}
			set
			{
				SetPropertyValue("DisplayTemplate", value);
			}
		}

		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_valueProperty")]
		public string ValueProperty
		{
			get
			{
				return GetPropertyValue("ValueProperty", string.Empty);
			}

			set
			{
				SetPropertyValue("ValueProperty", value);
			}
		}

		/// <summary>
		/// This and the association and display settings below are passed through unchanged;
		/// nothing in this class reads them.
		/// </summary>
		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_associationSO")]
		public string AssociationSO
		{
			get
			{
				return GetPropertyValue("AssociationSO", string.Empty);
			}

			set
			{
				SetPropertyValue("AssociationSO", value);
			}
		}
		[DefaultValue(false)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isComposite")]
		public bool IsComposite
		{
			get
			{
				return GetPropertyValue("IsComposite", false);
			}

			set
			{
				SetPropertyValue("IsComposite", value);
			}
		}

		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_associationMethod")]
		public string AssociationMethod
		{
			get
			{
				return GetPropertyValue("AssociationMethod", string.Empty);
			}

			set
			{
				SetPropertyValue("AssociationMethod", value);
			}
		}

		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_associatedJoinProperty")]
		public string AssociatedJoinProperty
		{
			get
			{
				return GetPropertyValue("AssociatedJoinProperty", string.Empty);
			}

			set
			{
				SetPropertyValue("AssociatedJoinProperty", value);
			}
		}

		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_displaySO")]
		public string DisplaySO
		{
			get
			{
				return GetPropertyValue("DisplaySO", string.Empty);
			}

			set
			{
				SetPropertyValue("DisplaySO", value);
			}
		}

		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_displayMethod")]
		public string DisplayMethod
		{
			get
			{
				return GetPropertyValue("DisplayMethod", string.Empty);
			}

			set
			{
				SetPropertyValue("DisplayMethod", value);
			}
		}

		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_displayJoinProperty")]
		public string DisplayJoinProperty
		{
			get
			{
				return GetPropertyValue("DisplayJoinProperty", string.Empty);
			}

			set
			{
				SetPropertyValue("DisplayJoinProperty", value);
			}
		}

		/// <summary>
		/// RadioButtonList sends its Width as text, or "100%" when empty, the same value as the
		/// fallback here.
		/// </summary>
		[DefaultValue("100%")]
		[ExtenderControlProperty]
		[ClientPropertyName("_width")]
		public string Width
		{
			get
			{
				return GetPropertyValue("Width", "100%");
			}
			set
			{
				SetPropertyValue("Width", value);
			}
		}

		/// <summary>
		/// Holds the text of RadioButtonList.Height; empty string when unset.
		/// </summary>
		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_height")]
		public string Height
		{
			get
			{
				return GetPropertyValue("Height", "");
			}
			set
			{
				SetPropertyValue("Height", value);
			}
		}

		/// <summary>
		/// The server control adds a "read-only" class when either this or IsParentReadOnly is
		/// true; both flags are sent separately.
		/// </summary>
		[DefaultValue(false)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isReadOnly")]
		public bool IsReadOnly
		{
			get
			{
				return GetPropertyValue("IsReadOnly", false);
			}

			set
			{
				SetPropertyValue("IsReadOnly", value);
			}
		}

		[DefaultValue(false)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isParentReadOnly")]
		public bool IsParentReadOnly
		{
			get
			{
				return GetPropertyValue("IsParentReadOnly", false);
			}

			set
			{
				SetPropertyValue("IsParentReadOnly", value);
			}
		}

		/// <summary>
		/// Together with IsParentEnabled this decides whether the server-side TextArea is disabled.
		/// </summary>
		[DefaultValue(true)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isEnabled")]
		[Description("Indicates whether the control is visible or not")]
		public bool IsEnabled
		{
			get
			{
				return GetPropertyValue("IsEnabled", true);
			}

			set
			{
				SetPropertyValue("IsEnabled", value);
			}
		}
		/// <summary>
		/// The same flag adds the "borderless" class on the server panel and sets IsBorderless on
		/// the TextArea.
		/// </summary>
		[DefaultValue(false)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isBorderless")]
		[Description("Indicates whether the control is borderless or not")]
		public bool IsBorderless
		{
			get
			{
				// Returns false when unset, matching the DefaultValue attribute.
				return GetPropertyValue("IsBorderless", false);
			}

			set
			{
				SetPropertyValue("IsBorderless", value);
			}
		}

		/// <summary>
		/// On the server, true puts consecutive items in each stack, and false spreads items across
		/// StackCapacity stacks, as in RadioButtonList.CreateLayout.
		/// </summary>
		[DefaultValue(false)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isHorizontal")]
		[Description("Indicates whether the items is displayed horizontally or not")]
		public bool IsHorizontal
		{
			get
			{
				// Returns false when unset, matching the DefaultValue attribute.
				return GetPropertyValue("IsHorizontal", false);
			}

			set
			{
				SetPropertyValue("IsHorizontal", value);
			}
		}

		/// <summary>
		/// The same text the server sets as the TextArea Watermark.
		/// </summary>
		[DefaultValue("")]
		[ExtenderControlProperty]
		[ClientPropertyName("_waterMarkText")]
		public string WaterMarkText
		{
			get
			{
				return GetPropertyValue("WaterMarkText", string.Empty);
			}

			set
			{
				SetPropertyValue("WaterMarkText", value);
			}
		}

		/// <summary>
		/// Only "static", in any letter case, makes the server read FixedListItems; any other value
		/// gives placeholder options there.
		/// </summary>
		[ExtenderControlProperty]
		[DefaultValue("")]
		[ClientPropertyName("_dataSourceType")]
		[Description("Indicates the type of datasource to be used - either Smartobject data or static data")]
		public string DataSourceType
		{
			get
			{
				return GetPropertyValue("DataSourceType", "");
			}

			set
			{
				SetPropertyValue("DataSourceType", value);
			}
		}

		/// <summary>
		/// Sent as the raw string, which the server reads either as a JSON array starting with "["
		/// or as XML text nodes.
		/// </summary>
		[ExtenderControlProperty]
		[DefaultValue("")]
		[ClientPropertyName("_fixedListItems")]
		[Description("XML structure containing fixed list items for static data implementation")]
		public string FixedListItems
		{
			get
			{
				return GetPropertyValue("FixedListItems", "");
			}
			set
			{
				SetPropertyValue("FixedListItems", value);
			}
		}

		/// <summary>
		/// Copied from the form control; the server disables its TextArea when this is false.
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_isParentEnabled")]
		[DefaultValue(true)]
		[Description("Indicates whether the control is visible or not")]
		public bool IsParentEnabled
		{
			get
			{
				return GetPropertyValue("IsParentEnabled", true);
			}

			set
			{
				SetPropertyValue("IsParentEnabled", value);
			}
		}

		/// <summary>
		/// Also set on the TextArea; the cast makes the fallback a short to match the property
		/// type.
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_tabIndex")]
		[DefaultValue(0)]
		public short TabIndex
		{
			get
			{
				return GetPropertyValue("TabIndex", (short) 0);
			}

			set
			{
				SetPropertyValue("TabIndex", value);
			}
		}

		/// <summary>
		/// Passed straight through from RadioButtonList.DefaultSOProperty, which has no default of
		/// its own there.
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_defaultSOProperty")]
		[DefaultValue("")]
		public string DefaultSOProperty
		{
			get
			{
				return GetPropertyValue("DefaultSOProperty", "");
			}

			set
			{
				SetPropertyValue("DefaultSOProperty", value);
			}
		}

		/// <summary>
		/// The same text the server sets as the TextArea Description.
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_tooltip")]
		[DefaultValue("")]
		public string Tooltip
		{
			get
			{
				return GetPropertyValue("Tooltip", "");
			}
			set
			{
				SetPropertyValue("Tooltip", value);
			}
		}
	}
}
