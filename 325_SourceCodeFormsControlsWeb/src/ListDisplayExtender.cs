/*
 * Exposes the settings of a list display label to its client-side behaviour script. Each property
 * reads and writes the base class's property store under a key equal to its own name, with a
 * fallback that matches its DefaultValue attribute. The ClientPropertyName attribute gives the
 * underscore-prefixed name the script sees. The class keeps no state of its own, so a property's
 * name, its store key and its client name have to change together with any script that reads that
 * client name.
 */
namespace SourceCode.Forms.Controls.Web
{
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Management.Instrumentation;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using SourceCode.Forms.Controls.Web.Shared;
    using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
    using SourceCode.Forms.Controls.Web.Shared.Design;
    using SourceCode.Forms.Management;

    /// <summary>
    /// Extends only LabelInternal controls, and ClientScriptResource names the client behaviour
    /// type and the embedded script resource for it.
    /// </summary>
    [TargetControlType(typeof(LabelInternal))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.ListDisplayBehaviour", "SourceCode.Forms.Controls.Web.ListDisplay.JS.ListDisplayBehaviour.js")]
    public class ListDisplayExtender : ExtenderControlBase
    {
        /// <summary>
        /// The visibility and enablement flags come in pairs, one for the control and one for its
        /// parent, and all four default to true, so an extender with nothing set reads back true
        /// for each of them.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_isVisible"), DefaultValue(true)]
        public bool IsVisible
        {
            // The key string must equal the one in the setter; with a mismatch the value would be
            // stored under one key and read from another, so a set value would never be read back.
            get => GetPropertyValue("IsVisible", true);

            set => SetPropertyValue("IsVisible", value);
        }

		[ExtenderControlProperty, ClientPropertyName("_isParentVisible"), DefaultValue(true), Description("Indicates whether the control's parent is visible or not")]
        public bool IsParentVisible
        {
            get => GetPropertyValue("IsParentVisible", true);

            set => SetPropertyValue("IsParentVisible", value);
        }

		[ExtenderControlProperty, ClientPropertyName("_isEnabled"), DefaultValue(true), Description("Indicates whether the control is enabled or not")]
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
        /// Unlike the flags, the text settings default to an empty string in both the attribute and
        /// the getter's fallback, so a DisplayTemplate that was never set reads back as "" rather
        /// than null.
        /// </summary>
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
		/// The Association and Display groups each hold three names: an object, a method and a join
		/// property. They pass through as plain strings with no checks here, so an empty or
		/// mistyped name reaches the client unchanged.
		/// </summary>
		[ExtenderControlProperty, ClientPropertyName("_associationSO"), DefaultValue("")]
		public string AssociationSO
		{
			get => GetPropertyValue("AssociationSO", string.Empty);

			set => SetPropertyValue("AssociationSO", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_associationMethod"), DefaultValue("")]
		public string AssociationMethod
		{
			get => GetPropertyValue("AssociationMethod", string.Empty);

			set => SetPropertyValue("AssociationMethod", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_associatedJoinProperty"), DefaultValue("")]
		public string AssociatedJoinProperty
		{
			get => GetPropertyValue("AssociatedJoinProperty", string.Empty);

			set => SetPropertyValue("AssociatedJoinProperty", value);
		}


		[ExtenderControlProperty, ClientPropertyName("_displaySO"), DefaultValue("")]
		public string DisplaySO
		{
			get => GetPropertyValue("DisplaySO", string.Empty);

			set => SetPropertyValue("DisplaySO", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_displayMethod"), DefaultValue("")]
		public string DisplayMethod
		{
			get => GetPropertyValue("DisplayMethod", string.Empty);

			set => SetPropertyValue("DisplayMethod", value);
		}

		[ExtenderControlProperty, ClientPropertyName("_displayJoinProperty"), DefaultValue("")]
		public string DisplayJoinProperty
		{
			get => GetPropertyValue("DisplayJoinProperty", string.Empty);

			set => SetPropertyValue("DisplayJoinProperty", value);
		}

		/// <summary>
		/// WrapText is the only flag in this class that defaults to false.
		/// </summary>
		[ExtenderControlProperty, ClientPropertyName("_wrapText"), DefaultValue(false), Description("Indicates whether the control's text is wrapped or not")]
        public bool WrapText
        {
            get => GetPropertyValue("WrapText", false);

            set => SetPropertyValue("WrapText", value);
        }

		/// <summary>
		/// Width is a free-form string with an empty default, so no unit or size is implied; the
		/// lookup extender's width instead falls back to "100%".
		/// </summary>
		[ExtenderControlProperty, ClientPropertyName("_width"), DefaultValue(""), Description("Indicates the control's width")]
        public string Width
        {
            get => GetPropertyValue("Width", string.Empty);

            set => SetPropertyValue("Width", value);
        }

		/// <summary>
		/// ValueToolTip and LiteralVal are plain flags passed to the client as _valueToolTip and
		/// _literalVal, and nothing in this class acts on them.
		/// </summary>
		[ExtenderControlProperty, ClientPropertyName("_valueToolTip"), DefaultValue(true), Description("Indicates whether the control has a tooltip that was set from the value or not")]
        public bool ValueToolTip
        {
            get => GetPropertyValue("ValueToolTip", true);

            set => SetPropertyValue("ValueToolTip", value);
        }

		[ExtenderControlProperty, ClientPropertyName("_literalVal"), DefaultValue(true), Description("Indciates whether the control should operate like a literal control or not")]
        public bool LiteralVal
        {
            get => GetPropertyValue("LiteralVal", true);

            set => SetPropertyValue("LiteralVal", value);
        }
    }
}
