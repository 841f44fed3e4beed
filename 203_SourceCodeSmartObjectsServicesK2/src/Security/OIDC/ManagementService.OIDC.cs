/*
 * Exposes server-admin management methods that set up OpenID Connect sign-in for a host server.
 * They store the client id, authority and secret as server variables, register the authority as a
 * claims issuer linked to the host realms, add claim mappings, create an OAuth resource, and
 * switch several web applications' Web.config files between OIDC and Forms authentication.
 * FetchAndValidateOidcMetadata reads the authority's discovery document, and
 * UpsertHostServerOIDCConfig caches the result in a static field that CreateClaimTypeMapping and
 * CreateOIDCResource read, so the upsert must run first in the same process. CreateOIDCIssuer
 * returns the issuer ID that LinkIssuerToRealms and CreateClaimTypeMapping take. The client secret
 * is never handed back; a fixed mask stands in for it when read and when written back unchanged.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Hosting.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Claims;
using SourceCode.Security.OAuth;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Security.Claims;
using SourceCode.SmartObjects.Services.K2Management.Security.OAuth;
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Configuration;

namespace SourceCode.SmartObjects.Services.K2Management.Security.OIDC
{
    /// <summary>
    /// Each public method is exposed through AccessMethod as a Management broker call restricted to
    /// server administrators; the class holds no per-call state apart from the static discovery
    /// cache.
    /// </summary>
    public class ManagementService : K2ManagementServer<SecurityManagementAPI>
    {
        // Store fetched metadata
        private class OidcMetadata
        {
            /// <summary>
            /// The discovery URL actually requested, after the well-known suffix has been appended.
            /// </summary>
            public string MetadataUrl { get; set; }
            public string AuthorizationEndpoint { get; set; }
            public string TokenEndpoint { get; set; }
            /// <summary>
            /// Taken from the discovery document's issuer field, which is not checked, so this can
            /// be null.
            /// </summary>
            public string IssuerEndpoint { get; set; }
        }

        /// <summary>
        /// Static, so it is shared by every instance in the process and holds whatever the latest
        /// UpsertHostServerOIDCConfig call fetched; it stays null until that call runs.
        /// </summary>
        private static OidcMetadata _oidcMetadata { get; set; }

        /// <summary>
        /// Converting the Unicode bytes to UTF-8 and decoding them again yields the same eight
        /// bullet characters. GetIdaClientSecret returns this value, and UpsertHostServerOIDCConfig
        /// treats it as "keep the stored secret".
        /// </summary>
        private string DataMask = Encoding.UTF8.GetString(
                Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes("••••••••"))
            );

        /// <summary>
        /// Rejects a null broker before any method can use BrokerBase.
        /// </summary>
        public ManagementService(BrokerBase brokerBase) : base(brokerBase)
        {
            if (brokerBase == null)
                throw new ArgumentNullException("brokerBase");

            try { _ = brokerBase.ServiceMarshalling?.GetType(); } catch { }
        }

        #region Security Labels

        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public bool InsertK2OSecurityLabel(string securityLabelName)
        {
            // A blank or whitespace name falls back to a fixed default label name.
            if (string.IsNullOrWhiteSpace(securityLabelName))
                securityLabelName = "K2O";

            const string smartObjectFilterID = "E562A035-E2DE-49AB-B35E-16C38B35BD46";
            const string comments = "<AuthInit />";
            const string xmlGroups = "<roleprovider />";

            // Any failure, including the existence lookup, is rethrown wrapped with the label
            // name, so callers see which label failed.
            try
            {
                var baseApiServer = GetBaseAPIServer();

                // The using block disposes the server's connection once the lookup and the add
                // have finished.
                using (var connection = baseApiServer.Connection)
                {
                    // check if security label already exists
                    if (baseApiServer.GetSecurityLabelItem(securityLabelName, "SecurityLabelID") != null)
                        return false;

                    // The filter GUID constant is passed in two argument positions. A false return
                    // means nothing was added, so repeated calls are harmless.
                    baseApiServer.AddSecurityLabel(securityLabelName, smartObjectFilterID, comments, smartObjectFilterID, xmlGroups);
                    return true;
                }
            }
            catch (Exception securityLabelException)
            {
                throw new Exception($"Failed to create Security Label '{securityLabelName}'.", securityLabelException);
            }
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public bool CheckIfSecurityLabelExists(string securityLabelName)
        {
            // Unlike InsertK2OSecurityLabel, lookup failures here are not wrapped and reach the
            // caller unchanged.
            var baseApiServer = GetBaseAPIServer();

            using (var connection = baseApiServer.Connection)
            {
                if (baseApiServer.GetSecurityLabelItem(securityLabelName, "SecurityLabelID") != null)
                    return true;

                return false;
            }
        }

        #endregion

        #region OIDC Host Server Config

        /// <summary>
        /// Every argument is optional. Null keeps the stored server variable, so a caller can
        /// change one value without resending the others.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public bool UpsertHostServerOIDCConfig(string clientId = null, string authority = null, string clientSecret = null)
        {
            var configManager = BrokerBase.ServerMarshaling.GetConfigurationManagerContext();

            // preserve existing values if not provided
            if (clientId == null)
                clientId = configManager.GetVariable("[IDA_CLIENTID]");
            if (authority == null)
                authority = configManager.GetVariable("[IDA_AUTHORITY]");

            // The authority is checked against its discovery document before anything is written.
            // An unreachable authority or one without the required endpoints throws, and no
            // variable changes. A blank authority is rejected inside this fetch before the
            // explicit check below.
            _oidcMetadata = FetchAndValidateOidcMetadata(authority);

            // Example: a form that showed the mask from GetIdaClientSecret and sent it back
            // unchanged keeps the stored secret instead of saving the bullets as the new secret.
            if (clientSecret == null || clientSecret == DataMask)
                clientSecret = configManager.GetVariable("[IDA_CLIENTSECRET]");

            // validate inputs
            if (string.IsNullOrWhiteSpace(clientId)) throw new ArgumentNullException("clientId");
            if (string.IsNullOrWhiteSpace(authority)) throw new ArgumentNullException("authority");
            if (string.IsNullOrWhiteSpace(clientSecret)) throw new ArgumentNullException("clientSecret");


            // set the configuration variables
            configManager.SetVariable("[IDA_CLIENTID]", clientId, false);
            configManager.SetVariable("[IDA_AUTHORITY]", authority, false);
            configManager.SetVariable("[IDA_CLIENTSECRET]", clientSecret, true);

            return true;
        }

        #endregion

        #region Claims / Realms

        // Add new issuer with oidc config
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public int CreateOIDCIssuer(string name, string authority)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException("name");
            if (string.IsNullOrWhiteSpace(authority)) throw new ArgumentNullException("authority");

            authority = authority.TrimEnd('/') + "/";
            var claimsMgmt = new Security.Claims.ManagementService(BrokerBase);
            var issuer = new Security.Claims.Issuer
            {
                Name = name,
                IssuerName = authority,
                Uri = authority
            };

            // Create the issuer
            bool added = claimsMgmt.AddIssuer(issuer);

            // AddIssuer reports failure as false rather than an exception, so it is turned into
            // one here.
            if (!added)
                throw new Exception("Failed to add issuer via Claims management API.");

            // retrieve the created issuer. refetchng as AddIssuer doesnt return back the new issuer id after its created
            using (var connection = new K2Connection<ClaimsManagement>(BrokerBase))
            {
                // The issuer is looked up by the name just used, because the add call gives back
                // only a bool.
                var result = connection.Server.GetIssuer(name);

                if (result == null)
                    throw new Exception($"Issuer '{name}' was added but could not be retrieved from ClaimsManagement API.");

                // Use reflection to find a property that represents the issuer id (go through all possible propeties for issuerid)
                var idProp = result.GetType().GetProperty("ID")
                             ?? result.GetType().GetProperty("Id")
                             ?? result.GetType().GetProperty("IssuerID");

                if (idProp == null)
                    throw new Exception("Unable to find ID property on ClaimIssuer object returned by ClaimsManagement API.");

                var rawId = idProp.GetValue(result);
                if (rawId == null)
                    throw new Exception("ClaimIssuer ID property is null.");

                try
                {
                    // Convert.ToInt32 accepts any convertible numeric or numeric-string ID. Values
                    // of other types, or ones out of int range, are rethrown with the runtime type
                    // name.
                    return Convert.ToInt32(rawId);
                }
                catch (Exception convEx)
                {
                    throw new Exception($"Unexpected ClaimIssuer ID type: {rawId.GetType().FullName}", convEx);
                }
            }
        }

        // Link issuer to realms
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public void LinkIssuerToRealms(int issuerId, string securityLabel, string authority)
        {
            // Any non-positive ID is rejected, since IDs returned by CreateOIDCIssuer are used
            // here.
            if (issuerId <= 0)
                throw new ArgumentOutOfRangeException("issuerId");
            if (string.IsNullOrWhiteSpace(securityLabel))
                throw new ArgumentNullException("securityLabel");
            if (string.IsNullOrWhiteSpace(authority))
                throw new ArgumentNullException("authority");

            var claimsMgmt = new Security.Claims.ManagementService(BrokerBase);

            //framework realms should contain a issure keyvalue pair for every oidc authority added
            //realms will allow the moved legacy roles to contain a idp value for valid oidc users
            authority = authority.TrimEnd('/');

            // Only these four realms are updated. A realm that cannot be found is skipped without
            // error.
            string[] host_realms = { "Runtime", "Designer", "ViewFlow", "Identity" };

            foreach (string realmName in host_realms)
            {
                // Find realm by comparing full URI path segment to avoid accidental partial matches
                var realms = claimsMgmt.GetRealms();
                // The match requires the URI to end in "/Name/" with the trailing slash, ignoring
                // case. ".../Runtime/" matches Runtime, while ".../Runtime" or ".../MyRuntime/" do
                // not.
                var realm = realms.FirstOrDefault(r => r.URI != null &&
                                                       r.URI.EndsWith("/" + realmName + "/", StringComparison.OrdinalIgnoreCase));

                if (realm != null)
                {
                    var issuers = realm.Issuers;
                    // This check makes the method idempotent: linking the same issuer twice leaves
                    // the realm untouched.
                    bool alreadyExists = issuers.Any(i => i.ID == issuerId);

                    if (!alreadyExists)
                    {
                        // The existing issuers are copied by ID only, and the new ID is appended.
                        // Example: realm issuers [1, 3] with issuerId 5 are sent back as [1, 3,
                        // 5].
                        var updatedIssuers = issuers.Select(i => new Security.Claims.Issuer { ID = i.ID }).ToList();
                        updatedIssuers.Add(new Security.Claims.Issuer { ID = issuerId });

                        // Push updated realm back to Host Server
                        var updatedRealm = new Security.Claims.Realm
                        {
                            ID = realm.ID,
                            URI = realm.URI,
                            ReplyURI = realm.ReplyURI,
                            HomeRealm = realm.HomeRealm,
                            Issuers = updatedIssuers.ToArray()
                        };
                        // The realm is rebuilt with its own ID, URI, ReplyURI and HomeRealm, so
                        // only its issuer list changes.
                        claimsMgmt.UpdateRealm(updatedRealm);
                    }
                }
            }
        }

        // Add Claim Mapping
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public int CreateClaimTypeMapping(int issuerId, string securityLabel, string identityClaimType = "")
        {
            // Non-positive IDs throw ArgumentException here, unlike the
            // ArgumentOutOfRangeException used in LinkIssuerToRealms.
            if (issuerId <= 0) throw new ArgumentException("issuerId");
            if (string.IsNullOrWhiteSpace(securityLabel)) throw new ArgumentNullException("securityLabel");

            // Resolve issuer name from Host Server using Claims API
            string issuerName;
            using (var connection = new K2Connection<ClaimsManagement>(BrokerBase))
            {
                var issuersResult = connection.Server.GetIssuer(issuerId);
                if (issuersResult == null)
                    throw new Exception($"Issuer with ID '{issuerId}' was not found.");

                // The issuer's display name is read by reflection from a property called Name and
                // becomes the mapping's IssuerName.
                issuerName = Convert.ToString(issuersResult.GetType().GetProperty("Name").GetValue(issuersResult));
            }

            var claimsMgmt = new Security.Claims.ManagementService(BrokerBase);

            // NameIdentityIssuer and the maps below use the issuer from the cached discovery
            // document, so UpsertHostServerOIDCConfig must have run in this process first.
            var mapping = new Security.Claims.ClaimTypeMapping
            {
                SecurityLabel = securityLabel,
                ClaimTypeInfo = true,
                IssuerName = issuerName,
                NameIdentityIssuer = _oidcMetadata.IssuerEndpoint
            };

            // The ID returned here is the one every following map is attached to and the value
            // this method returns.
            int id = claimsMgmt.AddClaimTypeMapping(mapping);

            // Add OriginalIssuer claim mapping
            var originalIssuerMap = new Security.Claims.ClaimTypeMap
            {
                ClaimMappingType = "IdentityProviderClaim",
                OriginalIssuer = _oidcMetadata.IssuerEndpoint,
                ClaimType = "iss",
                ClaimValue = _oidcMetadata.IssuerEndpoint
            };

            claimsMgmt.AddClaimTypeMap(id, originalIssuerMap);

            // Add IdentityClaim mapping
            try
            {
                // check if an identity claim already exists
                var existing = claimsMgmt.GetClaimTypeMapping(id, "IdentityClaim");
                if (existing != null)
                {
                    // update the existing mapping to use the requested claim type
                    existing.ClaimType = string.IsNullOrEmpty(identityClaimType) ? "email" : identityClaimType;
                    claimsMgmt.AddClaimTypeMap(id, existing);
                }
                else
                {
                    var idmap = new Security.Claims.ClaimTypeMap
                    {
                        ClaimMappingType = "IdentityClaim",
                        OriginalIssuer = _oidcMetadata.IssuerEndpoint,
                        ClaimType = string.IsNullOrEmpty(identityClaimType) ? "email" : identityClaimType,
                        ClaimValue = null
                    };
                    claimsMgmt.AddClaimTypeMap(id, idmap);
                }
            }
            catch
            {
                // on failure just try to add the identity claim
                var idmap = new Security.Claims.ClaimTypeMap
                {
                    ClaimMappingType = "IdentityClaim",
                    OriginalIssuer = _oidcMetadata.IssuerEndpoint,
                    ClaimType = string.IsNullOrEmpty(identityClaimType) ? "email" : identityClaimType,
                    ClaimValue = null
                };
                claimsMgmt.AddClaimTypeMap(id, idmap);
            }

            return id;
        }

        // validate the well know oidc config
        private OidcMetadata FetchAndValidateOidcMetadata(string metadataEndpoint)
        {
            // Callers pass either a bare authority or a full discovery URL.
            if (string.IsNullOrWhiteSpace(metadataEndpoint))
                throw new ArgumentNullException("metadataEndpoint");

            // Build discovery URL (append well-known if not already present)
            var url = metadataEndpoint.TrimEnd('/');
            if (!url.EndsWith("/.well-known/openid-configuration", StringComparison.OrdinalIgnoreCase))
                url += "/.well-known/openid-configuration";

            string authorizationEndpoint = null;
            string tokenEndpoint = null;
            string issuer = null;

            // Validate endpoints using HttpClient
            using (var http = new HttpClient())
            {
                // The request is capped at 15 seconds, and a timeout surfaces as an exception from
                // the blocking wait below.
                http.Timeout = TimeSpan.FromSeconds(15);
                // The async call is waited on synchronously because the method and its callers are
                // synchronous.
                var response = http.GetAsync(url).GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode)
                    throw new Exception($"Unable to retrieve OpenID metadata from '{url}'. Status: {response.StatusCode}");

                var json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                // Content that is not a JSON object makes JObject.Parse throw, and that exception
                // propagates.
                var obj = JObject.Parse(json);

                var auth = (string)obj["authorization_endpoint"];
                var token = (string)obj["token_endpoint"];
                var iss = (string)obj["issuer"];

                // Only these two endpoints are required. A missing issuer is allowed and leaves
                // IssuerEndpoint null.
                if (string.IsNullOrWhiteSpace(auth) || string.IsNullOrWhiteSpace(token))
                    throw new Exception("OpenID metadata did not contain required endpoints (authorization_endpoint, token_endpoint).");

                authorizationEndpoint = auth;
                tokenEndpoint = token;
                issuer = iss;

                return new OidcMetadata()
                {
                    MetadataUrl = url,
                    AuthorizationEndpoint = authorizationEndpoint,
                    TokenEndpoint = tokenEndpoint,
                    IssuerEndpoint = issuer
                };
            }
        }

        /// <summary>
        /// This is a yes/no probe: every failure, whether HTTP, timeout, parse or missing
        /// endpoints, becomes false. It does not update the cached metadata.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public bool ValidateOIDCAuthority(string authority)
        {
            try
            {
                var metadata = FetchAndValidateOidcMetadata(authority);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region OAuth

        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public Guid CreateOIDCResource(string metadataEndpoint, string clientId)
        {
            if (string.IsNullOrWhiteSpace(metadataEndpoint))
                throw new ArgumentNullException("metadataEndpoint");
            if (string.IsNullOrWhiteSpace(clientId))
                throw new ArgumentNullException("clientId");

            // The endpoints come from the cached discovery result, not from the metadataEndpoint
            // argument.
            var oauthResource = new Security.OAuth.OAuthResource
            {
                ResourceType = "Bearer Token",
                ResourceName = "OIDC",
                AuthorizationEndpoint = _oidcMetadata.AuthorizationEndpoint,
                TokenEndpoint = _oidcMetadata.TokenEndpoint,
                MetadataEndpoint = _oidcMetadata.MetadataUrl,
                UseHostServerAuthorizationEndpoint = false
            };

            var mgmt = new Security.OAuth.ManagementService(BrokerBase);

            Guid resourceId;
            try
            {
                // check if it already exists
                var existing = mgmt.GetOAuthResource("OIDC");
                if (existing == null)
                {
                    resourceId = mgmt.AddOAuthResource2(oauthResource);
                }
                else
                {
                    resourceId = existing.ResourceID;
                    oauthResource.ResourceID = resourceId;
                    mgmt.UpdateOAuthResource(oauthResource);
                }
            }
            catch (Exception resourceEx)
            {
                throw new Exception("Failed to create OAuth resource.", resourceEx);
            }

            // Add ClientID parameter value for the resource
            try
            {
                // This fixed type parameter ID is what marks the stored value as the ClientID for
                // the resource.
                Guid clientIdTypeParameterId = new Guid("07415F1E-63D3-4B55-B18C-FF9AA5EC6E8E");

                using (var connection = new K2Connection<SourceCode.Security.OAuth.OAuthManagement>(BrokerBase))
                {
                    var resourceValue = new SourceCode.Security.OAuth.OAuthResourceValueEx
                    {
                        AuthorizationValue = null,
                        ParameterName = null,
                        RefreshValue = null,
                        ResourceName = oauthResource.ResourceName,
                        TokenValue = clientId,
                        TypeParameterID = clientIdTypeParameterId,
                        ResourceID = resourceId,
                        ResourceType = oauthResource.ResourceType
                    };

                    connection.Server.AddOAuthResourceValue(resourceValue);
                }
            }
            catch (System.Reflection.TargetInvocationException tiex)
            {
                // Errors raised through reflection are unwrapped so the caller sees the underlying
                // exception. Because this catch comes first, they are not also wrapped by the
                // catch below.
                throw tiex.InnerException ?? tiex;
            }
            catch (Exception valueEx)
            {
                throw new Exception("Failed to add OAuth resource parameter value (ClientID).", valueEx);
            }

            return resourceId;
        }


        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public string GetIdaClientId()
        {
            var conf = BrokerBase.ServerMarshaling.GetConfigurationManagerContext();
            var clientId = conf.GetVariable("[IDA_CLIENTID]");
            // A missing or blank variable throws rather than returning empty.
            if (string.IsNullOrWhiteSpace(clientId))
                throw new Exception("IDA_CLIENTID is not set on the Host Server.");
            return clientId;
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public string GetIdaAuthority()
        {
            var conf = BrokerBase.ServerMarshaling.GetConfigurationManagerContext();
            var authority = conf.GetVariable("[IDA_AUTHORITY]");
            if (string.IsNullOrWhiteSpace(authority))
                throw new Exception("IDA_AUTHORITY is not set on the Host Server.");
            return authority.TrimEnd('/');
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public string GetIdaClientSecret()
        {
            var conf = BrokerBase.ServerMarshaling.GetConfigurationManagerContext();
            var secret = conf.GetVariable("[IDA_CLIENTSECRET]");
            // The stored secret is only checked for presence. The mask is returned instead, and
            // UpsertHostServerOIDCConfig recognises the mask and keeps the stored value.
            if (string.IsNullOrWhiteSpace(secret))
                throw new Exception("IDA_CLIENTSECRET is not set on the Host Server.");
            return DataMask;
        }

        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public string GetK2URL()
        {
            var environmentMgmt = new Environment.ManagementService(BrokerBase);
            var environmentID = environmentMgmt.GetDefaultEnvironment().ID;

            var environmentFields = environmentMgmt.GetEnvironmentFields(environmentID);

            // The match picks the first default field whose name contains "Web Service URL";
            // string.Contains here is case-sensitive.
            var environmentField = environmentFields
                .Where(x => x.Name.Contains("Web Service URL") && x.IsDefault)
                .FirstOrDefault();

            return environmentField.Value;
        }

        #endregion

        #region Update Web.configs
        /// <summary>
        /// The key must already exist in appSettings, because the indexer is used to set the value
        /// rather than to add an entry. The file is saved immediately with only changed sections
        /// written.
        /// </summary>
        private void UpdateAppSettingSection(Configuration conf, String key, String value)
        {
            var section = (AppSettingsSection)conf.GetSection("appSettings");

            section.Settings[key].Value = value;

            conf.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Each call saves at once, so a file touched by both helpers is saved twice.
        /// </summary>
        private void UpdateAuthenticationMode(Configuration conf, AuthenticationMode mode)
        {
            var section = (AuthenticationSection)conf.GetSection("system.web/authentication");

            section.Mode = mode;

            conf.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// The method reports true only when the server table holds more than one row.
        /// </summary>
        private bool CheckIfMultiserver()
        {
            bool multiserver = false;

            //resolves winfo_k2 issue, IMPORTANT DO NOT REMOVE
            using (var silentContext = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var connectionSettings = Data.DatabaseContext.CreateDacSettings();
                using (var dac = new SourceCode.Data.Dac(connectionSettings))
                {
                    var reader = dac.ExecuteReader(CommandType.Text,
                        "SELECT COUNT(*) AS [Count] FROM [HostServer].[Server]");

                    // COUNT(*) returns a single row, so this loop reads once.
                    while (reader.Read())
                    {
                        if (Convert.ToInt32(reader["Count"]) > 1)
                        {
                            multiserver = true;
                        }
                    }
                }
            }

            return multiserver;
        }

        /// <summary>
        /// The two parts are joined as plain strings, so installLocation must end with a path
        /// separator: "D:\App\" plus "WebServices\ViewFlow\Web.config" works, while "D:\App" would
        /// not.
        /// </summary>
        private ExeConfigurationFileMap BuildConfigurationFileMap(string installLocation, string path)
        {
            return new ExeConfigurationFileMap()
            {
                ExeConfigFilename = installLocation + path
            };
        }

        /// <summary>
        /// Switches five web applications together: enable sets authentication mode None and turns
        /// the app setting on, and disable restores Forms and turns it off. The files are edited
        /// one after another, so an exception midway leaves the earlier files already saved, and
        /// the exception propagates without a report.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        public OIDCConfigUpdateReport UpdateOIDCConfig(bool enable)
        {
            var report = new OIDCConfigUpdateReport();

            // The cluster flag is only reported back. The edits below touch files under this
            // server's install directory alone.
            if (CheckIfMultiserver())
                report.isCluster = true;
            else
                report.isCluster = false;

            //resolves winfo_k2 issue, IMPORTANT DO NOT REMOVE
            using (var silentContext = System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // The install directory comes from the host server variable and is the base of
                // every path below.
                var installLocation = BrokerBase.ServerMarshaling.GetConfigurationManagerContext().GetVariable("[INSTALLDIR]");

                // Runtime Web.config
                Configuration conf = ConfigurationManager.OpenMappedExeConfiguration(BuildConfigurationFileMap(installLocation, @"CALRELIO smartforms Runtime\Web.config"), ConfigurationUserLevel.None);

                if (enable)
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.None);
                    UpdateAppSettingSection(conf, "owin:AutomaticAppStartup", "true");
                }
                else
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.Forms);
                    UpdateAppSettingSection(conf, "owin:AutomaticAppStartup", "false");
                }

                // Designer Web.config
                conf = ConfigurationManager.OpenMappedExeConfiguration(BuildConfigurationFileMap(installLocation, @"CALRELIO smartforms Designer\Web.config"), ConfigurationUserLevel.None);

                if (enable)
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.None);
                    UpdateAppSettingSection(conf, "owin:AutomaticAppStartup", "true");
                }
                else
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.Forms);
                    UpdateAppSettingSection(conf, "owin:AutomaticAppStartup", "false");
                }

                // K2Api Web.config
                conf = ConfigurationManager.OpenMappedExeConfiguration(BuildConfigurationFileMap(installLocation, @"WebServices\K2Api\Web.config"), ConfigurationUserLevel.None);

                if (enable)
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.None);
                    UpdateAppSettingSection(conf, "owin:AutomaticAppStartup", "true");
                }
                else
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.Forms);
                    UpdateAppSettingSection(conf, "owin:AutomaticAppStartup", "false");
                }

                // Designer k2 workflow/ Web.config
                conf = ConfigurationManager.OpenMappedExeConfiguration(BuildConfigurationFileMap(installLocation, @"CALRELIO smartforms Designer\CALRELIO workflow Designer\Web.config"), ConfigurationUserLevel.None);

                // This application is toggled through an isOIDC app setting rather than the
                // startup setting the others use.
                if (enable)
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.None);
                    UpdateAppSettingSection(conf, "isOIDC", "true");
                }
                else
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.Forms);
                    UpdateAppSettingSection(conf, "isOIDC", "false");
                }

                // ViewFlow Web.config
                conf = ConfigurationManager.OpenMappedExeConfiguration(BuildConfigurationFileMap(installLocation, @"WebServices\ViewFlow\Web.config"), ConfigurationUserLevel.None);

                if (enable)
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.None);
                    UpdateAppSettingSection(conf, "owin:AutomaticAppStartup", "true");
                }
                else
                {
                    UpdateAuthenticationMode(conf, AuthenticationMode.Forms);
                    UpdateAppSettingSection(conf, "owin:AutomaticAppStartup", "false");
                }
            }

            // The status is set only after all five files have been saved.
            report.UpdateStatus = "Successful";

            return report;
        }
        #endregion
    }

    /// <summary>
    /// The result returned to the caller of UpdateOIDCConfig: whether the server table lists more
    /// than one server, and a status that is set only on success.
    /// </summary>
    public class OIDCConfigUpdateReport
    {
        public bool isCluster { get; set; }
        public string UpdateStatus { get; set; }
    }
}
