namespace SourceCode.Security.Providers.AzureActiveDirectory.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("SourceCode.Security.Providers.AzureActiveDirectory.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string error_AuthInitElementNotFound {
            get { return ResourceManager.GetString("error_AuthInitElementNotFound", resourceCulture); }
        }

        internal static string error_ClientIDElementNotFound {
            get { return ResourceManager.GetString("error_ClientIDElementNotFound", resourceCulture); }
        }

        internal static string error_MissingRoleDescriptor {
            get { return ResourceManager.GetString("error_MissingRoleDescriptor", resourceCulture); }
        }

        internal static string error_OAuthResourceAudienceElmentNotFound {
            get { return ResourceManager.GetString("error_OAuthResourceAudienceElmentNotFound", resourceCulture); }
        }

        internal static string error_OAuthResourceIdElementNotFound {
            get { return ResourceManager.GetString("error_OAuthResourceIdElementNotFound", resourceCulture); }
        }

        internal static string error_OAuthResourceNull {
            get { return ResourceManager.GetString("error_OAuthResourceNull", resourceCulture); }
        }

        internal static string error_RoleInitElementNotFound {
            get { return ResourceManager.GetString("error_RoleInitElementNotFound", resourceCulture); }
        }

        internal static string error_UserNotFoundInAzureADTenant {
            get { return ResourceManager.GetString("error_UserNotFoundInAzureADTenant", resourceCulture); }
        }

        internal static string warning_PasswordEmpty {
            get { return ResourceManager.GetString("warning_PasswordEmpty", resourceCulture); }
        }

        internal static string warning_TokenIsEmpty {
            get { return ResourceManager.GetString("warning_TokenIsEmpty", resourceCulture); }
        }

        internal static string warning_UsernameEmpty {
            get { return ResourceManager.GetString("warning_UsernameEmpty", resourceCulture); }
        }
    }
}
