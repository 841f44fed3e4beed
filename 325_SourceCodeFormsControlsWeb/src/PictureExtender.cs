using System.ComponentModel;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web
{
	/// <summary>
	/// Extender for the Picture control
	/// </summary>
	[ClientScriptResource("SourceCode.Forms.Controls.Web.PictureBehavior", "SourceCode.Forms.Controls.Web.Picture.JS.PictureBehavior.js")]
	[TargetControlType(typeof(ImageInternal))]
	public class PictureExtender : ExtenderControlBase
	{
		/// <summary>
		/// Gets or sets a value indicating whether the control is visible
		/// </summary>
		[DefaultValue(true)]
		[ExtenderControlProperty]
		[ClientPropertyName("_isVisible")]
		public bool IsVisible
		{
			get
			{
				// Every property in this extender uses the same key string in its getter and
				// setter; renaming only one side would lose the stored value.
				return this.GetPropertyValue<bool>("IsVisible", true);
			}

			set
			{
				this.SetPropertyValue<bool>("IsVisible", value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control's parent is visible or not
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_isParentVisible")]
		[DefaultValue(true)]
		[Description("Indicates whether the control's parent is visible or not")]
		public bool IsParentVisible
		{
			get
			{
				return this.GetPropertyValue<bool>("IsParentVisible", true);
			}

			set
			{
				this.SetPropertyValue<bool>("IsParentVisible", value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control is enabled or not
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_isEnabled")]
		[DefaultValue(true)]
		[Description("Indicates whether the control is visible or not")]
		public bool IsEnabled
		{
			get
			{
				// The Description attribute above mentions visibility, but this value is the
				// enabled state.
				return this.GetPropertyValue<bool>("IsEnabled", true);
			}

			set
			{
				this.SetPropertyValue<bool>("IsEnabled", value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control's parent is enabled or not
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_isParentEnabled")]
		[DefaultValue(true)]
		[Description("Indicates whether the control is visible or not")]
		public bool IsParentEnabled
		{
			get
			{
				// The Description attribute above mentions visibility, but this value is the
				// parent's enabled state.
				return this.GetPropertyValue<bool>("IsParentEnabled", true);
			}

			set
			{
				this.SetPropertyValue<bool>("IsParentEnabled", value);
			}
		}

		/// <summary>
		/// Gets or sets the Width property
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_width")]
		[DefaultValue("46px")]
		public string Width
		{
			get
			{
				// Width and Height both fall back to "46px", matching their DefaultValue
				// attributes.
				return this.GetPropertyValue<string>("Width", "46px");
			}

			set
			{
				this.SetPropertyValue<string>("Width", value);
			}
		}

		/// <summary>
		/// Gets or sets the Height property
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_height")]
		[DefaultValue("46px")]
		public string Height
		{
			get
			{
				return this.GetPropertyValue<string>("Height", "46px");
			}

			set
			{
				this.SetPropertyValue<string>("Height", value);
			}
		}

		/// <summary>
		/// Gets or sets the TabIndex
		/// </summary>
		[ExtenderControlProperty]
		[ClientPropertyName("_tabIndex")]
		[DefaultValue(0)]
		public short TabIndex
		{
			get
			{
				// Zero is the fallback used when no tab index has been set.
				return this.GetPropertyValue<short>("TabIndex", 0);
			}

			set
			{
				this.SetPropertyValue<short>("TabIndex", value);
			}
		}
	}
}
