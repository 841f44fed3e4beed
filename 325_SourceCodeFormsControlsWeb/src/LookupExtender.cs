/*
 * Exposes the settings of a LookupBox to its client-side LookupBehavior script, following the same
 * pattern as the list display extender. Each property passes through to the base class's store
 * under a key equal to its own name and is paired with an underscore-prefixed client name. It adds
 * a read-only pair and a tab index, and names its data source with a single SmartObjectGuid string
 * rather than association and display groups.
 */
namespace SourceCode.Forms.Controls.Web
{
	using System.ComponentModel;

	using global::SourceCode.Forms.Controls.Web.Shared;

	using global::SourceCode.Forms.Web.Controls;

	[TargetControlType(typeof(LookupBox))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.LookupBehavior", "SourceCode.Forms.Controls.Web.Lookup.JS.LookupBehavior.js")]
	public class LookupExtender : ExtenderControlBase
	{
		[ExtenderControlProperty, ClientPropertyName("_isVisible"), DefaultValue(true)]
		public bool IsVisible
		{
			get => GetPropertyValue("IsVisible", true);

			set => SetPropertyValue("IsVisible", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_isParentVisible"), DefaultValue(true), Description("Indicates whether the control's parent is visible or not")]
		public bool IsParentVisible
		{
			get => GetPropertyValue("IsParentVisible", true);

			set => SetPropertyValue("IsParentVisible", value);
		}


		[ExtenderControlProperty, ClientPropertyName("_displayTemplate"), DefaultValue("")]
		public string DisplayTemplate
		{
			get => GetPropertyValue("DisplayTemplate", string.Empty);

			set => SetPropertyValue("DisplayTemplate", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_valueProperty"), DefaultValue("")]
		public string ValueProperty
		{
			get => GetPropertyValue("ValueProperty", string.Empty);

			set => SetPropertyValue("ValueProperty", value);
		}

		/// <summary>
		/// The GUID is kept as a string with an empty default, so nothing here parses or validates
		/// it, and an empty or malformed value reaches the client as is.
		/// </summary>
		[ExtenderControlProperty, ClientPropertyName("_smartObjectGuid"), DefaultValue("")]
		public string SmartObjectGuid
		{
			get => GetPropertyValue("SmartObjectGuid", string.Empty);

			set => SetPropertyValue("SmartObjectGuid", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_isEnabled"), DefaultValue(true), Description("Indicates whether the control is visible or not")]
		public bool IsEnabled
		{
			get => GetPropertyValue("IsEnabled", true);

			set => SetPropertyValue("IsEnabled", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_isParentEnabled"), DefaultValue(true), Description("Indicates whether the control is visible or not")]
		public bool IsParentEnabled
		{
			get => GetPropertyValue("IsParentEnabled", true);

			set => SetPropertyValue("IsParentEnabled", value);
		}

		/// <summary>
		/// The read-only pair defaults to false, the opposite of the visible and enabled pairs, so
		/// an unset extender reads as visible, enabled and editable.
		/// </summary>
		[ExtenderControlProperty, ClientPropertyName("_isReadOnly"), DefaultValue(false), Description("Indicates whether the control is read-only or not")]
		public bool IsReadOnly
		{
			get => GetPropertyValue("IsReadOnly", false);

			set => SetPropertyValue("IsReadOnly", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_isParentReadOnly"), DefaultValue(false), Description("Indicates whether the control's parent is read-only or not")]
		public bool IsParentReadOnly
		{
			get => GetPropertyValue("IsParentReadOnly", false);

			set => SetPropertyValue("IsParentReadOnly", value);
		}

		/// <summary>
		/// The attribute and the fallback both say "100%"; if only one were changed, the designer's
		/// default and the value read back when nothing was set would no longer agree.
		/// </summary>
		[ExtenderControlProperty, ClientPropertyName("_width"), DefaultValue("100%"), Description("Indicates the control's width")]
		public string Width
		{
			get => GetPropertyValue("Width", "100%");

			set => SetPropertyValue("Width", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_tabIndex"), DefaultValue(0)]
		public short TabIndex
		{
			// The (short) cast makes the fallback the same type as the property, because a bare 0
			// is an int, which does not convert implicitly to short.
			get => GetPropertyValue("TabIndex", (short)0);

			set => SetPropertyValue("TabIndex", value);
		}
	}
}
