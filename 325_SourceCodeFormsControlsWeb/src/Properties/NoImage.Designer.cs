namespace SourceCode.Forms.Controls.Web.Properties {
    using System;
    
    
    /// <summary>
    /// The picture control's default image, shown when no image is set: a plain grey 46 pixel square, embedded as
    /// NoImage.png.
    /// </summary>
    internal class NoImage {
        
        internal static global::System.Drawing.Bitmap _46pxNoImage {
            get {
                using (var stream = typeof(NoImage).Assembly.GetManifestResourceStream("SourceCode.Forms.Controls.Web.Properties.NoImage.png")) {
                    return new global::System.Drawing.Bitmap(stream);
                }
            }
        }
    }
}
