/*
 * Declares the server-side settings of a file-upload behaviour attached to a Panel. Each property
 * reads through GetPropertyValue under a key equal to its own name, falling back to a literal
 * default, and writes through SetPropertyValue under that same key. The ClientScriptResource
 * attribute pairs the client type name FilePostBackBehaviour with the AttachmentBehaviour.js
 * resource. Each property carries a ClientPropertyName such as _maxFileSize, its name on the
 * client side. ImagePostBackExtender derives from this class and reuses all of these properties.
 */
namespace SourceCode.Forms.Controls.Web
{
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using SourceCode.Forms.Controls.Web.Shared;
    using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
    using SourceCode.Forms.Web.Controls.Input;

    /// <summary>
    /// Only Panel controls are accepted as the target. The script resource named here is shared
    /// with ImagePostBackExtender, which registers a different client type from the same file.
    /// </summary>
    [TargetControlType(typeof(Panel))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.FilePostBackBehaviour", "SourceCode.Forms.Controls.Web.AttachmentPostBack.JS.AttachmentBehaviour.js")]
    public class FilePostBackExtender : ExtenderControlBase
    {
        /// <summary>
        /// Falls back to true when nothing has been stored. IsParentVisible below uses its own key,
        /// so the control's own visibility and its parent's are kept as two separate flags.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_isVisible")]
        [DefaultValue(true)]
        public bool IsVisible
        {
            get { return GetPropertyValue("IsVisible", true); }
            set { SetPropertyValue("IsVisible", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_isParentVisible")]
        [DefaultValue(true), Description("Indicates whether the control's parent is visible or not")]
        public bool IsParentVisible
        {
            get { return GetPropertyValue("IsParentVisible", true); }
            set { SetPropertyValue("IsParentVisible", value); }
        }
        /// <summary>
        /// The only virtual property here, so a derived extender can override it. The value is kept
        /// as text such as "100%" rather than as a number, so a unit travels with it.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_width")]
        [DefaultValue("100%")]
        public virtual string Width
        {
            get { return GetPropertyValue("Width", "100%"); }
            set { SetPropertyValue("Width", value); }
        }

        /// <summary>
        /// Falls back to false here, while HyperlinkExtender's IsReadOnly falls back to true; the
        /// two extenders keep these settings separately.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_isReadOnly")]
        [DefaultValue(false)]
        public bool IsReadOnly
        {
            get { return GetPropertyValue("IsReadOnly", false); }
            set { SetPropertyValue("IsReadOnly", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_isParentReadOnly")]
        [DefaultValue(false)]
        public bool IsParentReadOnly
        {
            get { return GetPropertyValue("IsParentReadOnly", false); }
            set { SetPropertyValue("IsParentReadOnly", value); }
        }

        /// <summary>
        /// IsEnabled and IsParentEnabled both fall back to true, so an extender with neither one
        /// set reports enabled on both counts.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_isEnabled")]
        [DefaultValue(true), Description("Indicates whether the control is visible or not")]
        public bool IsEnabled
        {
            get { return GetPropertyValue("IsEnabled", true); }
            set { SetPropertyValue("IsEnabled", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_isParentEnabled")]
        [DefaultValue(true), Description("Indicates whether the control is visible or not")]
        public bool IsParentEnabled
        {
            get { return GetPropertyValue("IsParentEnabled", true); }
            set { SetPropertyValue("IsParentEnabled", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_isBorderless")]
        [DefaultValue(false)]
        public bool IsBorderless
        {
            get { return GetPropertyValue("IsBorderless", false); }
            set { SetPropertyValue("IsBorderless", value); }
        }
        [ExtenderControlProperty, ClientPropertyName("_showInformation")]
        [DefaultValue(true)]
        public bool ShowInformation
        {
            get { return GetPropertyValue("ShowInformation", true); }
            set { SetPropertyValue("ShowInformation", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_toolTip")]
        [DefaultValue("")]
        public string Tooltip
        {
            get { return GetPropertyValue("Tooltip", ""); }
            set { SetPropertyValue("Tooltip", value); }
        }

        /// <summary>
        /// An int falling back to 0, while MaxSize further down holds a size as text. The two use
        /// different keys and carry separate client names, _maxFileSize and _maxSize.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_maxFileSize")]
        [DefaultValue(0)]
        public int MaxFileSize
        {
            get { return GetPropertyValue("MaxFileSize", 0); }
            set { SetPropertyValue("MaxFileSize", value); }
        }
        
        /// <summary>
        /// Falls back to 250, which the description gives in milliseconds. A stored value is
        /// returned as it is, with no range check here.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_uploadPollInterval")]
        [DefaultValue(250), Description("When using Ajax to poll the progress of an uploading file, the value of the polling interval in miliseconds")]
        public int UploadPollInterval
        {
            get { return GetPropertyValue("UploadPollInterval", 250); }
            set { SetPropertyValue("UploadPollInterval", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_thumbnailSize")]
        [DefaultValue("small")]
        public string ThumbnailSize
        {
            get { return GetPropertyValue("ThumbnailSize", "small"); }
            set { SetPropertyValue("ThumbnailSize", value); }
        }

        /// <summary>
        /// The (short)0 fallback keeps the default the same type as the short property, so the
        /// getter's result needs no conversion.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_tabIndex")]
        [DefaultValue(0), Description("The tab index of the control.")]
        public short TabIndex
        {
            get { return GetPropertyValue("TabIndex", (short)0); }
            set { SetPropertyValue("TabIndex", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_maxSize")]
        [DefaultValue(""), Description("The restricted file size.")]
        public string MaxSize
        {
            get { return GetPropertyValue("MaxSize", ""); }
            set { SetPropertyValue("MaxSize", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_allowedTypes")]
        [DefaultValue(""), Description("The restricted file extensions to force restriction on.")]
        public string AllowedTypes
        {
            get { return GetPropertyValue("AllowedTypes", ""); }
            set { SetPropertyValue("AllowedTypes", value); }
        }

        /// <summary>
        /// Unlike the properties around it, this one has no DefaultValue attribute, but its getter
        /// still falls back to an empty string when nothing is stored.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_restrictedFileExtensionsValidator")]
        [Description("The restricted file extension list validator.")]
        public string RestrictedFileExtensionsValidator
        {
            get { return GetPropertyValue("RestrictedFileExtensionsValidator", ""); }
            set { SetPropertyValue("RestrictedFileExtensionsValidator", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_errorState")]
        [DefaultValue(""), Description("The error state message to show.")]
        public string ErrorState
        {
            get { return GetPropertyValue("ErrorState", ""); }
            set { SetPropertyValue("ErrorState", value); }
        }

        /// <summary>
        /// BlackList and AllowedTypes are independent string keys, and nothing in this class
        /// combines them or checks one against the other.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_blackList")]
        [DefaultValue(""), Description("The restricted extension list.")]
        public string BlackList
        {
            get { return GetPropertyValue("BlackList", ""); }
            set { SetPropertyValue("BlackList", value); }
        }

        /// <summary>
        /// Holds the accept filter text for the file input, going by its description; it is stored
        /// as given, with no parsing here.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_fileInputAccepts")]
        [DefaultValue(""), Description("The accepts mimetype property used by the File API filter.")]
        public string FileInputAccepts
        {
            get { return GetPropertyValue("FileInputAccepts", ""); }
            set { SetPropertyValue("FileInputAccepts", value); }
        }
    }
}
