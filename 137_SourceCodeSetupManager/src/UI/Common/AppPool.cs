#region

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.SetupManager.Common.Diagnostics;
using SourceCode.SetupManager.UI.Controls;

using ManagedPipelineMode = Microsoft.Web.Administration.ManagedPipelineMode;

#endregion

namespace SourceCode.SetupManager.UI.Common
{
    #region AppPool

    /// <summary>
    /// Helpers that validate web server application pool choices and show a message box for each
    /// rejection.
    /// </summary>
    public static class AppPool
    {
        public static bool CheckSpecialCharacters(TextBox txtAppPool, Form ParentForm, string appPool)
        {
            // This is a character alternation: any single listed character in the name triggers
            // the registry check.
            Regex r = new Regex(@"([@|/|$||\\|,|+|=|;|[|]|]|:|<|>|\*|\?|&|"")");
            if (r.IsMatch(txtAppPool.Text))
            {
                // Restricted characters are accepted only when AllowRestrictedChars under the HTTP
                // service parameters is set to something other than "0". A missing key or value
                // throws, and the exception path rejects the name.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\services\HTTP\Parameters");
                try
                {
                    string value = key.GetValue("AllowRestrictedChars").ToString();
                    if (string.IsNullOrEmpty(value) || value == "0")
                    {
                        Global.MsgBox(ParentForm, Global.GetString("SPECIALCHAR_ERROR"), MsgBoxType.Failure);
                        return false;
                    }
                }
                catch (Exception)
                {
                    Global.MsgBox(ParentForm, Global.GetString("SPECIALCHAR_ERROR"), MsgBoxType.Failure);
                    return false;
                }
            }

            // An accepted name is stored in the given config variable and is traced as the pool to
            // be created.
            Config.SetVariable(appPool, txtAppPool.Text);
            SourceCode.Install.Common.Classes.SC_Trace.Write(txtAppPool.Text + " to be created.");
            return true;
        }

        /// <summary>
        /// Populates the application pool dropdown.
        /// </summary>
        /// <param name="cbSites">The combo box of application pools.</param>
        public static void PopulatePools(ComboBox cbSites)
        {
            // The list is rebuilt from scratch, and the first pool becomes the default selection
            // when any exist.
            cbSites.Items.Clear();
            Install.Common.WebFunctions wf = new Install.Common.WebFunctions(Global.bIIS7);
            System.Collections.ArrayList appPools = new System.Collections.ArrayList();
            appPools = wf.GetAppPools();
            for (int i = 0; i < appPools.Count; i++)
            {
                cbSites.Items.Add(appPools[i].ToString());
            }
            // if number of websites > 0, set default to index 0
            if (cbSites.Items.Count > 0)
            {
                cbSites.Text = cbSites.Items[0].ToString();
            }
        }

        /// <summary>
        /// Ensures that the application pool account has a password in the Product.config
        /// </summary>
        /// <param name="useraccountVariable">The useraccount variable.</param>
        /// <param name="passwordVariable">The password variable.</param>
        /// <param name="ParentForm">The parent form.</param>
        /// <param name="Parent">The parent.</param>
        /// <returns></returns>
        public static bool EnsurePassword(string useraccountVariable, string passwordVariable, Form ParentForm, Control Parent)
        {
            if (Config.VariableEmpty(passwordVariable))
            {
                SC_Trace.Write("Password not found, prompting user");
                UserCredentials credentials = SignIn.Show(Parent, "Application pool account password required:", Config.GetVariable(useraccountVariable), true);
                // Both fields empty means the prompt was cancelled, which is the only way this
                // returns false.
                if (string.IsNullOrEmpty(credentials.UserName) && string.IsNullOrEmpty(credentials.Password))
                {
                    return false;
                }
                // An invalid entry shows a message and prompts again recursively. This call
                // returns whatever the inner call returns.
                if (false == credentials.IsValid)
                {
                    MsgBox.Show(ParentForm, Global.GetString("WEBSITE_INVALID_USER"), MsgBoxType.Failure);
                    return EnsurePassword(useraccountVariable, passwordVariable, ParentForm, Parent);
                }
                // The password is stored with the same "PASSWORD" marker that
                // UserLogon.SetPassword expects.
                string sResult = Encryption.Encrypt("PASSWORD" + credentials.Password);
                Config.SetVariable(passwordVariable, sResult);
            }
            else
            {
                // Need to check that the encryption key has not changed.
                try
                {
                    // A stored value that decrypts to nothing, or to the bare marker, is cleared
                    // and the user is prompted again. Substring(8) removes exactly the 8-character
                    // marker.
                    string decrypt = Encryption.Decrypt(Config.GetVariable(passwordVariable));

                    if (decrypt.StartsWith("PASSWORD"))
                    {
                        decrypt = decrypt.Substring(8);
                    }

                    if (string.IsNullOrEmpty(decrypt))
                    {
                        Config.SetVariable(passwordVariable, string.Empty);
                        return EnsurePassword(useraccountVariable, passwordVariable, ParentForm, Parent);
                    }
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    Config.SetVariable(passwordVariable, string.Empty);
                    return EnsurePassword(useraccountVariable, passwordVariable, ParentForm, Parent);
                }
            }
            return true;
        }

        /// <summary>
        /// Checks to see if app pool is valid
        /// </summary>
        /// <param name="sAppPool"></param>
        /// <param name="parentForm"></param>
        /// <returns></returns>
        public static bool ValidAppPool(string sAppPool, Form parentForm)
        {
            // Rejects an empty name and the pool used by the SharePoint admin site, compared
            // case-insensitively. If the admin pool cannot be looked up, the name is accepted.
            if (string.IsNullOrEmpty(sAppPool))
            {
                Global.MsgBox(parentForm, Global.GetString("WEBSITE_SF_APPPOOL_ERROR"), MsgBoxType.Failure);
                return false;
            }
            try
            {
                Install.Common.WebFunctions wf = new Install.Common.WebFunctions();
                string sAdminAppPool = wf.GetAppPoolId(Convert.ToInt32(wf.GetSiteIDfromURL(Install.Common.Classes.SharePoint.GetAdminSite())), "");
                if (sAppPool.Equals(sAdminAppPool, StringComparison.OrdinalIgnoreCase))
                {
                    Global.MsgBox(parentForm, Global.GetString("WEBSITE_ADMINSF_APPPOOL_ERROR"), MsgBoxType.Failure);
                    return false;
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Gets the managed pipe line mode.
        /// </summary>
        /// <param name="appPool">The app pool.</param>
        /// <returns></returns>
        public static ManagedPipelineMode GetPipeLineMode(string appPool)
        {
            Install.Common.WebFunctions wf = new Install.Common.WebFunctions(Install.Common.SC_WindowsFunctions.IsIIS7ManagementToolsInstalled());
            return wf.GetPipeLineMode(appPool);
        }

        public static string GetNetFrameworkVersion(string appPool)
        {
            Install.Common.WebFunctions wf = new Install.Common.WebFunctions(Install.Common.SC_WindowsFunctions.IsIIS7ManagementToolsInstalled());
            return wf.GetAppPoolNetFrameworkVersion(appPool);
        }

        /// <summary>
        /// Determines whether an application Pool's Pipeline mode is set to ClassicMode.
        /// /// </summary>
        /// <param name="site"></param>
        /// <returns></returns>
        public static bool ValidPipeLineMode(String site, Form ParentForm)
        {
            Install.Common.WebFunctions wf = new Install.Common.WebFunctions(Install.Common.SC_WindowsFunctions.IsIIS7ManagementToolsInstalled());
            // Only pools in Classic pipeline mode pass.
            if (false == wf.IsAppPoolPipelineModeClassic(site))
            {
                Global.MsgBox(ParentForm, Global.GetString("APPPOOL_PIPE_ERROR"), MsgBoxType.Failure);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether the application pool runs under a predefined identity.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="ParentForm">The parent form.</param>
        /// <returns></returns>
        public static bool ValidAuthenticationMode(String site, Form ParentForm)
        {
            Install.Common.WebFunctions wf = new Install.Common.WebFunctions(Install.Common.SC_WindowsFunctions.IsIIS7ManagementToolsInstalled());
            // The identity check reads pool settings through the ADSI metabase path of the local
            // web server.
            DirectoryEntry root = new DirectoryEntry("IIS://localhost/w3svc/AppPools");

            if (false == wf.IsAppPoolUserPredefined(site, root))
            {
                Global.MsgBox(ParentForm, Global.GetString("APPPOOL_AUTH_ERROR"), MsgBoxType.Failure);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the virtual directories for app pool.
        /// </summary>
        /// <param name="appPool">The app pool.</param>
        public static IEnumerable<string> GetVirtualDirectoriesForAppPool(string appPool)
        {
            Install.Common.WebFunctions wf = new Install.Common.WebFunctions(Install.Common.SC_WindowsFunctions.IsIIS7ManagementToolsInstalled());
            List<string> vDirs = new List<string>();
            using (ServerManager mgr = new ServerManager())
            {
                foreach (Microsoft.Web.Administration.Site site in mgr.Sites)
                {
                    SC_Trace.Write("Checking site: {0}", site);
                    foreach (Microsoft.Web.Administration.Application application in site.Applications)
                    {
                        // Pool names match case-insensitively. Slashes are trimmed from each path,
                        // so the root application becomes an empty string.
                        if (application.ApplicationPoolName.Equals(appPool, StringComparison.OrdinalIgnoreCase))
                        {
                            vDirs.Add(application.Path.Trim(new[] { '/' }));
                        }
                    }
                }
                SC_Trace.Write("Done adding vdirs, count: {0}", vDirs.Count);
            }
            return vDirs;
        }

        /// <summary>
        /// Checks to see if a virtual directory is associated with the application pool
        /// </summary>
        /// <param name="appPool">Application pool to check</param>
        /// <param name="ignoredVdirs">List of virtual dirs to ignore</param>
        /// <returns>True if a virtual directory not in the ignored list is associated with the app pool, otherwise false.</returns>
        internal static bool VirtualDirectoriesAssociatedWithAppPool(string appPool, List<string> ignoredVdirs)
        {
            foreach (string vdir in GetVirtualDirectoriesForAppPool(appPool))
            {
                // Root applications are never counted. The ignore list check is case-sensitive, so
                // "Web" does not match "web".
                if (string.IsNullOrEmpty(vdir.Trim(new[] { '/' })))
                {
                    SC_Trace.Write("Skipped vdir: {0}", vdir);
                    continue;
                }
                if (ignoredVdirs.Contains(vdir) == false)
                {
                    SC_Trace.Write("Vdir not accepted: {0}", vdir);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts userName to well form using UPN
        /// </summary>
        /// <param name="userName">Given user name</param>
        public static string GetWellFormedDomainUser(string userName)
        {
            if (userName.Split('\\').Length > 1)
            {
                return string.Format("{0}@{1}", userName.Split('\\')[1], userName.Split('\\')[0]);
            }
            else
            {
                return userName;
            }
        }

        /// <summary>
        /// Determines whether the specified user is an administrator or user
        /// </summary>
        /// <param name="userName">The user name to check</param>
        /// <param name="messageForm">The form to use in order to display message box if user is not an administrator</param>
        /// <returns>True if user is an administrator or user, otherwise it returns false</returns>
        public static bool IsUserDomainAdminOrUser(string userName, Form messageForm)
        {
            try
            {
                AppDomain currentDomain = Thread.GetDomain();
                Install.Common.Classes.SC_Trace.Write("AppDomain: {0}", currentDomain.FriendlyName);
                // The app domain's principal policy is set to NoPrincipal before the checks below.
                currentDomain.SetPrincipalPolicy(PrincipalPolicy.NoPrincipal);
                string user = GetWellFormedDomainUser(userName);
                Install.Common.Classes.SC_Trace.Write("WellFormedUser: {0}", user);

                if (Network.IsInDomain())
                {
                    Install.Common.Classes.SC_Trace.Write("In domain");
                    // In a domain the check applies to the given account, built from its UPN.
                    // Failing to build that identity throws and is reported as not an
                    // administrator.
                    if (Global.ProductConfig.Domainusercheck)
                    {
                        // user must be an administrator or a domain user
                        WindowsPrincipal principal = new WindowsPrincipal(new WindowsIdentity(user));
                        if (principal.IsInRole(WindowsBuiltInRole.Administrator))
                        {
                            Install.Common.Classes.SC_Trace.Write("User in role: DA");
                        }
                        else if (principal.IsInRole(WindowsBuiltInRole.User))
                        {
                            Install.Common.Classes.SC_Trace.Write("User in role DU");
                        }
                        else
                        {
                            Global.MsgBox(messageForm,
                                        Global.GetString("WELCOME_NOT_ADMIN_HEADING"),
                                        Global.GetString("WEBSITE_USER_NOT_ADMIN"), MessageBoxButtons.OK);
                            return false;
                        }
                    }
                    else
                    {
                        Install.Common.Classes.SC_Trace.Write("Domain user check skipped (as set in product.config).");
                    }
                }
                else
                {
                    Install.Common.Classes.SC_Trace.Write("Not in domain");
                    // not in domain (workgroup) - check administrator role only
                    if (false == Global.CurrentWindowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
                    {
                        Global.MsgBox(messageForm,
                                    Global.GetString("WELCOME_NOT_ADMIN_HEADING"),
                                    Global.GetString("WELCOME_NOT_ADMIN_USER"), MessageBoxButtons.OK);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Install.Common.Classes.SC_Trace.Write("Exception while trying to get AD user info: {0}", ex.ToString());
                Global.MsgBox(messageForm,
                            Global.GetString("WELCOME_NOT_ADMIN_HEADING"),
                            Global.GetString("WEBSITE_USER_NOT_ADMIN"), MessageBoxButtons.OK);
                return false;
            }
            return true;
        }
    }

    #endregion
}
