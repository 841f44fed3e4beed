/*
 * Stores connection settings for the site collection and checks Windows logon accounts.
 * AddGeneralSettings reads key/value rows from a settings list on the root web. When that list has
 * no ConnectionSettings row, it fills empty host values from the workflow management values and
 * passes them to AddConnectionSettings. AddConnectionSettings serializes them into the
 * General/ConnectionSettings internal setting. Both settings methods log exceptions instead of
 * rethrowing them. ValidateLogonAccount stands apart: it resolves an account, may rewrite the
 * caller's username into DOMAIN\name form, and throws when the account is not a user or the
 * password cannot log it on.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint.Win32;
using System.ComponentModel;
using SourceCode.SharePoint.Utilities;
using SourceCode.SharePoint.Settings;
using System.Security;
using SourceCode.Web.Utilities;

namespace SourceCode.SharePoint
{
    internal class Common
    {
        #region "Internal Methods"

        /// <summary>
        /// Callers cannot tell success from failure here, because any exception raised while
        /// finding or reading the settings list is caught and logged.
        /// </summary>
        internal static void AddGeneralSettings(K2SPContext context, Logger logger, LogSourceTypes logSource)
        {
            try
            {
                SPList settingsList = null;

                // Get SPList that has the Connection Setting
                if (context.AdminWeb.IsRootWeb)
                {
                    settingsList = context.AdminWeb.Lists["_A6430182-74DE-4387-BEDB-2BCD34AE4337"];
                }
                else
                {
                    foreach (SPList list in context.AdminWeb.Site.RootWeb.Lists)
                    {
                        if (list.Title == "_A6430182-74DE-4387-BEDB-2BCD34AE4337")
                        {
                            settingsList = list;
                            break;
                        }
                    }
                }

                bool ConnectionFound = false;

                string hostServer = string.Empty;
                string hostServerPort = string.Empty;

                string workflowManagementServer = string.Empty;
                string workflowManagementServerPort = string.Empty;

                string workflowServer = string.Empty;
                string workflowServerPort = string.Empty;

                string installedProduct = string.Empty;

                // Each row is matched on its Key column. A later row with the same key overwrites
                // the earlier value, and unknown keys are ignored. A null Key or Value throws, and
                // the catch below logs it.
                foreach (SPListItem listItem in settingsList.Items)
                {
                    if (listItem["Key"].ToString() == "HostServer")
                    {
                        hostServer = listItem["Value"].ToString();
                    }
                    else if (listItem["Key"].ToString() == "HostServerPort")
                    {
                        hostServerPort = listItem["Value"].ToString();
                    }
                    else if (listItem["Key"].ToString() == "WorkflowManagementServer")
                    {
                        workflowManagementServer = listItem["Value"].ToString();
                    }
                    else if (listItem["Key"].ToString() == "WorkflowManagementServerPort")
                    {
                        workflowManagementServerPort = listItem["Value"].ToString();
                    }
                    else if (listItem["Key"].ToString() == "WorkflowServer")
                    {
                        workflowServer = listItem["Value"].ToString();
                    }
                    else if (listItem["Key"].ToString() == "WorkflowServerPort")
                    {
                        workflowServerPort = listItem["Value"].ToString();
                    }
                    else if (listItem["Key"].ToString() == "InstalledProduct")
                    {
                        installedProduct = listItem["Value"].ToString();
                    }
                    else if (listItem["Key"].ToString() == "ConnectionSettings")
                    {
                        // Only the presence of this row matters; its Value is not read.
                        ConnectionFound = true;
                    }
                }

                // Settings are written only when the list holds no ConnectionSettings row.
                if (!ConnectionFound)
                {
                    // Fallback example: an empty HostServer with WorkflowManagementServer 'wfm'
                    // gives hostServer 'wfm'. A non-empty HostServer is kept as it is.
                    if (String.IsNullOrEmpty(hostServer))
                    {
                        hostServer = workflowManagementServer;
                    }
                    if (String.IsNullOrEmpty(hostServerPort))
                    {
                        hostServerPort = workflowManagementServerPort;
                    }

                    // hostServer and hostServerPort are passed in the workflowManagementServer
                    // parameters, so they become both the host values and the management values of
                    // the stored settings.
                    AddConnectionSettings(context, logger, hostServer, hostServerPort, workflowServer, workflowServerPort, installedProduct, logSource);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(logSource, "SourceCode.SharePoint.dll", "SourceCode.SharePoint.Administration.FeaturesCommon", "AddGeneralSettings", ex);
            }
        }

        /// <summary>
        /// Host and workflow management fields both take the first server/port pair. Each port goes
        /// through UInt32.Parse, so an empty, non-numeric, negative or over-4294967295 port throws
        /// before anything is saved, and the catch logs it.
        /// </summary>
        internal static void AddConnectionSettings(K2SPContext context, Logger logger, string workflowManagementServer, string workflowManagementServerPort, string workflowServer, string workflowServerPort, string installedProduct, LogSourceTypes logSource)
        {
            try
            {
                ConnectionSettings connectionSettings = new ConnectionSettings();
                connectionSettings.HostServer = workflowManagementServer;
                connectionSettings.HostServerPort = UInt32.Parse(workflowManagementServerPort);
                connectionSettings.WorkflowManagementServer = workflowManagementServer;
                connectionSettings.WorkflowManagementServerPort = UInt32.Parse(workflowManagementServerPort);
                connectionSettings.WorkflowServer = workflowServer;
                connectionSettings.WorkflowServerPort = UInt32.Parse(workflowServerPort);
                connectionSettings.InstalledProduct = installedProduct;

                // The serialized string is what gets stored, so readers must deserialize it back
                // into ConnectionSettings.
                string hostServerSettings = connectionSettings.Serialize();

                InternalSettings intSettings = new InternalSettings(context);
                // Updating when the entry exists and adding otherwise means repeated calls replace
                // the stored value rather than adding another entry.
                if (intSettings.ItemExists("General", "ConnectionSettings"))
                {
                    intSettings.UpdateSetting("General", "ConnectionSettings", hostServerSettings);
                }
                else
                {
                    intSettings.AddSetting("General", "ConnectionSettings", hostServerSettings);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(logSource, "SourceCode.SharePoint.dll", "SourceCode.SharePoint.Administration.FeaturesCommon", "AddGeneralSettings", ex);
            }
        }

        /// <summary>
        /// username is passed by ref because a bare name is rewritten to domain-qualified form for
        /// the caller. Null or empty values throw ArgumentNullException before any lookup.
        /// </summary>
        internal static void ValidateLogonAccount(ref string username, SecureString password)
        {
            if (username == null || username.Length == 0)
            {
                throw new ArgumentNullException("username");
            }

            if (password == null || password.Length == 0)
            {
                throw new ArgumentNullException("password");
            }

            K2AdvApi32.SID_NAME_USE accountType;
            string accountName, domainName;

            // Check whether the account is defined in AD or local system
            K2AdvApi32.LookupAccountName(username, out domainName, out accountType);

            // User login can be in 3 formats
            // DOMAIN\username
            // username@subdomain.domain.com or username@domain.com
            // username (only applicable for local user)

            string[] userParts = username.Split(new[] { '\\' });

            if (userParts.Length == 2)
            {
                // It is ok to define domain name for both local and domain accounts
                accountName = userParts[1];
            }
            else if (userParts.Length == 1 && !string.IsNullOrEmpty(domainName))
            {
                // local
                accountName = username;
                // Example: 'bob' with domainName 'HOST' becomes 'HOST\bob' in the caller's
                // variable, while accountName keeps the name as typed.
                username = domainName + "\\" + username;
            }
            else
            {
                throw new ArgumentException(SPResource.GetString("LoginNotInValidDomainAccountFormat", new object[] { username }));
            }

            // Groups, aliases and other non-user SIDs are rejected even when the name resolves.
            if (K2AdvApi32.SID_NAME_USE.SidTypeUser == accountType)
            {
                IntPtr token;

                // A network logon is used only to prove that the password matches. The
                // SecureString is converted to a plain string for the call.
                if (!K2AdvApi32.UnsafeNativeMethods.LogonUser(accountName, domainName, K2SecureString.ToString(password), K2AdvApi32.LogonType.LOGON32_LOGON_NETWORK, K2AdvApi32.LogonProvider.LOGON32_PROVIDER_DEFAULT, out token))
                {
                    // Error code 5 is the Win32 access-denied code. The message reports the
                    // username after any rewrite above.
                    throw new Win32Exception(5, SPResource.GetString("PasswordIncorrect", new object[] { username }));
                }

                // The token is only needed to prove the logon, so it is released immediately.
                K2Kernel32.CloseHandle(token);
            }
            else
            {
                throw new ArgumentException(SPResource.GetString("LoginNotInValidDomainAccountFormat", new object[] { username }));
            }
        }

        #endregion
    }
}
