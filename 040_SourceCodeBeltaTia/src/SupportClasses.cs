using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Microsoft.AspNet.SignalR.Hubs;
using SourceCode.Authorization.Client;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.BeltaTia
{
    /// <summary>
    /// Provides configuration settings.
    /// </summary>
    public class ConfigurationSettings
    {
        /// <summary>
        /// Initializes new instance of the ConfigurationSettings class.
        /// </summary>
        public ConfigurationSettings()
        { }

        /// <summary>
        /// Provides the AppSettings for the host server.
        /// </summary>
        public class AppSettings
        {
            /// <summary>
            /// The content must be a list of comma-delimited AD user IDs.
            /// </summary>
            public const string KprxLoading = "KprxLoading";

            /// <summary>
            /// The setting that controls whether WCF-based APIs include internal exception details in API responses.
            /// </summary>
            public const string IncludeExceptionDetails = "IncludeExceptionDetails";

            /// <summary>
            /// The setting that holds the assembly file version.
            /// </summary>
            public const string AssemblyFileVersion = "AssemblyFileVersion";

            /// <summary>
            /// The number of objects fetched from the DB in one call.
            /// </summary>
            public const string CollabFetchObjectLimit = "Collab.FetchObjectLimit";

            /// <summary>
            /// The CommandTimeout (in seconds) used when executing SQL commands.
            /// </summary>
            public const string CollabDACCommandTimeout = "Collab.DAC.CommandTimeout";

            /// <summary>
            /// Clean up process history setting.
            /// </summary>
            public const string CleanupProcessHistory = "CleanupProcessHistory";
        }
    }

    /// <summary>
    /// Represents Utilities class.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Represents IsInDebugMode constant.
        /// </summary>
        public const string IsInDebugMode = "false";

        /// <summary>
        /// Returns configuration app settings as Boolean for provided config setting name.
        /// </summary>
        /// <param name="name">Indicates the config setting name.</param>
        /// <returns>Value of config setting.</returns>
        public static bool GetConfigurationAppSettingAsBoolean(string name)
        {
            bool value = false;
            if (ConfigurationManager.AppSettings.AllKeys.Contains(name))
            {
                string strValue = ConfigurationManager.AppSettings[name];
                // An unparseable value yields false, as does a missing key.
                bool.TryParse(strValue, out value);
                return value;
            }
            return value;
        }

        /// <summary>
        /// Returns configuration app settings as Integer for provided config setting name.
        /// </summary>
        /// <param name="name">Indicates the config setting name.</param>
        /// <returns>Value of config setting.</returns>
        public static int GetConfigurationAppSettingAsInt(string name)
        {
            int value = 0;
            if (ConfigurationManager.AppSettings.AllKeys.Contains(name))
            {
                string strValue = ConfigurationManager.AppSettings[name];
                // An unparseable value yields 0, as does a missing key.
                int.TryParse(strValue, out value);
                return value;
            }
            return value;
        }

        /// <summary>
        /// Returns configuration app settings for provided config setting name.
        /// </summary>
        /// <param name="name">Indicates the config setting name.</param>
        /// <returns>Value of config setting.</returns>
        public static string GetConfigurationAppSettingAsString(string name)
        {
            string content = string.Empty;
            if (ConfigurationManager.AppSettings.AllKeys.Contains(name))
            {
                // A key present with no value returns that value rather than an empty string.
                content = ConfigurationManager.AppSettings[name];
            }

            return content;
        }

        /// <summary>
        /// Parses a JSON object, as the designer client does.
        /// </summary>
        public static Newtonsoft.Json.Linq.JObject ParseJSON(string json)
        {
            return SourceCode.Designer.Client.BeltaTiaManagementClient.ParseJSON(json);
        }

        /// <summary>
        /// Gets the current user.
        /// Defaults to HttpContext.Current if no context is provided.
        /// </summary>
        /// <param name="context">The context for which to get the user.</param>
        /// <returns>Fully qualified user name of context user OR the current user logged in.</returns>
        public static string GetContextUser(object context = null)
        {
            // SignalR calls have no HttpContext, so the hub's user is used.
            if (context is HubCallerContext)
            {
                return ((HubCallerContext)context).User.Identity.Name;
            }

            if (context is System.Web.HttpContextBase)
            {
                return ConnectionClass.GetUser((System.Web.HttpContextBase)context, false);
            }

            return ConnectionClass.GetCurrentUser();
        }

        /// <summary>
        /// Gets the display name for the user.
        /// Defaults to the current user if not user name is provided.
        /// </summary>
        /// <param name="userFqn">User in the format Domain\UserName to get the display name for.</param>
        /// <returns>The display name for the user.</returns>
        public static string GetUserDisplayName(string userFqn = "")
        {
            if (string.IsNullOrEmpty(userFqn))
            {
                userFqn = GetContextUser(null);
            }

            return ConnectionClass.GetUserDisplayName(userFqn);
        }

        /// <summary>
        /// Gets a dictionary containing the user properties for the user.
        /// </summary>
        /// <param name="userFqn">User in the format Domain\UserName to get the display name for.</param>
        /// <returns>A dictionary containing user properties for the user.</returns>
        public static Dictionary<string, object> GetUserProperties(string userFqn = "")
        {
            if (string.IsNullOrEmpty(userFqn))
            {
                userFqn = GetContextUser(null);
            }

            return ConnectionClass.GetUserProperties(userFqn);
        }

        /// <summary>
        /// Determines if the logged in user has been granted rights to access the designer site.
        /// </summary>
        /// <param name="username">User to check whether they have appropriate rights.</param>
        /// <returns>Flag to indicate whether or not the user has been granted rights to access the designer site.</returns>
        public static bool UserHasDesignerRights(
            string username)
        {
            AuthorizationClient client = ConnectionClass.GetBaseApi<AuthorizationClient>();

            bool userHasRights = false;

            IAuthorizationClass designerSiteClass = client.GetClass("Designer Site");
            if (designerSiteClass != null)
            {
                // The last argument is a permission bit mask checked against the "Designer Site"
                // class; if that class is not found the user is denied.
                userHasRights = client.IsAuthorizedForObject(username, IdentityType.User, designerSiteClass.ID, 33554432L);
            }

            return userHasRights;
        }

        /// <summary>
        /// Gets the string to pass to the cachetk query string in order to request practically live version of a resource while avoiding cache.
        /// </summary>
        public static string CacheTk
        {
            get
            {
                return "true";
            }
        }

        /// <summary>
        /// App version
        /// </summary>
        public static string AppVersion
        {
            get
            {
                return ConfigurationManager.AppSettings["appVersion"];
            }
        }

        /// <summary>
        /// Url for help page
        /// </summary>
        public static string HelpLink
        {
            get
            {
                return ConfigurationManager.AppSettings["HelpLink"];
            }
        }

        private static string assemblyFileVersion = "";

        /// <summary>
        /// Returns the cached big number assembly version of this file
        /// </summary>
        public static string AssemblyFileVersion
        {
            get
            {
                // Unsynchronized lazy cache; concurrent first calls may each read the file but
                // store the same value.
                if (string.IsNullOrEmpty(assemblyFileVersion))
                {
                    Assembly assemblyInfo = Assembly.GetExecutingAssembly();
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(assemblyInfo.Location);
                    assemblyFileVersion = versionInfo.FileVersion;
                }

                return assemblyFileVersion;
            }
        }

        /// <summary>
        /// Returns whether or not to cache templates.
        /// </summary>
        public static bool EnableTemplateCaching
        {
            get
            {
                // Throws when the setting is missing or not a boolean.
                return bool.Parse(ConfigurationManager.AppSettings["TemplateCaching"]);
            }
        }

        /// <summary>
        /// Returns the supported language/culture cultures from the config.
        /// </summary>
        public static string SupportedCultures
        {
            get
            {
                string cultures = ConfigurationManager.AppSettings["SupportedCultures"];
                if (string.IsNullOrEmpty(cultures))
                {
                    return "en-US";
                }

                return cultures;
            }
        }

        /// <summary>
        /// Ensures the thread identity is set to the current process user.
        /// </summary>
        /// <param name="principal">Principal to apply to the Thread.CurrentPrincipal.</param>
        /// <returns>Old principal that was set on the thread if a new principal was provided.</returns>
        public static IPrincipal EnsureThreadIdentity(IPrincipal principal = null)
        {
            if (principal == null)
            {
                // Check that the thread identity is set to the current windows security context and if it isn't set it appropriately.
                if (System.Web.HttpContext.Current != null)
                {
                    // Only swaps the principal when the request user's name differs from the
                    // thread's, compared without case.
                    if (System.Web.HttpContext.Current.User != null && System.Web.HttpContext.Current.User.Identity != null && !System.Web.HttpContext.Current.User.Identity.Name.Equals(Thread.CurrentPrincipal.Identity.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        principal = Thread.CurrentPrincipal;
                        if (System.Web.HttpContext.Current.User.Identity is System.Security.Claims.ClaimsIdentity)
                        {
                            Thread.CurrentPrincipal = new System.Security.Claims.ClaimsPrincipal(System.Web.HttpContext.Current.User.Identity);
                        }
                        else if (System.Web.HttpContext.Current.User.Identity is System.Security.Principal.WindowsIdentity)
                        {
                            Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Web.HttpContext.Current.User.Identity as System.Security.Principal.WindowsIdentity);
                        }
                        // The previous principal is returned so the caller can restore it by
                        // passing it back in.
                        return principal;
                    }
                }
            }
            else
            {
                // Always true in this branch.
                if (principal != null)
                {
                    Thread.CurrentPrincipal = principal;
                }
            }

            return null;
        }
    }
}
