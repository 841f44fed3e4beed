namespace SourceCode.Security.ADManager.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Security.ADManager.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ResolveContainer {
            get { return ResourceManager.GetString("ResolveContainer", resourceCulture); }
        }

        internal static string ResolvingNestedGroup {
            get { return ResourceManager.GetString("ResolvingNestedGroup", resourceCulture); }
        }

        internal static string TranslatingNameToDN {
            get { return ResourceManager.GetString("TranslatingNameToDN", resourceCulture); }
        }

        internal static string TranslatedNameToDN {
            get { return ResourceManager.GetString("TranslatedNameToDN", resourceCulture); }
        }

        internal static string TranslatedDNToName {
            get { return ResourceManager.GetString("TranslatedDNToName", resourceCulture); }
        }

        internal static string TranslatedForeignMemberOfDNToName {
            get { return ResourceManager.GetString("TranslatedForeignMemberOfDNToName", resourceCulture); }
        }

        internal static string TranslatedForeignMemberDNToName {
            get { return ResourceManager.GetString("TranslatedForeignMemberDNToName", resourceCulture); }
        }

        internal static string NoDomainForDN {
            get { return ResourceManager.GetString("NoDomainForDN", resourceCulture); }
        }

        internal static string TranslatingDNToNameWithLDAP {
            get { return ResourceManager.GetString("TranslatingDNToNameWithLDAP", resourceCulture); }
        }

        internal static string TranslatedDNToNameWithLDAP {
            get { return ResourceManager.GetString("TranslatedDNToNameWithLDAP", resourceCulture); }
        }

        internal static string NameNotSAMCompatible {
            get { return ResourceManager.GetString("NameNotSAMCompatible", resourceCulture); }
        }
    }
}
