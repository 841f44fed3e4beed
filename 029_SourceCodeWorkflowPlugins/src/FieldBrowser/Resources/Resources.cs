namespace SourceCode.Workflow.Plugins.FieldBrowser.Resources {
    /// <summary>
    ///   The strings of this browser, read from Resources.resx beside this file.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Workflow.Plugins.FieldBrowser.Resources.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Refresh.
        /// </summary>
        internal static string actionRefresh {
            get {
                return ResourceManager.GetString("actionRefresh", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Fields.
        /// </summary>
        internal static string labelFieldBrowser {
            get {
                return ResourceManager.GetString("labelFieldBrowser", resourceCulture);
            }
        }
    }
}
