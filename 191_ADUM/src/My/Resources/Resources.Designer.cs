namespace ADUM.My.Resources {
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
                    resourceMan = new global::System.Resources.ResourceManager("ADUM.My.Resources.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string InitUserResolving {
            get { return ResourceManager.GetString("InitUserResolving", resourceCulture); }
        }

        internal static string NameTranslated {
            get { return ResourceManager.GetString("NameTranslated", resourceCulture); }
        }

        internal static string UserFound {
            get { return ResourceManager.GetString("UserFound", resourceCulture); }
        }

        internal static string AddGroupToUser {
            get { return ResourceManager.GetString("AddGroupToUser", resourceCulture); }
        }

        internal static string HasMemberOf {
            get { return ResourceManager.GetString("HasMemberOf", resourceCulture); }
        }

        internal static string ResolveNestedGroups {
            get { return ResourceManager.GetString("ResolveNestedGroups", resourceCulture); }
        }

        internal static string NoMemberOf {
            get { return ResourceManager.GetString("NoMemberOf", resourceCulture); }
        }

        internal static string DSNoResults {
            get { return ResourceManager.GetString("DSNoResults", resourceCulture); }
        }

        internal static string GroupFromMemCache {
            get { return ResourceManager.GetString("GroupFromMemCache", resourceCulture); }
        }
    }
}
