namespace SourceCode.Azure.ActiveDirectory.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Azure.ActiveDirectory.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string error_GraphPropertyNull {
            get { return ResourceManager.GetString("error_GraphPropertyNull", resourceCulture); }
        }

        internal static string error_GroupNotFound {
            get { return ResourceManager.GetString("error_GroupNotFound", resourceCulture); }
        }

        internal static string error_InvalidAADObjectID {
            get { return ResourceManager.GetString("error_InvalidAADObjectID", resourceCulture); }
        }
    }
}
