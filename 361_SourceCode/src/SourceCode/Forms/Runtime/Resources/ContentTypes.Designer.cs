namespace SourceCode.Forms.Runtime.Resources {
    /// <summary>
    ///   The MIME types of file extensions (keys as FileUtility.GetContentTypeForFileExtension makes them),
    ///   which the file handler answers downloads with.
    /// </summary>
    internal class ContentTypes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal ContentTypes() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Runtime.Resources.ContentTypes", typeof(ContentTypes).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
