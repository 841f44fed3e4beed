namespace SourceCode.Forms.Controls.Web.Properties {
    using System;
    
    
    /// <summary>
    /// The strings of the list table's pager and totals, read from the embedded resource file of the same name. No part holds
    /// their texts, so the file is empty and each lookup gives null.
    /// </summary>
    internal class ListTableResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.Properties.ListTableResources", typeof(ListTableResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string AverageHead {
            get { return ResourceManager.GetString("AverageHead", resourceCulture); }
        }

        internal static string CountHead {
            get { return ResourceManager.GetString("CountHead", resourceCulture); }
        }

        internal static string MaximumHead {
            get { return ResourceManager.GetString("MaximumHead", resourceCulture); }
        }

        internal static string MinimumHead {
            get { return ResourceManager.GetString("MinimumHead", resourceCulture); }
        }

        internal static string PageOfText {
            get { return ResourceManager.GetString("PageOfText", resourceCulture); }
        }

        internal static string PageText {
            get { return ResourceManager.GetString("PageText", resourceCulture); }
        }

        internal static string ProductHead {
            get { return ResourceManager.GetString("ProductHead", resourceCulture); }
        }

        internal static string SumHead {
            get { return ResourceManager.GetString("SumHead", resourceCulture); }
        }
    }
}
