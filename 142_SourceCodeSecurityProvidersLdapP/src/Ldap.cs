/*
 * Implements a hosted security provider that looks up users and groups in an LDAP directory and
 * authenticates users by binding with their own credentials. Init(label, authInit) must run first,
 * because it stores the settings that nearly every other member reads and the static label that
 * User uses to qualify IDs. Each public lookup opens its own connection through
 * CreateLdapConnection. It builds a filter from configured format strings plus escaped property
 * values and runs it through RunSearch or RunSearchPaged. ApplyAttributeProperties turns each
 * entry into a property dictionary, which is then wrapped in a User or Group. User and group
 * searches call GetUser, GetGroup and the primary-group helpers, and each of these opens further
 * connections of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;

namespace SourceCode.Security.Providers.LdapProvider.Trusted
{
    public class Ldap : IHostableSecurityProvider
    {
        #region Private members

        /// <summary>
        /// Set only by Init(serviceMarshalling, serverMarshaling) and cleared by Unload. Every log
        /// call checks it for null, so the provider runs without a logger.
        /// </summary>
        Logger _logger;
        /// <summary>
        /// Static, so it is shared by every instance: the last Init(label, authInit) call wins, and
        /// User reads it to qualify UserID and GroupID.
        /// </summary>
        internal static string _label;
        /// <summary>
        /// Deserialized settings. They stay null until Init(label, authInit) receives a non-empty
        /// string, and nearly every member dereferences them without a check.
        /// </summary>
        LdapAuthInitSettings _authInit;
        /// <summary>
        /// Cache behind LdapConnectionNetworkCredentials. It is built on first use and kept for the
        /// instance's lifetime, so later Init calls do not change the connect credentials.
        /// </summary>
        NetworkCredential _ldapConnectionNetworkCredentials;
        private const string _primaryGroupToken = "primaryGroupToken";

        private NetworkCredential LdapConnectionNetworkCredentials
        {
            get
            {
                if (_ldapConnectionNetworkCredentials == null)
                {
                    // Integrated mode uses the process's default network credentials; otherwise
                    // the configured service account name and password are used.
                    if (_authInit.LdapConnection.LdapConnectIntegrated)
                    {
                        _ldapConnectionNetworkCredentials = CredentialCache.DefaultNetworkCredentials;
                    }
                    else
                    {
                        _ldapConnectionNetworkCredentials = new NetworkCredential(_authInit.LdapConnection.LdapConnectUserName, _authInit.LdapConnection.LdapConnectUserPassword);
                    }
                }

                return _ldapConnectionNetworkCredentials;
            }
        }

        private object GetSingleLdapValue(string distinguishedName, string searchQuery, string property, LdapConnection connection)
        {
            // An empty DN returns null without searching. Otherwise a base-scope search reads only
            // the entry at that DN and returns the first value of the property, or null when the
            // entry or property is missing. ApplyAttributeProperties relies on that null to keep
            // the unresolved value.
            if (!String.IsNullOrEmpty(distinguishedName))
            {
                System.DirectoryServices.Protocols.SearchResponse response = RunSearch(distinguishedName, searchQuery, SearchScope.Base, null, connection);

                if (response != null && response.Entries.Count > 0 && response.Entries[0].Attributes.Contains(property))
                {
                    return response.Entries[0].Attributes[property][0];
                }
            }

            return null;
        }

        private static string GetMultilineStringAttributeValue(DirectoryAttribute attribute)
        {
            StringBuilder buff = new StringBuilder();
            // Values are appended with no separator, so the values "ab" and "cd" give "abcd".
            for (int j = 0; j < attribute.Count; j++)
            {
                buff.Append(attribute[j]);
            }

            return buff.ToString();
        }

        /// <summary>
        /// Builds the property dictionary for one entry, one key per mapping in list order; a
        /// duplicate K2Name makes Dictionary.Add throw. isFull enables the FullOnly reference
        /// lookups through connection, which must still be open. The result always holds a
        /// DistinguishedName key.
        /// </summary>
        internal Dictionary<string, object> ApplyAttributeProperties(SearchResultEntry entry, Collection<K2LdapMapping> mappings, bool isFull, LdapConnection connection)
        {
            Dictionary<string, object> attributes = new Dictionary<string, object>();

            foreach (K2LdapMapping m in mappings)
            {
                // A mapping without an LdapName takes the entry's DN as its value.
                if (string.IsNullOrEmpty(m.LdapName))
                {
                    attributes.Add(m.K2Name, entry.DistinguishedName);
                }
                else
                {
                    // It is not an ArrayList
                    if (!string.Equals(m.ObjectType, "System.Collections.ArrayList", StringComparison.OrdinalIgnoreCase))
                    {
                        // A missing or empty attribute leaves the value as an empty string rather
                        // than null.
                        object propertyValue = string.Empty;

                        // Fetch object value
                        if (entry.Attributes.Contains(m.LdapName) && entry.Attributes[m.LdapName].Count > 0)
                        {
                            // Values are joined only for a multiline mapping with more than one
                            // value; otherwise only the first value is kept.
                            if (m.Multiline && entry.Attributes[m.LdapName].Count > 1)
                            {
                                propertyValue = GetMultilineStringAttributeValue(entry.Attributes[m.LdapName]);
                            }
                            else
                            {
                                propertyValue = entry.Attributes[m.LdapName][0];
                            }

                            // Handle byte[] from LDAP (objectSID)
                            if (propertyValue.GetType().Equals(typeof(byte[])) || (string.Equals(m.LdapName, "objectSID", StringComparison.OrdinalIgnoreCase) && propertyValue.GetType().Equals(typeof(string))))
                            {
                                // Binary values are parsed as a SID from offset 0 and replaced by
                                // its S-1-... string form. Bytes that do not form a valid SID
                                // throw ArgumentException.
                                if (propertyValue.GetType().Equals(typeof(byte[])))
                                {
                                    try
                                    {
                                        propertyValue = new SecurityIdentifier((byte[]) entry.Attributes[m.LdapName][0], 0).Value;
                                    }
                                    catch (ArgumentException)
                                    {
                                        // Below protocol version 3 the bytes are decoded as UTF-7
                                        // text; at version 3 or above the raw byte array is kept
                                        // as the value.
                                        if (connection.SessionOptions.ProtocolVersion < 3)
                                        {
                                            // probably an objectGUID not objectSID
                                            propertyValue = Encoding.UTF7.GetString((byte[]) propertyValue);
                                        }
                                    }
                                }
                                else if (propertyValue.GetType().Equals(typeof(string)))
                                {
                                    // An objectSID that arrives as a string is turned back into
                                    // bytes with UTF-8 and then parsed as a SID.
                                    propertyValue = new SecurityIdentifier(Encoding.UTF8.GetBytes(entry.Attributes[m.LdapName][0].ToString().ToCharArray()), 0).Value;
                                }
                            }

                            // Handle reference value, when full and with setting
                            if (isFull && m.FullOnly && !string.IsNullOrEmpty(m.SearchQuery) && !string.IsNullOrEmpty(m.SearchResultProperty))
                            {
                                // The current value, such as a DN, becomes the base of a
                                // base-scope search with SearchQuery, and SearchResultProperty
                                // from the hit replaces it. With no hit the original value stays.
                                propertyValue = GetSingleLdapValue(propertyValue.ToString(), m.SearchQuery, m.SearchResultProperty, connection) ?? propertyValue;
                            }
                        }

                        // Set object value
                        attributes.Add(m.K2Name, propertyValue);
                    }
                    // It is an ArrayList
                    else
                    {
                        // List mappings always get an ArrayList, empty when the attribute is
                        // missing. Each value is resolved on its own when full retrieval applies,
                        // and binary values are not converted as they are in the single-value
                        // branch.
                        ArrayList alData = new ArrayList();
                        if (entry.Attributes.Contains(m.LdapName) && entry.Attributes[m.LdapName].Count > 0)
                        {
                            for (int i = 0; (i < entry.Attributes[m.LdapName].Count); i++)
                            {
                                // Fetch object value
                                object propertyValue = entry.Attributes[m.LdapName][i];

                                // If full, with setting, fetch reference value
                                if (isFull && m.FullOnly && !string.IsNullOrEmpty(m.SearchQuery) && !string.IsNullOrEmpty(m.SearchResultProperty))
                                {
                                    propertyValue = GetSingleLdapValue(propertyValue.ToString(), m.SearchQuery, m.SearchResultProperty, connection) ?? propertyValue;
                                }

                                // Append value to array
                                alData.Add(propertyValue);
                            }
                        }

                        // Set array with values
                        attributes.Add(m.K2Name, alData);
                    }
                }
            }

            // Guarantees the DistinguishedName key that FindGroups and FindUsers read to build
            // member filters. An empty mapped value is replaced by the entry's DN, and a missing
            // key is added.
            if (attributes.ContainsKey("DistinguishedName"))
            {
                if (string.IsNullOrEmpty(attributes["DistinguishedName"].ToString()))
                {
                    attributes["DistinguishedName"] = entry.DistinguishedName;
                }
            }
            else
            {
                attributes.Add("DistinguishedName", entry.DistinguishedName);
            }

            return attributes;
        }

        private string CalculateProviderUserName(string userName, LdapConnection connection)
        {
            // With DN resolution on, the name is looked up under the user base with the user
            // format string; for example, format (uid={0}) and name user1 give (uid=user1). The
            // first hit's DN is returned. With no hit, or with the setting off, the name is
            // returned unchanged for the bind.
            if (_authInit.LdapConnection.LdapResolveAuthenticationUserToDistinguishedName)
            {
                System.DirectoryServices.Protocols.SearchResponse response = RunSearch(_authInit.LdapUserBaseObject, String.Format(CultureInfo.InvariantCulture, _authInit.LdapUserSearchFormatString, EscapeSpecialCharacters(userName)), _authInit.LdapConnection.LdapScope, String.Empty, connection);

                if (response.Entries.Count > 0)
                {
                    return response.Entries[0].DistinguishedName;
                }
            }

            return userName;
        }

        private static string EscapeSpecialCharacters(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Leading and trailing asterisks are kept as wildcards while inner ones are
                // escaped. A lone "*" counts only as leading, so it comes back as "*".
                bool removeBefore = input.StartsWith("*", StringComparison.OrdinalIgnoreCase);
                bool removeAfter = input.Length > 1 && input.EndsWith("*", StringComparison.OrdinalIgnoreCase);

                input = removeBefore ? input.Remove(0, 1) : input;
                input = removeAfter ? input.Remove(input.Length - 1, 1) : input;

                // Backslash is escaped first so that the backslashes added by the later
                // replacements are not escaped again. For example, *a(b* becomes *a\28b*.
                input = input.Replace("\\", "\\5C").Replace("*", "\\2A").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");

                input = (removeBefore ? "*" : String.Empty) + input + (removeAfter ? "*" : String.Empty);
            }
            return input;
        }

        private static string GenerateLdapSearchQuery(string K2Name, string value, Collection<K2LdapMapping> mappings)
        {
            // The first mapping whose K2Name matches case-insensitively gives a (LdapName=value)
            // clause. Keys with no mapping return an empty string and so drop out of the filter.
            // The value is inserted as given, so callers escape it first.
            foreach (K2LdapMapping m in mappings)
            {
                if (string.Equals(m.K2Name, K2Name, StringComparison.OrdinalIgnoreCase))
                {
                    return "(" + m.LdapName + "=" + value + ")";
                }
            }
            return String.Empty;
        }

        private System.DirectoryServices.Protocols.SearchResponse RunSearch(string baseObject, string query, System.DirectoryServices.Protocols.SearchScope scope, string extraData, System.DirectoryServices.Protocols.LdapConnection connection)
        {
            return RunSearch(baseObject, query, scope, extraData, connection, null);
        }

        private System.DirectoryServices.Protocols.SearchResponse RunSearch(string baseObject, string query, System.DirectoryServices.Protocols.SearchScope scope, string extraData, System.DirectoryServices.Protocols.LdapConnection connection, params string[] attributeList)
        {
            var request = SetupSearchRequest(baseObject, query, scope, extraData, connection, attributeList);
            // The cast assumes a search request is answered with a SearchResponse; errors reported
            // by the server surface as exceptions from SendRequest.
            return (System.DirectoryServices.Protocols.SearchResponse)connection.SendRequest(request);
        }

        private System.DirectoryServices.Protocols.SearchRequest SetupSearchRequest(string baseObject, string query, System.DirectoryServices.Protocols.SearchScope scope, string extraData, System.DirectoryServices.Protocols.LdapConnection connection, params string[] attributeList)
        {
            System.DirectoryServices.Protocols.SearchRequest request = null;
            // A null list becomes an empty one, and an empty attribute list asks the server for
            // all attributes.
            if (attributeList == null)
            {
                request = new System.DirectoryServices.Protocols.SearchRequest(baseObject, query, scope, new string[] { });
            }
            else
            {
                request = new System.DirectoryServices.Protocols.SearchRequest(baseObject, query, scope, attributeList);
            }

            // LdapTimeout is in seconds; zero or less leaves the default time limit.
            if (_authInit.LdapConnection.LdapTimeout > 0)
            {
                request.TimeLimit = new TimeSpan(0, 0, _authInit.LdapConnection.LdapTimeout);
            }

            int searchSizeLimit;
            // extraData acts as a size limit only when it parses as an integer. For example, "500"
            // caps the search at 500 entries, while text such as the SYNC_LEGACY_NOT_FULL marker
            // is ignored here.
            if (!string.IsNullOrEmpty(extraData) && int.TryParse(extraData, NumberStyles.Integer, CultureInfo.InvariantCulture, out searchSizeLimit))
            {
                request.SizeLimit = searchSizeLimit;
            }

            return request;
        }

        /// <summary>
        /// Hands each entry to addEntry as it arrives, so callers build their results page by page.
        /// With LdapPageSize above zero it adds a paging control and a domain-scope option and
        /// resends the same request object with each returned cookie.
        /// </summary>
        private void RunSearchPaged(string baseObject, string query, System.DirectoryServices.Protocols.SearchScope scope, string extraData, LdapConnection connection, Action<SearchResultEntry> addEntry)
        {
            System.DirectoryServices.Protocols.SearchRequest request = SetupSearchRequest(baseObject, query, scope, extraData, connection);

            PageResultRequestControl pageRequest = null;
            bool isPaged = _authInit.LdapConnection.LdapPageSize > 0;
            if (isPaged)
            {
                pageRequest = new PageResultRequestControl(_authInit.LdapConnection.LdapPageSize);
                request.Controls.Add(pageRequest);

                var searchOptions = new SearchOptionsControl(SearchOption.DomainScope);
                request.Controls.Add(searchOptions);
            }

            bool moreCookies = true;
            do
            {
                System.DirectoryServices.Protocols.SearchResponse response = (System.DirectoryServices.Protocols.SearchResponse)connection.SendRequest(request);

                if (response != null && response.Entries.Count > 0)
                {
                    PageResultResponseControl pageResponse = null;

                    // Enumerate the entries
                    foreach (SearchResultEntry entry in response.Entries)
                    {
                        addEntry(entry);
                    }

                    // Setup for paging
                    if (isPaged)
                    {
                        // Assumes the paging response control is the first control in the
                        // response. Its cookie is copied into the request so that the next
                        // SendRequest returns the following page.
                        pageResponse = (PageResultResponseControl)response.Controls[0];
                        pageRequest.Cookie = pageResponse.Cookie;
                    }

                    // Determine to try again
                    if (!isPaged || pageResponse.Cookie.Length == 0)
                    {
                        // An empty cookie marks the last page; without paging, a single response
                        // is the whole result.
                        moreCookies = false;
                    }
                }
                else
                {
                    // A null or empty response ends the loop even when paging, so an empty page
                    // stops retrieval whatever its cookie.
                    moreCookies = false;
                }
            } while (moreCookies);
        }

        /// <summary>
        /// Returns a configured connection that the caller owns and must dispose; every caller here
        /// wraps it in using. The port is passed only when above zero; otherwise the identifier
        /// takes the server string alone.
        /// </summary>
        private System.DirectoryServices.Protocols.LdapConnection CreateLdapConnection()
        {
            LdapDirectoryIdentifier id;
            if (_authInit.LdapConnection.LdapServerPort <= 0)
            {
                id = new LdapDirectoryIdentifier(_authInit.LdapConnection.LdapServer);
            }
            else
            {
                id = new LdapDirectoryIdentifier(_authInit.LdapConnection.LdapServer, _authInit.LdapConnection.LdapServerPort);
            }

            System.DirectoryServices.Protocols.LdapConnection connection = new System.DirectoryServices.Protocols.LdapConnection(id);

            try
            {
                connection.SessionOptions.ProtocolVersion = _authInit.LdapConnection.LdapProtocolVersion;

                if (_authInit.LdapConnection.LdapSsl)
                {
                    connection.SessionOptions.SecureSocketLayer = true;
                    // Certificate checks go through ServerCallback, which reads the certificate
                    // path from the current settings.
                    connection.SessionOptions.VerifyServerCertificate = ServerCallback;
                }

                connection.AuthType = _authInit.LdapConnection.LdapAuthTypeConnect;
                // Connects with the service credentials; AuthenticateUser replaces them with the
                // user's before its own bind.
                connection.Credential = LdapConnectionNetworkCredentials;

                //If AutoBind is disabled, perform the default bind
                if (!_authInit.LdapConnection.LdapAutoBind)
                {
                    // With AutoBind off the bind happens here, so bad service credentials fail at
                    // creation; with it on, binding waits for the first request.
                    connection.Bind();
                }
            }
            catch
            {
                // Any failure during setup disposes the connection before rethrowing, so a
                // half-configured connection is not returned.
                if (connection != null)
                {
                    connection.Dispose();
                }

                throw;
            }
            return connection;
        }
        #endregion

        #region Public Members

        [Obsolete("Not used, returns false.")]
        public bool RequiresAuthentication()
        {
            return false;
        }

        public void Init(SourceCode.Hosting.Server.Interfaces.IServiceMarshalling serviceMarshalling, SourceCode.Hosting.Server.Interfaces.IServerMarshaling serverMarshaling)
        {
            // The logger is fetched only when serverMarshaling is non-null. serviceMarshalling is
            // then asked whether a Logger service is hosted under its type name.
            if (serverMarshaling != null)
            {
                if (serviceMarshalling.IsServiceHosted(typeof(Logger).ToString()))
                {
                    _logger = (Logger)serviceMarshalling.GetHostedService(typeof(Logger).ToString());
                }
            }

            if (_logger != null)
            {
                _logger.LogMessage(GetType().ToString() + ".Init", 1006, GetType().ToString());
            }
        }

        public void Unload()
        {
            // After Unload logging stops, but the settings stay and lookups keep working.
            _logger = null;
        }

        /// <summary>
        /// Returns false for an empty name or password. A failed bind throws instead of returning
        /// false, so true means the bind succeeded.
        /// </summary>
        public bool AuthenticateUser(String userName, String password, String extraData)
        {
            bool rtnValue = false;

            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return false;
            }

            if (_logger != null)
            {
                _logger.LogDebugMessage(GetType().ToString() + ".AuthenticateUser", String.Format(CultureInfo.InvariantCulture, "Authenticating {0}:{1}", _label, userName));
            }

            // The connection is created, and possibly bound, with the service account first.
            using (System.DirectoryServices.Protocols.LdapConnection connection = CreateLdapConnection())
            {
                connection.AuthType = _authInit.LdapConnection.LdapAuthTypeAuthenticateUser;
                // The DN lookup inside CalculateProviderUserName runs on this connection before
                // the user credential is assigned, so it uses the service credentials.
                connection.Credential = new NetworkCredential(this.CalculateProviderUserName(userName, connection), password);

                //Always bind with the user's credentials
                connection.Bind();
                rtnValue = true;
            }
            return rtnValue;
        }

        /// <summary>
        /// Serves as the VerifyServerCertificate callback when SSL is on. With no certificate path
        /// it accepts any non-null certificate whose chain passes X509Certificate2.Verify. With a
        /// path it accepts only a certificate equal to the one in that file, which is read on every
        /// call.
        /// </summary>
        public bool ServerCallback(LdapConnection connection, X509Certificate certificate)
        {
            if (string.IsNullOrEmpty(_authInit.LdapConnection.LdapServerCertificatePath))
            {
                return certificate != null && new X509Certificate2(certificate).Verify();
            }

            X509Certificate serverCertificate = X509Certificate.CreateFromCertFile(_authInit.LdapConnection.LdapServerCertificatePath);
            if (serverCertificate.Equals(certificate))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Must run before any lookup. A null or empty authInit leaves the earlier settings in
        /// place, or none on the first call.
        /// </summary>
        public void Init(String label, String authInit)
        {
            _label = label;

            if (!String.IsNullOrEmpty(authInit))
            {
                _authInit = LdapAuthInitSettings.DeserializeLdapAuthInit(authInit);
            }
        }

        [Obsolete("Use AuthenticateUser method")]
        public String Login(String connectionString)
        {
            throw new NotImplementedException("LdapProvider.Login");
        }

        public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties)
        {
            return this.FindGroups(userName, properties, null);
        }

        public IGroupCollection FindGroups(String userName, IDictionary<String, Object> properties, String extraData)
        {
            try
            {
                GroupCollection foundGroups = new GroupCollection();

                // The name is normalized through FQName, and its FullName is what the searches
                // use.
                userName = new FQName(userName).FullName;

                using (System.DirectoryServices.Protocols.LdapConnection connection = CreateLdapConnection())
                {
                    //Find groups with user group membership
                    string query2 = String.Empty;

                    // Each non-empty property becomes an escaped clause through the group
                    // mappings, and keys without a mapping add nothing. properties must not be
                    // null.
                    foreach (String key in properties.Keys)
                    {
                        if (properties[key] != null && !String.IsNullOrEmpty(properties[key].ToString()))
                        {
                            query2 += GenerateLdapSearchQuery(key, EscapeSpecialCharacters(properties[key].ToString()), _authInit.LdapGroupAttributes);
                        }
                    }

                    // may have to set bit if the DistinguishedName is blank
                    bool userAuthorized = true;

                    if (!String.IsNullOrEmpty(userName))
                    {
                        IUser user = GetUser(userName);
                        // The primary group name is derived from the user's own attributes and
                        // added ahead of the member search results. GetUser and this call each
                        // open their own connection.
                        string primaryGroupId = this.GetPrimaryGroupIdForUser(userName);

                        if (!string.IsNullOrEmpty(primaryGroupId))
                        {
                            foundGroups.Add(GetGroup(primaryGroupId));
                        }

                        if (user != null && user.Properties != null && user.Properties.ContainsKey("DistinguishedName"))
                        {
                            // The DN is escaped before it is inserted into the member filter.
                            query2 += String.Format(CultureInfo.InvariantCulture, _authInit.LdapGroupMemberSearchFormatString, EscapeSpecialCharacters(user.Properties["DistinguishedName"].ToString()));
                        }
                        else
                        {
                            // An unknown user skips the member search, so the result holds at most
                            // the primary group.
                            userAuthorized = false;
                        }
                    }

                    // The filter wraps the group format with * as the name, the property clauses
                    // and the member clause. For example, (&(objectClass=group)(cn={0})) with
                    // member format (member={0}) gives
                    // (&(&(objectClass=group)(cn=*))(member=...)).
                    if (userAuthorized)
                    {

                        Action<SearchResultEntry> addEntry = (x =>
                        {
                            // Groups are read in full mode, so FullOnly reference lookups run on
                            // this still-open connection.
                            foundGroups.Add(new Group(ApplyAttributeProperties(x, _authInit.LdapGroupAttributes, true, connection)));
                        });

                        //Do query
                        RunSearchPaged(_authInit.LdapGroupBaseObject, "(&" + String.Format(CultureInfo.InvariantCulture, _authInit.LdapGroupSearchFormatString, "*") + query2 + ")", _authInit.LdapConnection.LdapScope, extraData, connection, addEntry);
                    }
                }
                return foundGroups;
            }
            catch (Exception ex)
            {
                // Every failure is logged when a logger exists and then rethrown unchanged.
                if (_logger != null)
                {
                    _logger.LogMessage("LdapProvider.FindGroups", 65001L, ex.Message);
                }
                throw;
            }
        }

        public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties)
        {
            return this.FindUsers(groupName, properties, null);
        }

        public IUserCollection FindUsers(String groupName, IDictionary<String, Object> properties, String extraData)
        {
            try
            {
            // Full retrieval is off only when extraData contains the SYNC_LEGACY_NOT_FULL marker,
            // in any letter case; then FullOnly reference lookups are skipped for every user.
            bool fullRetreival = extraData == null || extraData.IndexOf(SYNC_LEGACY_NOT_FULL, StringComparison.OrdinalIgnoreCase) == -1;
            
            UserCollection foundUsers = new UserCollection();
            groupName = new FQName(groupName).FullName;

            using (System.DirectoryServices.Protocols.LdapConnection connection = CreateLdapConnection())
            {
                // if the manager is set to anything, then GetUser it and query based on their DN
                StringBuilder query2 = new StringBuilder();
                foreach (string key in properties.Keys)
                {
                    if (properties[key] != null && !String.IsNullOrEmpty(properties[key].ToString()))
                    {
                        // A Manager value is a user name: that user is looked up, and their
                        // escaped DN becomes the value of the Manager clause.
                        if (string.Equals(key, "Manager", StringComparison.OrdinalIgnoreCase))
                        {
                            object propertyValue = properties[key];

                            if (propertyValue != null)
                            {
                                IUser user = GetUser(propertyValue.ToString());
                                if (user == null)
                                {
                                    // An unknown manager ends the whole search with an empty
                                    // result, not just this clause.
                                    return foundUsers;
                                }

                                // ApplyAttributeProperties always adds this key, so a found user
                                // has it.
                                object userName = user.Properties["DistinguishedName"];
                                if (userName != null)
                                {
                                    query2.Append(GenerateLdapSearchQuery(key, EscapeSpecialCharacters(userName.ToString()), _authInit.LdapUserAttributes));
                                }
                            }
                        }
                        else
                        {
                            object propertyValue = properties[key];
                            if (propertyValue != null)
                            {
                                query2.Append(GenerateLdapSearchQuery(key, EscapeSpecialCharacters(propertyValue.ToString()), _authInit.LdapUserAttributes));
                            }
                        }
                    }
                }

                bool userGroupSet = true;
                string primaryGroupId = string.Empty;
                string groupQuery = string.Empty;

                if (!String.IsNullOrEmpty(groupName))
                {
                    IGroup group = GetGroup(groupName);
                    // The group's primaryGroupToken lets users whose primaryGroupId points at this
                    // group match as well.
                    primaryGroupId = this.GetPrimaryGroupId(groupName);

                    if (group != null && group.Properties != null && group.Properties.ContainsKey("DistinguishedName"))
                    {
                        object distinguishedName = group.Properties["DistinguishedName"];
                        if (distinguishedName != null)
                        {
                            groupQuery = String.Format(CultureInfo.InvariantCulture, _authInit.LdapUserGroupSearchFormatString, EscapeSpecialCharacters(distinguishedName.ToString()));
                        }
                    }
                    else
                    {
                        // An unknown group means no search and an empty result.
                        userGroupSet = false;
                    }
                }

                if (userGroupSet)
                {
                    // For example, groupQuery (memberOf=CN=G1,...) with id 1234 gives
                    // (|(memberOf=CN=G1,...)(primaryGroupId=1234)). Without an id the group clause
                    // is used alone, and with no group name both parts are empty.
                    string memberFilter = string.IsNullOrEmpty(primaryGroupId) ? groupQuery : "(|" + groupQuery + "(primaryGroupId=" + primaryGroupId + "))";
                    // The user format string receives * as the name, so the filter matches all
                    // users, narrowed only by the property and member clauses.
                    string query = "(&" + String.Format(CultureInfo.InvariantCulture, _authInit.LdapUserSearchFormatString, "*") + query2 + memberFilter + ")";

                    Action<SearchResultEntry> addEntry = (x =>
                    {
                        foundUsers.Add(new User(ApplyAttributeProperties(x, _authInit.LdapUserAttributes, fullRetreival, connection)));
                    });

                    //Do query
                    RunSearchPaged(_authInit.LdapUserBaseObject, query, _authInit.LdapConnection.LdapScope, extraData, connection, addEntry);
                }
            }
            return foundUsers;
            }
            catch (Exception ex)
            {
                if (_logger != null)
                {
                    _logger.LogMessage("LdapProvider.FindUsers", 65001L, ex.Message);
                }
                throw;
            }
        }

        public String FormatItemName(String name)
        {
            return name;
        }

        public IGroup GetGroup(string name)
        {
            return this.GetGroup(name, null);
        }

        public IGroup GetGroup(String name, String extraData)
        {
            // Returns the first matching entry only, read in full mode, or null for an empty name
            // or no match. A numeric extraData caps the search size.
            name = new FQName(name).FullName;

            if (!string.IsNullOrEmpty(name))
            {
                using(System.DirectoryServices.Protocols.LdapConnection connection = CreateLdapConnection())
                {
                    System.DirectoryServices.Protocols.SearchResponse response = RunSearch(_authInit.LdapGroupBaseObject, String.Format(CultureInfo.InvariantCulture, _authInit.LdapGroupSearchFormatString, EscapeSpecialCharacters(name)), _authInit.LdapConnection.LdapScope, extraData, connection);
                    if (response != null && response.Entries.Count > 0)
                    {
                        return new Group(ApplyAttributeProperties(response.Entries[0], _authInit.LdapGroupAttributes, true, connection));
                    }
                }
            }
            return null;
        }

        public string GetPrimaryGroupId(string name)
        {
            name = new FQName(name).FullName;

            if (!string.IsNullOrEmpty(name))
            {
                using (System.DirectoryServices.Protocols.LdapConnection connection = CreateLdapConnection())
                {
                    // Uses a fixed samAccountName filter rather than the group format string and
                    // requests only primaryGroupToken. It returns that token as text, or null when
                    // the group or the attribute is absent.
                    System.DirectoryServices.Protocols.SearchResponse response = RunSearch(_authInit.LdapGroupBaseObject, String.Format(CultureInfo.InvariantCulture,"(samAccountName={0})", EscapeSpecialCharacters(name)), _authInit.LdapConnection.LdapScope, null, connection, _primaryGroupToken); 
                    if (response != null && response.Entries.Count > 0)
                    {
                        //Just a Double-Check - make sure the request had folks watch it closer :)
                        if (response.Entries[0].Attributes.Contains(_primaryGroupToken))
                        {
                            return response.Entries[0].Attributes[_primaryGroupToken][0].ToString();
                        }
                        else
                        {
                            //Value not found for onjectclass = computer
                            return null;    
                        }
               
                    }
                }
            }
            return null;
        }

        public string GetPrimaryGroupIdForUser(string name)
        {
            name = new FQName(name).FullName;

            if (!string.IsNullOrEmpty(name))
            {
                using (System.DirectoryServices.Protocols.LdapConnection connection = CreateLdapConnection())
                {
                    // Searches under the group base with the user format string and requests only
                    // primaryGroupId and objectSID; both must be present, or null is returned.
                    // Int32.Parse throws if primaryGroupId is not numeric.
                    System.DirectoryServices.Protocols.SearchResponse response = RunSearch(_authInit.LdapGroupBaseObject, String.Format(CultureInfo.InvariantCulture, _authInit.LdapUserSearchFormatString, EscapeSpecialCharacters(name)), _authInit.LdapConnection.LdapScope, null, connection, "primaryGroupId", "objectSID");
                    if (response != null && response.Entries.Count > 0)
                    {
                        //Just a Double-Check - make sure the request had folks watch it closer :)
                        if (response.Entries[0].Attributes.Contains("primaryGroupId") && response.Entries[0].Attributes.Contains("objectSID"))
                        {
                            // The user's SID with its trailing bytes replaced from primaryGroupId
                            // gives the group SID. getNameFromSid turns that SID into a
                            // samAccountName, which FindGroups passes on to GetGroup.
                            SecurityIdentifier primaryGroupSID = new SecurityIdentifier(createPrimaryGroupSID(Int32.Parse(response.Entries[0].Attributes["primaryGroupId"][0].ToString()),(byte[])response.Entries[0].Attributes["objectSID"][0]), 0);
                            if (primaryGroupSID != null)
                            {
                                //Return the name for the sid
                                return getNameFromSid(primaryGroupSID.Value);
                            }
                        }
                        else
                        {
                            return null;
                        }
               
                    }
                }
            }
            return null;
        }

        //converts the primaryGroupId into a sid for the users primary group.
        //this is inspired by this msdn: 
        //http://msdn.microsoft.com/en-us/library/windows/desktop/aa376575(v=vs.85).aspx
        private byte[] createPrimaryGroupSID(int primaryGroupId, byte[] objectSid)
        {
            byte[] realPrimaryGroupSid = BitConverter.GetBytes(primaryGroupId);
            for (int i = 0; i < (realPrimaryGroupSid.Length - 1); i++)
            {
                long pos = objectSid.Length - (realPrimaryGroupSid.Length - i);
                objectSid.SetValue(realPrimaryGroupSid[i], pos);
            }
            return objectSid;

        }

        private string getNameFromSid(string sid)
        {
            using (System.DirectoryServices.Protocols.LdapConnection connection = CreateLdapConnection())
            {
                // The SID goes into the filter in its string form. This opens a further connection
                // and returns the first hit's samAccountName, or null.
                System.DirectoryServices.Protocols.SearchResponse response = RunSearch(_authInit.LdapGroupBaseObject, String.Format(CultureInfo.InvariantCulture, "(objectSID={0})", sid), _authInit.LdapConnection.LdapScope, null, connection, "samAccountName");
                if (response != null && response.Entries.Count > 0)
                {
                    //Just a Double-Check - make sure the request had folks watch it closer :)
                    if (response.Entries[0].Attributes.Contains("samAccountName"))
                    {
                        return response.Entries[0].Attributes["samAccountName"][0].ToString();
                    }
                    else
                    {
                        //Value not found for onjectclass = computer
                        return null;
                    }
               
                }
            }
            return null;
        }

        public IUser GetUser(string name)
        {
            return this.GetUser(name, null);
        }

        public IUser GetUser(String name, String extraData)
        {
            // Returns the first entry matching the user format string under the user base, read in
            // full mode, or null. FindGroups, FindUsers and the Manager filter all depend on its
            // DistinguishedName property.
            name = new FQName(name).FullName;

            if (!string.IsNullOrEmpty(name))
            {
                using (System.DirectoryServices.Protocols.LdapConnection connection = CreateLdapConnection())
                {
                    System.DirectoryServices.Protocols.SearchResponse response = RunSearch(_authInit.LdapUserBaseObject, String.Format(CultureInfo.InvariantCulture, _authInit.LdapUserSearchFormatString, EscapeSpecialCharacters(name)), _authInit.LdapConnection.LdapScope, extraData, connection);
                    if (response != null && response.Entries.Count > 0)
                    {
                        return new User(ApplyAttributeProperties(response.Entries[0], _authInit.LdapUserAttributes, true, connection));
                    }
                }
            }
            return null;
        }

        public Dictionary<String, String> QueryGroupProperties()
        {
            Dictionary<String, String> info = new Dictionary<string, string>();
            // Maps each K2Name to its ObjectType. A mapping without an ObjectType throws
            // NullReferenceException, and a duplicate K2Name throws on Add.
            foreach (K2LdapMapping map in _authInit.LdapGroupAttributes)
            {
                info.Add(map.K2Name, map.ObjectType.ToString());
            }

            return info;
        }

        public Dictionary<String, String> QueryUserProperties()
        {
            Dictionary<String, String> info = new Dictionary<string, string>();
            // Same contract as QueryGroupProperties, applied to the user mappings.
            foreach (K2LdapMapping map in _authInit.LdapUserAttributes)
            {
                info.Add(map.K2Name, map.ObjectType.ToString());
            }

            return info;
        }

        public ArrayList ResolveQueue(String data)
        {
            throw new NotImplementedException("LdapProvider.ResolveQueue");
        }

        #endregion Public Members
        #region Private consts
        /// <summary>
        /// Marker searched for inside extraData by FindUsers to switch off full retrieval.
        /// </summary>
        private const string SYNC_LEGACY_NOT_FULL = "SYNC_LEGACY_NOT_FULL";
        #endregion
    }
}
