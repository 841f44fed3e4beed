namespace SourceCode.Forms.Controls.Web.Properties {
    using System;
    
    
    /// <summary>
    /// The strings of the hyperlink control and its configuration, read from the embedded resource file of the same name. No part holds
    /// their texts, so the file is empty and each lookup gives null.
    /// </summary>
    internal class HyperlinkResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.HyperlinkResources", typeof(HyperlinkResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ConfigureHyperlinkHeader {
            get { return ResourceManager.GetString("ConfigureHyperlinkHeader", resourceCulture); }
        }

        internal static string DeleteTooltip {
            get { return ResourceManager.GetString("DeleteTooltip", resourceCulture); }
        }

        internal static string DisplayLabel {
            get { return ResourceManager.GetString("DisplayLabel", resourceCulture); }
        }

        internal static string EditTooltip {
            get { return ResourceManager.GetString("EditTooltip", resourceCulture); }
        }

        internal static string SpecifyHyperlinkText {
            get { return ResourceManager.GetString("SpecifyHyperlinkText", resourceCulture); }
        }

        internal static string SpecifyHyperlinkUrl {
            get { return ResourceManager.GetString("SpecifyHyperlinkUrl", resourceCulture); }
        }

        internal static string UrlLabel {
            get { return ResourceManager.GetString("UrlLabel", resourceCulture); }
        }

        internal static string ValidationMessageEmptyUrl {
            get { return ResourceManager.GetString("ValidationMessageEmptyUrl", resourceCulture); }
        }

        internal static string ValidationMessageInvalidUrl {
            get { return ResourceManager.GetString("ValidationMessageInvalidUrl", resourceCulture); }
        }
    }
}
