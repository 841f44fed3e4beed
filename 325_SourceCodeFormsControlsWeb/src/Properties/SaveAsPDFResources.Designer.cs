namespace SourceCode.Forms.Controls.Web.Properties {
    using System;
    
    
    /// <summary>
    /// The strings of the save-as-PDF control, read from the embedded resource file of the same name. No part holds
    /// their texts, so the file is empty and each lookup gives null.
    /// </summary>
    internal class SaveAsPDFResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.SaveAsPDFResources", typeof(SaveAsPDFResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string PDFExceptionText {
            get { return ResourceManager.GetString("PDFExceptionText", resourceCulture); }
        }

        internal static string ffAssociationMethodText {
            get { return ResourceManager.GetString("ffAssociationMethodText", resourceCulture); }
        }

        internal static string ffAssociationSOText {
            get { return ResourceManager.GetString("ffAssociationSOText", resourceCulture); }
        }

        internal static string ffFilePropertyText {
            get { return ResourceManager.GetString("ffFilePropertyText", resourceCulture); }
        }

        internal static string ffValuePropertyPropertyText {
            get { return ResourceManager.GetString("ffValuePropertyPropertyText", resourceCulture); }
        }
    }
}
