namespace SourceCode.Forms.Controls.Web.Properties {
    using System;
    
    
    /// <summary>
    /// The strings of the file and image attachment controls, read from the embedded resource file of the same name. No part holds
    /// their texts, so the file is empty and each lookup gives null.
    /// </summary>
    internal class FileAttachmentResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.FileAttachmentResources", typeof(FileAttachmentResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AttachAFile {
            get { return ResourceManager.GetString("AttachAFile", resourceCulture); }
        }

        internal static string AttachAImage {
            get { return ResourceManager.GetString("AttachAImage", resourceCulture); }
        }

        internal static string FileTypeAlternateText {
            get { return ResourceManager.GetString("FileTypeAlternateText", resourceCulture); }
        }

        internal static string ImageTypeAlternateText {
            get { return ResourceManager.GetString("ImageTypeAlternateText", resourceCulture); }
        }

        internal static string RemoveFile {
            get { return ResourceManager.GetString("RemoveFile", resourceCulture); }
        }

        internal static string RemoveImage {
            get { return ResourceManager.GetString("RemoveImage", resourceCulture); }
        }
    }
}
