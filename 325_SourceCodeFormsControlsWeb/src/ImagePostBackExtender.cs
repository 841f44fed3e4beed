/*
 * Extends the file-upload extender for images. It inherits every FilePostBackExtender setting,
 * registers the ImagePostBackBehaviour client type from the same AttachmentBehaviour.js resource,
 * and adds a wrapper width and a custom thumbnail size.
 */
namespace SourceCode.Forms.Controls.Web
{
    using System.ComponentModel;
    using System.Web.UI.WebControls;
    using SourceCode.Forms.Controls.Web.Shared;

    [TargetControlType(typeof(Panel))]
    [ClientScriptResource("SourceCode.Forms.Controls.Web.ImagePostBackBehaviour", "SourceCode.Forms.Controls.Web.AttachmentPostBack.JS.AttachmentBehaviour.js")]
    public class ImagePostBackExtender : FilePostBackExtender
    {
        /// <summary>
        /// Kept as text, and the getter falls back to an empty string.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_wrapperWidth")]
        [DefaultValue(0)]
        public string WrapperWidth
        {
            get { return GetPropertyValue("WrapperWidth", ""); }
            set { SetPropertyValue("WrapperWidth", value); }
        }
         
        /// <summary>
        /// Thumbnail width and height are separate int keys, and each falls back to 0 when unset.
        /// </summary>
        [ExtenderControlProperty, ClientPropertyName("_customThumbnailWidth")]
        [DefaultValue("0")]
        public int CustomThumbnailWidth
        {
            get { return GetPropertyValue("CustomThumbnailWidth", 0); }
            set { SetPropertyValue("CustomThumbnailWidth", value); }
        }

        [ExtenderControlProperty, ClientPropertyName("_customThumbnailHeight")]
        [DefaultValue("0")]
        public int CustomThumbnailHeight
        {
            get { return GetPropertyValue("CustomThumbnailHeight", 0); }
            set { SetPropertyValue("CustomThumbnailHeight", value); }
        }
    }
}
