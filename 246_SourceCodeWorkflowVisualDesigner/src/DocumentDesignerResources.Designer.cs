namespace SourceCode.Workflow.VisualDesigners {
    
    
    /// <summary>
    ///   A strongly-typed resource class for the document designer's texts, read from
    ///   DocumentDesignerResources.resx.
    /// </summary>
    internal class DocumentDesignerResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.VisualDesigners.DocumentDesignerResources", typeof(DocumentDesignerResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string DisableDesignerTitle {
            get {
                return ResourceManager.GetString("DisableDesignerTitle", resourceCulture);
            }
        }

        internal static string DisableDesignerMessage {
            get {
                return ResourceManager.GetString("DisableDesignerMessage", resourceCulture);
            }
        }

        internal static string DisabledMessage {
            get {
                return ResourceManager.GetString("DisabledMessage", resourceCulture);
            }
        }

        internal static string DocumentDesignerName {
            get {
                return ResourceManager.GetString("DocumentDesignerName", resourceCulture);
            }
        }

        internal static string ExprortToRTFSucceeded {
            get {
                return ResourceManager.GetString("ExprortToRTFSucceeded", resourceCulture);
            }
        }

        internal static string NewTextArea {
            get {
                return ResourceManager.GetString("NewTextArea", resourceCulture);
            }
        }

        internal static string ExportToRtf {
            get {
                return ResourceManager.GetString("ExportToRtf", resourceCulture);
            }
        }

        internal static string ExecutionLayerImage {
            get {
                return ResourceManager.GetString("ExecutionLayerImage", resourceCulture);
            }
        }
    }
}
