/*
 * Hosts the provider. Init stores the host services, IRoleProvider.Init reads the RoleInit
 * settings, and GetContainers and GetMembers map identities to their groups or members through the
 * graph context. It also owns the static token cache used by basic authentication and its
 * freshness check, whose lifetime comes from the AadBasicAuthTokenCacheDuration app setting. The
 * logging helpers build their log source from the calling file and member and append provider
 * settings to errors. Init must run before any logging helper, since all of them write through the
 * static logger it sets.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Xml.Linq;
using SourceCode.Async;
using Microsoft.Identity.Client;
using System.Runtime.CompilerServices;
using SourceCode.Azure.ActiveDirectory;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.Providers.AzureActiveDirectory.Properties;
using System.Security.Authentication;
using System.Linq;
using System.ServiceModel;
using System.Security;

namespace SourceCode.Security.Providers.AzureActiveDirectory
{
    public sealed partial class SecurityProvider : IHostableSecurityProvider
    {


        /// <summary>
        /// Shared by all provider instances and threads; keys are the SHA-256 hex of name plus
        /// password, and values hold the token, tenant and expiry.
        /// </summary>
        internal static ConcurrentDictionary<string, UserTokenCache> tokenCache =
            new ConcurrentDictionary<string, UserTokenCache>();


        //cached token duration
        private static int _tokenDuration = -1;

        /// <summary>
        ///     Returns the cached token duration in minutes
        /// </summary>
        /// <returns></returns>
        private static int GetTokenTimeFromConfig()
        {
            // Any non-negative value means the setting has already been read.
            if (_tokenDuration >= 0)
                return _tokenDuration;

            // A failed parse leaves 0 in the field, so the default below must overwrite it. A
            // parsed negative value is returned, but the next call reads the setting again,
            // because only non-negative values count as cached.
            if (int.TryParse(ConfigurationManager.AppSettings["AadBasicAuthTokenCacheDuration"], out _tokenDuration))
                return _tokenDuration;

            // Default to 5
            _tokenDuration = 5;
            return _tokenDuration;
        }

        public string FormatItemName(string name)
        {
            return Common.ParseUpn(name);
        }

        void IHostableType.Unload()
        {
            _logger.LogDebugMessage(MessageSource, $"{nameof(IHostableType)}.{nameof(IHostableType.Unload)}()");
            // Unload is called when the Security Label is unloaded - Do Nothing
        }


        /// <summary>
        /// Must run before the other calls. It stores the marshalling and logger in static fields,
        /// so the most recent Init of any instance sets them for all instances; failures are logged
        /// rather than thrown.
        /// </summary>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
        {
            try
            {
                _serviceMarshalling = serviceMarshalling;
                _securityManager = serverMarshalling.GetSecurityManagerContext();
                _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));
                _logger.LogDebugMessage(MessageSource, $"{nameof(IHostableType)}.{nameof(IHostableType.Init)}()");
            }
            catch (Exception ex)
            {
                LogErrorMessage($"{nameof(IHostableType)}.{nameof(IHostableType.Init)}()", ex);
            }
        }

        /// <summary>
        /// Joins the message of the exception and of each inner exception, one per line, then
        /// appends a SecurityProvider Context block with the label and OAuth settings.
        /// </summary>
        private void LogErrorMessage(string source, Exception ex)
        {
            StringBuilder errorMsg = new StringBuilder();

            Exception innerException = ex.InnerException;
            errorMsg.Append(ex.Message);
            while (innerException != null)
            {
                errorMsg.Append(Environment.NewLine);
                errorMsg.Append(innerException.Message);
                innerException = innerException.InnerException;
            }

            AppendProviderContext(errorMsg);

            _logger.LogErrorMessage(source, errorMsg.ToString());
        }

        private void AppendProviderContext(StringBuilder errorMsg)
        {
            errorMsg.Append(Environment.NewLine);
            errorMsg.AppendLine("SecurityProvider Context:");
            errorMsg.AppendLine($"\tLabel: {SecurityLabel}");
            errorMsg.AppendLine($"\tOAuthResourceId: {OAuthResourceId}");
            errorMsg.AppendLine($"\tOAuthAudience: {OAuthResourceAudience}");
            // Reading AadGraphClientContext builds a new context and requests a token; it gives
            // null, and so an empty URL here, when OAuthResourceId is empty.
            errorMsg.AppendLine($"\tGraphClientBaseUrl: {AadGraphClientContext?.BaseUrl}");
        }


        /// <summary>
        /// Parses RoleInit XML. OAuthResourceID, which must parse as a GUID, and
        /// OAuthResourceAudience are required; GraphClientBaseUrl is optional, and
        /// ResolveNestedGroups defaults to true. Errors are logged and swallowed, leaving any
        /// values already set in place.
        /// </summary>
        void IRoleProvider.Init(string label, string roleInit)
        {
            SecurityLabel = label;

            try
            {
                // Init string from the Security label.
                XElement roleInitElement = XDocument.Parse(roleInit).Element("RoleInit");
                if (roleInitElement != null)
                {
                    var oAuthResourceIdElement = roleInitElement.Element("OAuthResourceID");
                    if (oAuthResourceIdElement != null)
                    {
                        // Guid.Parse throws FormatException on bad text, unlike the lenient parse
                        // used for AuthInit.
                        OAuthResourceId = Guid.Parse(oAuthResourceIdElement.Value);
                    }
                    else
                    {
                        throw new ArgumentNullException(Resources.error_OAuthResourceIdElementNotFound);
                    }
                }
                else
                {
                    throw new ArgumentNullException(Resources.error_RoleInitElementNotFound);
                }

                XElement audienceElement = roleInitElement.Element(nameof(OAuthResourceAudience));
                if (audienceElement != null)
                {
                    OAuthResourceAudience = audienceElement.Value;
                }
                else
                {
                    throw new ArgumentException(Resources.error_OAuthResourceAudienceElmentNotFound);
                }

                XElement graphBaseUrlElement = roleInitElement.Element("GraphClientBaseUrl");
                if (graphBaseUrlElement != null)
                {
                    BaseUrl = graphBaseUrlElement.Value;
                }

                // Set before the lookup so that a missing or non-boolean element keeps the value
                // true.
                ResolveNestedGroups = true;
                XElement resolveNestedGroupsElement = roleInitElement.Element(nameof(ResolveNestedGroups));
                if (resolveNestedGroupsElement != null && bool.TryParse(resolveNestedGroupsElement.Value, out bool val))
                {
                    ResolveNestedGroups = val;
                }
            }
            catch (Exception ex)
            {
                LogErrorMessage($"{GetType().FullName}: {nameof(IRoleProvider.Init)}()", ex);
            }
        }


        public ArrayList ResolveQueue(string data)
        {
            // Called after NotifyServerOfEvent on RoleManager. To perform mutliple NotifyServerOfEvent
            // from an external organizer source (like AD changed 50 times always wait 2 seconds, but don't call us until that 2 second buffer zone is done.)
            // This could call something specific from the organizer service like to download the AD Changes.
            // Then check to see which ones have been downloaded. So evertything that was determined to be changed, could be considered
            // as changed. But we know we already did it so we don't, and add them to the return.
            return new ArrayList();
        }

        #region Helper Functions

        /// <summary>
        /// The source becomes the calling file name without extension plus the member name; for
        /// example, a call from AuthenticateUser in SecurityProvider.IAuthenticationProvider.cs
        /// logs under "SecurityProvider.IAuthenticationProvider.AuthenticateUser".
        /// </summary>
        private void LogErrorMessage(Exception ex, [CallerMemberName] string source = "",
           [CallerFilePath] string sourcePath = "")
        {
            string rootSource = Path.GetFileNameWithoutExtension(sourcePath) + '.' + source;
            LogErrorMessage(rootSource, ex);
        }

        /// <summary>
        /// Uses the same source naming as the error overload but writes a warning. Being static, it
        /// can be called from static helpers, yet it still needs the logger set by Init.
        /// </summary>
        private static void LogWarningMessage(string errorMessage, [CallerMemberName] string source = "",
            [CallerFilePath] string sourcePath = "")
        {
            string rootSource = Path.GetFileNameWithoutExtension(sourcePath) + '.' + source;
            _logger.LogWarningMessage(rootSource, errorMessage);
        }
        private static void LogInfoMessage(string infoMessage, [CallerMemberName] string source = "",
           [CallerFilePath] string sourcePath = "")
        {
            string rootSource = Path.GetFileNameWithoutExtension(sourcePath) + '.' + source;
            _logger.LogInfoMessage(rootSource, infoMessage);
        }

        private static void LogDebugMessage(string debugMessage, [CallerMemberName] string source = "",
            [CallerFilePath] string sourcePath = "")
        {
            string rootSource = Path.GetFileNameWithoutExtension(sourcePath) + '.' + source;
            _logger.LogDebugMessage(rootSource, debugMessage);
        }

        #endregion Helper Functions

        //Container SYNC
        public IDictionary<IdentityReference, ICollection<IdentityData>> GetContainers(
           IEnumerable<IdentityReference> identities)
        {
            
            // Builds one entry per identity. Users map to their containing groups, groups map to
            // parent groups only when ResolveNestedGroups is on, and any other type maps to an
            // empty list. A repeated identity makes Add throw.
            IDictionary<IdentityReference, ICollection<IdentityData>> containers =
            new Dictionary<IdentityReference, ICollection<IdentityData>>();

            foreach (IdentityReference idRef in identities)
            {
                ICollection<IdentityData> groups = new List<IdentityData>();
                if (idRef.Type == IdentityType.User)
                {
                    // Looks the user up by full name; each read of AadGraphClientContext builds a
                    // new context and requests a token.
                    foreach (IGroup item in AadGraphClientContext.GetUserContainers(idRef.FullyQualifiedName.FullName))
                    {
                        // Returned groups get the caller's label so they stay under this security
                        // label.
                        groups.Add(new IdentityData(new FQName(idRef.FullyQualifiedName.Label, item.GroupName), IdentityType.Group, item.Properties));
                    }
                    containers.Add(idRef, groups);
                    // continue skips the group branch and the second Add, which would otherwise
                    // throw for the same key.
                    continue;
                }

                if (idRef.Type == IdentityType.Group && ResolveNestedGroups)
                {
                    foreach (IGroup item in AadGraphClientContext.GetGroupContainers(idRef.FullyQualifiedName.FullName))
                    {
                        groups.Add(new IdentityData(new FQName(idRef.FullyQualifiedName.Label, item.GroupName), IdentityType.Group, item.Properties));
                    }
                }

                containers.Add(idRef, groups);
            }

            return containers;
        }

        //Membership SYNC
        public IDictionary<IdentityReference, ICollection<IdentityData>> GetMembers(
            IEnumerable<IdentityReference> identities)
        {
            
            // Maps each group to its user members; non-group identities get an empty list, and a
            // repeated identity throws on Add.
            IDictionary<IdentityReference, ICollection<IdentityData>> members =
                new Dictionary<IdentityReference, ICollection<IdentityData>>();

            // An empty filter shared by every FindUsers call, so users are matched by group only.
            IDictionary<string, object> properties = new Dictionary<string, object>();

            foreach (IdentityReference idRef in identities)
            {
                ICollection<IdentityData> users = new List<IdentityData>();
                if (idRef.Type == IdentityType.Group)
                {
                    // Groups are looked up by short name here, whereas GetContainers passes the
                    // full name.
                    foreach (SourceCode.Hosting.Server.Interfaces.IUser user in AadGraphClientContext.FindUsers(idRef.FullyQualifiedName.Name, properties))
                    {
                        users.Add(new IdentityData(new FQName(idRef.FullyQualifiedName.Label, user.UserName), IdentityType.User,
                            user.Properties));
                    }
                }
                members.Add(idRef, users);
            }
            
            return members;
        }

   
        /// <summary>
        /// Attempts to acquire a token from msal
        /// </summary>
        /// <param name="app"></param>
        /// <param name="userName"></param>
        /// <param name="scopes"></param>
        /// <param name="accessToken"></param>
        /// <param name="tenantID"></param>
        /// <returns></returns>
        private bool TryGetTokenFromCache(IPublicClientApplication app, string userName, string[] scopes,
            out string accessToken, out string tenantID)
        {
            // The out values start as null, so every false return leaves them null.
            accessToken = null;
            tenantID = null;
            try
            {
                // Looks for an account held by this app whose name matches ignoring case, then
                // asks MSAL for a token silently; any exception, including one that demands
                // interactive sign-in, yields false.
                var cachedAccounts = AsyncHelper.RunSync(async () => await app.GetAccountsAsync());
                var userAccount =
                    cachedAccounts.FirstOrDefault(account =>
                        account.Username.Equals(userName, StringComparison.OrdinalIgnoreCase));

                if (userAccount == null)
                    return false;

                var result = AsyncHelper.RunSync(async () => await app.AcquireTokenSilent(scopes, userAccount)
                    .ExecuteAsync());

                accessToken = result.AccessToken;
                // The tenant is taken from the account's home account ID.
                tenantID = result.Account.HomeAccountId.TenantId;

                return accessToken != null && tenantID != null;
            }
            catch (MsalUiRequiredException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Attempts to acquire a token from our own token cache
        /// </summary>
        /// <param name="key"></param>
        /// <param name="accessToken"></param>
        /// <param name="tenantID"></param>
        /// <returns></returns>
        internal static bool TryGetTokenFromCustomCache(string key, out string accessToken, out string tenantID)
        {
            // Returns true only for an entry that is present, more than one minute from expiry and
            // younger than the configured duration.
            accessToken = null;
            tenantID = null;

            if (!tokenCache.ContainsKey(key))
                return false;

            var item = tokenCache[key];
            var cacheDur = GetTokenTimeFromConfig();

            // With a duration of 5, an entry retrieved at 10:00 whose token expires at 11:00 is
            // used until 10:05; an entry whose token expires at 10:03 is refused from 10:02 on.
            if (item.ExpiresOn <= DateTime.UtcNow.AddMinutes(1) || item.DateRetrieved.AddMinutes(cacheDur) <= DateTime.UtcNow)
                return false;

            accessToken = item.AccessToken;
            tenantID = item.TenantId;

            return true;
        }
    }
}
