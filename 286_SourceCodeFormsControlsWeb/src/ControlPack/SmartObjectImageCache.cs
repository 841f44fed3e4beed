// REV: 4.0.0.0

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Pairs the image request metadata with a single image item.
    /// </summary>
    public class SmartObjectImageCache
    {
        public SmartObjectImageRequestMetaData MetaData
        {
            get;
            set;
        }

        public SmartObjectImageItem Item
        {
            get;
            set;
        }
    }
}
