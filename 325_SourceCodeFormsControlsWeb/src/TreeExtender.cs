/*
 * Configures a client-side tree behavior that attaches to a TextArea. The class attributes
 * register the behavior's script and limit the target to that control type. Each property stores
 * its value in the base class's property bag under a string key. Properties marked with
 * ExtenderControlPropertyAttribute are handed to the client behavior. Those that also have
 * ClientPropertyName reach the script object under the given underscore-prefixed field name, so
 * server-side settings appear there as fields.
 */
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls.Input;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.Design;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Behavior for Tree control
    /// </summary>
    [ClientScriptResource("SourceCode.Forms.Controls.Web.TreeBehavior", "SourceCode.Forms.Controls.Web.Tree.JS.TreeBehavior.js")]
    [TargetControlType(typeof(TextArea))]
    public class TreeExtender : ExtenderControlBase
    {
        #region Properties

        /// <summary>
        /// CallbackID, StartNodes and RootSO have no ClientPropertyName, so they reach the client
        /// under their default property names. Each getter returns an empty string when nothing has
        /// been stored.
        /// </summary>
        [DefaultValue("")]
        [ExtenderControlPropertyAttribute()]
        public String CallbackID
        {
            get { return GetPropertyValue("CallbackID", String.Empty); }
            set { SetPropertyValue("CallbackID", value); }
        }

        [DefaultValue("")]
        [ExtenderControlPropertyAttribute()]
        public String StartNodes
        {
            get { return GetPropertyValue("StartNodes", String.Empty); }
            set { SetPropertyValue("StartNodes", value); }
        }

        [DefaultValue("")]
        [ExtenderControlPropertyAttribute()]
        public String RootSO
        {
            get { return GetPropertyValue("RootSO", String.Empty); }
            set { SetPropertyValue("RootSO", value); }
        }

        /// <summary>
        /// The string key passed to GetPropertyValue must equal the one passed to SetPropertyValue,
        /// or a value that was set would never be read back.
        /// </summary>
        [DefaultValue("")]
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_displayTemplate")]
        public String DisplayTemplate
        {
            get { return GetPropertyValue("DisplayTemplate", String.Empty); }
            set { SetPropertyValue("DisplayTemplate", value); }
        }

        [DefaultValue("")]
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_valueProperty")]
        public String ValueProperty
        {
            get { return GetPropertyValue("ValueProperty", String.Empty); }
            set { SetPropertyValue("ValueProperty", value); }
        }

        [DefaultValue("")]
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_width")]
        public String Width
        {
            // Width is stored under the lowercase key "width", not under its property name, so any
            // other code that reads this entry must use that key. When nothing is stored, the
            // getter returns "100%".
            get { return GetPropertyValue("width", "100%"); }
            set { SetPropertyValue("width", value); }
        }

        [DefaultValue(100)]
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_height")]
        public String Height
        {
            // Height uses the lowercase key "height" in the same way, and returns "100px" when
            // nothing is stored.
            get { return GetPropertyValue("height", "100px"); }
            set { SetPropertyValue("height", value); }
        }

        [DefaultValue(true)]
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_isVisible")]
        public bool IsVisible
        {
            // IsVisible and the enabled, parent and borderless flags below each fall back to true
            // when unset. Each one is sent to the client as true unless the server explicitly sets
            // it to false.
            get { return GetPropertyValue("IsVisible", true); }
            set { SetPropertyValue("IsVisible", value); }
        }

        /// <summary>
        ///  Gets or sets the enabled.
        /// </summary>
        /// <value>The enabled.</value>		
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_isEnabled"),
        DefaultValue(true),
        Description("Indicates whether the control is enabled or not")]        
        public bool IsEnabled
        {
            get { return GetPropertyValue("IsEnabled", true); }
            set { SetPropertyValue("IsEnabled", value); }
        }

        /// <summary>
        ///  Gets or sets if the parent is enabled.
        /// </summary>
        /// <value>The enabled.</value>		
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_isParentEnabled"),
        DefaultValue(true),
        Description("Indicates whether the parent control is enabled or not")]        
        public bool IsParentEnabled
        {
            // IsParentEnabled is kept apart from IsEnabled, so the client receives the control's
            // own state and its parent's state as two separate values.
            get { return GetPropertyValue("IsParentEnabled", true); }
            set { SetPropertyValue("IsParentEnabled", value); }
        }

        /// <summary>
        ///  Gets or sets control's parent visibility state.
        /// </summary>
        /// <value>The parent visibility state.</value>		
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_isParentVisible"),
        DefaultValue(true),
        Description("Indicates whether the control's parent is visible or not")]        
        public bool IsParentVisible
        {
            get { return GetPropertyValue("IsParentVisible", true); }
            set { SetPropertyValue("IsParentVisible", value); }
        }

        /// <summary>
        ///  Gets or sets the borderless.
        /// </summary>
        /// <value>The borderless.</value>		
        [ExtenderControlPropertyAttribute,
        ClientPropertyName("_isBorderless"),
        DefaultValue(true),
        Description("Indicates whether the control is borderless or not")]        
        public bool IsBorderless
        {
            get { return GetPropertyValue("IsBorderless", true); }
            set { SetPropertyValue("IsBorderless", value); }
        }

		/// <summary>
		/// WaterMarkText reaches the client as _waterMarkText, and its getter returns an empty
		/// string when nothing is stored.
		/// </summary>
		[DefaultValue("")]
		[ExtenderControlPropertyAttribute,
		ClientPropertyName("_waterMarkText")]
		public String WaterMarkText
		{
			get { return GetPropertyValue("WaterMarkText", String.Empty); }
			set { SetPropertyValue("WaterMarkText", value); }
		}
		#endregion
	}
}
