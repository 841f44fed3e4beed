/*
 * Answers group-provider queries against a SharePoint site through a client-side object model
 * context that is created once and held in _context. The queries look up a group, the groups for
 * some properties or for a user, a group's members and containing groups, a single user, and
 * batched members and containers. Each query wraps the shared context in a GroupFunctions or
 * UserFunctions helper. It turns the returned SharePoint Group or User objects into SPGroup,
 * IdentityData or FQName values stamped with the provider name and label given at construction.
 * Member and user results pass through TempPrincipalParser, which skips excluded logins and yields
 * principals that may or may not be resolved. Every failure is logged through GroupProvider.logger
 * and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.Providers.SharePoint.Shared.Parsers;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client;
using Group = Microsoft.SharePoint.Client.Group;
using User = Microsoft.SharePoint.Client.User;

namespace SourceCode.Security.Providers.SharePoint.Shared
{
    internal class SPCsomClient : ISPGroupProviderClient, IDisposable
    {
        /// <summary>
        /// The single context built in the base constructor and used by every query method; Dispose
        /// releases it.
        /// </summary>
        private SourceCode.SharePoint15.Client.Context _context;

        /// <summary>
        /// Provider name and label copied onto every FQName built by getFQN; both stay null when
        /// the shortest constructor is used, and the name is also the source tag passed to
        /// PrepareException in the query methods.
        /// </summary>
        private string _providerName;
        private string _currentLabel;
        /// <summary>
        /// Passed to every TempPrincipalParser; GetContainers also uses it to run the Azure AD
        /// login lookup only when this is false.
        /// </summary>
        private bool _isSharePointOnline;
        private bool _useBackwardsSharePointOnlineBehaviour;
        /// <summary>
        /// Only the parsers created in GetMembers and GetContainers receive this flag; the other
        /// queries use the four-argument parser constructor.
        /// </summary>
        private bool _translateDomainName;
        private Guid _oAuthResourceId = Guid.Empty;

        /// <summary>
        /// Picks the context overload by token: a null or empty accessToken uses the overload
        /// without a token, and any other value uses the token overload. Provider name is not yet
        /// set here, so errors are tagged "SPCsomClient". Any exception is logged and rethrown, so
        /// the caller gets no instance.
        /// </summary>
        public SPCsomClient(string spHostUrl, Guid oAuthResourceId, string accessToken, int serviceTimeOut)
        {
            try
            {
                _oAuthResourceId = oAuthResourceId;
                if (string.IsNullOrEmpty(accessToken))
                {
                    _context = new SourceCode.SharePoint15.Client.Context(spHostUrl, serviceTimeOut);
                }
                else
                {
                    _context = new SourceCode.SharePoint15.Client.Context(spHostUrl, accessToken, serviceTimeOut);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                GroupProvider.logger.LogErrorMessage("1", string.Format("SharePointRoleProvider.GetGroups: Access Denied error - {0}", ExceptionUtils.PrepareException(ex, "SPCsomClient").ToString()));
                throw;
            }
            catch (Exception ex)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetGroups: " + ExceptionUtils.PrepareException(ex, "SPCsomClient").ToString());
                throw;
            }
        }

        /// <summary>
        /// Each richer constructor chains to the previous one, so the context is created before any
        /// optional setting is assigned; settings left out keep their defaults (null strings, false
        /// flags).
        /// </summary>
        public SPCsomClient(string spHostUrl, Guid oAuthResourceId, string accessToken, string providerName, string currentLabel, int serviceTimeOut) : this(spHostUrl, oAuthResourceId, accessToken, serviceTimeOut)
        {
            _providerName = providerName;
            _currentLabel = currentLabel;
        }

        public SPCsomClient(string spHostUrl, Guid oAuthResourceId, string accessToken, string providerName, string currentLabel, int serviceTimeOut, bool isSharePointOnline, bool useBackwardsSharePointOnlineBehaviour) : this(spHostUrl, oAuthResourceId, accessToken, providerName, currentLabel, serviceTimeOut)
        {
            _isSharePointOnline = isSharePointOnline;
            _useBackwardsSharePointOnlineBehaviour = useBackwardsSharePointOnlineBehaviour;
        }

        public SPCsomClient(string spHostUrl, Guid oAuthResourceId, string accessToken, string providerName, string currentLabel, int serviceTimeOut, bool isSharePointOnline, bool useBackwardsSharePointOnlineBehaviour, bool translateDomainName) : this(spHostUrl, oAuthResourceId, accessToken, providerName, currentLabel, serviceTimeOut, isSharePointOnline, useBackwardsSharePointOnlineBehaviour)
        {
            _translateDomainName = translateDomainName;
        }

        public SourceCode.SharePoint15.Client.Context Context
        {
            get { return _context; }
        }

        #region [ ISPGroupProviderClient Implementations ]

        /// <summary>
        /// Normalises groupName through FQName.FullName before the lookup. It returns null when
        /// SharePoint finds no group, otherwise an SPGroup keyed by this client's FQN.
        /// </summary>
        SPGroup ISPGroupProviderClient.GetGroup(string groupName)
        {
            SPGroup group = null;

            try
            {
                GroupFunctions functions = new GroupFunctions(_context);
                FQName fqName = new FQName(groupName);
                var groupData = functions.GetGroup(fqName.FullName, true);
                if (groupData != null)
                {
                    group = bindProperties(groupData);
                }
            }
            catch (Exception ex)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetGroups: " + ExceptionUtils.PrepareException(ex, _providerName).ToString());
                throw;
            }
            return group;
        }

        /// <summary>
        /// Properties with null values are dropped by getMappedProperties. If nothing is left, the
        /// unfiltered GetGroups overload is used, so an empty or all-null filter returns every
        /// group rather than none.
        /// </summary>
        SPGroupCollection ISPGroupProviderClient.GetGroups(IDictionary<string, object> properties)
        {
            try
            {
                Dictionary<string, string> mappedProperties;
                mappedProperties = getMappedProperties(properties);
                GroupFunctions functions = new GroupFunctions(_context);
                Group[] groups;
                if (mappedProperties.Count() == 0)
                {
                    groups = functions.GetGroups();
                }
                else
                {
                    groups = functions.GetGroups(mappedProperties);
                }

                return bindProperties(groups);
            }
            catch (Exception ex)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetGroups: " + ExceptionUtils.PrepareException(ex, _providerName).ToString());
                throw;
            }
        }

        /// <summary>
        /// The caller's user FQN is converted to SharePoint's form by
        /// GroupProvider.K2UserFqnToSPUserFqn before asking which groups the user belongs to.
        /// </summary>
        SPGroupCollection ISPGroupProviderClient.GetGroups(string username)
        {
            try
            {
                UserFunctions functions = new UserFunctions(_context);
                FQName fqName = new FQName(username);
                string spUsername = GroupProvider.K2UserFqnToSPUserFqn(username);
                List<Group> groups = functions.GetGroupsForUser(spUsername);
                return bindProperties(groups.ToArray());
            }
            catch (Exception ex)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetGroups: " + ExceptionUtils.PrepareException(ex, _providerName).ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns member FQN mapped to identity type. Dictionary.Add throws if two resolved
        /// members share an FQN, and that exception is logged and rethrown like any other.
        /// </summary>
        IDictionary<string, IdentityType> ISPGroupProviderClient.GetGroupMembers(string groupName)
        {
            Dictionary<string, IdentityType> spgroupmembers = new Dictionary<string, IdentityType>();
            try
            {
                GroupFunctions functions = new GroupFunctions(_context);
                FQName fqName = new FQName(groupName);
                var result = functions.GetUsersForGroup(fqName.FullName);
                TempPrincipalParser tempPrincipalParser = new TempPrincipalParser(_context,_oAuthResourceId, _isSharePointOnline, _useBackwardsSharePointOnlineBehaviour);
                foreach (var user in result)
                {
                    // Excluded logins are skipped before parsing, and principals the parser cannot
                    // resolve are left out of the result.
                    if (tempPrincipalParser.IsLoginExcluded(user.LoginName))
                        continue;
                    var tempPrincipal = tempPrincipalParser.GetTempPrincipal(user);
                    if (tempPrincipal.Resolved)
                        spgroupmembers.Add(tempPrincipal.FQName.FQN, tempPrincipal.Type);
                }
                return spgroupmembers;
            }
            catch (Exception ex)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetGroups: " + ExceptionUtils.PrepareException(ex, _providerName).ToString());
                throw;
            }
        }

        /// <summary>
        /// The group name is converted by GroupProvider.K2GroupFqnToSPGroupFqn before the lookup.
        /// Each container title is rebuilt through getFQN, so keys carry this client's label and
        /// provider, and every entry is typed Group.
        /// </summary>
        IDictionary<string, IdentityType> ISPGroupProviderClient.GetGroupContainers(string groupName)
        {
            Dictionary<string, IdentityType> spgroupcontainers = new Dictionary<string, IdentityType>();
            try
            {
                GroupFunctions functions = new GroupFunctions(_context);
                string spFriendlyNameGrouName = GroupProvider.K2GroupFqnToSPGroupFqn(groupName);
                var result = functions.GetGroupContainers(spFriendlyNameGrouName, false);
                foreach (var container in result)
                {
                    spgroupcontainers.Add(getFQN(container.Title).FQN, IdentityType.Group);
                }
                return spgroupcontainers;
            }
            catch (Exception ex)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetGroupContainers: " + ExceptionUtils.PrepareException(ex, _providerName).ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns null in two cases: when the name is an excluded login, or when SharePoint
        /// returns no matching user.
        /// </summary>
        IUser ISPGroupProviderClient.GetUser(string userName)
        {
            IUser user = null;
            try
            {
                TempPrincipalParser tempPrincipalParser = new TempPrincipalParser(_context, _oAuthResourceId, _isSharePointOnline, _useBackwardsSharePointOnlineBehaviour);
                if (tempPrincipalParser.IsLoginExcluded(userName))
                    return user;

                //Only FQNize the incoming username if it isn't claims based
                if (!userName.StartsWith("i:0") && !userName.StartsWith("c:0"))
                    userName = new FQName(userName).FullName;

                List<User> users = new UserFunctions(_context).GetUser(userName);
                
                if (users.Count > 0)
                {
                    // Only the first matching user is used when SharePoint returns several.
                    TempPrincipal tempPrincipal = tempPrincipalParser.GetTempPrincipal(users.First());
                    GroupProvider.logger.LogMessage("SPCsomClient.GetUser", 64016L, new string[]
                                {
                                    userName,
                                    tempPrincipal.FQName.FQN,
                                    _context.SiteUrl
                                });

                    // The user is built from the parser's resolved FullName and Label, not from
                    // _currentLabel, so the label can differ from this client's own.
                    user = GroupProvider.getUser(tempPrincipal.FQName.FullName, tempPrincipal.Label);
                }

            }
            catch (Exception ex)
            {
                // Failures are logged with the requested name and site URL, using a message id
                // different from the success log, then rethrown.
                GroupProvider.logger.LogMessage("SPCsomClient.GetUser", 64018L, new string[]
                                    {
                                        userName,
                                        _context.SiteUrl,
                                        ExceptionUtils.PrepareException(ex, _providerName).ToString()
                                    });
                throw;
            }
            return user;
        }
        #endregion
        #region [ Helper Methods ]

        /// <summary>
        /// Null-valued properties are dropped and the rest are stringified. A key equal to "name"
        /// in any letter case becomes SharePoint's "Title"; other keys pass through unchanged.
        /// Example: {"NAME": "Sales", "Owner": null} gives {"Title": "Sales"}. Supplying both
        /// "Name" and "name" makes the second Add("Title") throw.
        /// </summary>
        private Dictionary<string, string> getMappedProperties(IDictionary<string, object> properties)
        {
            Dictionary<string, string> mappedProperties = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> property in properties.Where(prop => prop.Value != null).ToDictionary(prop => prop.Key, prop => prop.Value.ToString()))
            {
                string propertyName = property.Key.ToLower();
                if (propertyName == "name")
                {
                    mappedProperties.Add("Title", property.Value);
                }
                else
                {
                    mappedProperties.Add(property.Key, property.Value);
                }
            }
            return mappedProperties;
        }

        /// <summary>
        /// ID is the full FQN and Name is the FullName of the title wrapped by getFQN. Description
        /// is copied straight from the SharePoint group.
        /// </summary>
        private SPGroup bindProperties(Group group)
        {
            FQName fqn = getFQN(group.Title);
            if (fqn != null)
            {
                return new SPGroup(new Dictionary<string, object>() {
                    {"ID", fqn.FQN},
                    { "Name", fqn.FullName },
                    { "Description", group.Description }});
            }
            return new SPGroup();

        }

        /// <summary>
        /// Maps groups one for one in input order; an empty array gives an empty collection.
        /// </summary>
        private SPGroupCollection bindProperties(Group[] groups)
        {
            SPGroupCollection spGroupCollection = new SPGroupCollection();
            foreach (var item in groups)
            {
                spGroupCollection.Add(bindProperties(item));
            }
            return spGroupCollection;
        }

        /// <summary>
        /// Builds an FQName from this client's label and provider name plus the given name; the FQN
        /// and FullName strings read by callers are derived by FQName itself.
        /// </summary>
        private FQName getFQN(string name)
        {
            FQName fqn;
            fqn = new FQName();
            fqn.Label = this._currentLabel;
            fqn.ProviderName = this._providerName;
            fqn.Name = name;

            return fqn;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the shared context that every query method uses.
        /// </summary>
        public void Dispose()
        {
            if (_context != null)
            {
                _context.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Fetches members for all identities in one GetMembers call, keyed by
        /// FullyQualifiedName.Name, then reads each identity's members back by that same key. A
        /// member is typed Group when SharePoint reports a SecurityGroup principal and User
        /// otherwise.
        /// </summary>
        IDictionary<IdentityReference, ICollection<IdentityData>> ISPGroupProviderClient.GetMembers(IEnumerable<IdentityReference> identities)
        {
            try
            {
                GroupFunctions functions = new GroupFunctions(_context);
                IDictionary<IdentityReference, ICollection<IdentityData>> groupMembers = new Dictionary<IdentityReference, ICollection<IdentityData>>();

                TempPrincipalParser tempPrincipalParser = new TempPrincipalParser(_context, _oAuthResourceId, _isSharePointOnline, _useBackwardsSharePointOnlineBehaviour, _translateDomainName);
                var spGroupMembers = functions.GetMembers(identities.Select(i => i.FullyQualifiedName.Name));

                foreach (var identity in identities)
                {
                    // The entry is created before filtering, so an identity whose members are all
                    // excluded or unresolved still appears with an empty list.
                    groupMembers[identity] = new List<IdentityData>();

                    var members = spGroupMembers[identity.FullyQualifiedName.Name];
                    foreach (var member in members)
                    {
                        if (tempPrincipalParser.IsLoginExcluded(member.LoginName))
                            continue;

                        var tempPrincipal = tempPrincipalParser.GetTempPrincipal(member);
                        if (tempPrincipal.Resolved)
                        {
                            var metaData = new Dictionary<string, object>();
                            metaData.Add("Name", tempPrincipal.FQName.FullName);
                            metaData.Add("Description", string.Empty);
                            metaData.Add("Email", member.Email);

                            groupMembers[identity].Add(new IdentityData(tempPrincipal.FQName, member.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.SecurityGroup ? IdentityType.Group : IdentityType.User, metaData));
                        }
                    }
                }

                return groupMembers;
            }
            catch (Exception ex)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetMembers: " + ExceptionUtils.PrepareException(ex, _providerName).ToString());
                throw;
            }
        }

        /// <summary>
        /// Loads all groups once through GetContainers, then for each identity filters them in
        /// memory with GetSPGroupForName instead of querying SharePoint per identity.
        /// </summary>
        IDictionary<IdentityReference, ICollection<IdentityData>> ISPGroupProviderClient.GetContainers(IEnumerable<IdentityReference> identities)
        {
            try
            {
                UserFunctions functions = new UserFunctions(_context);
                IDictionary<IdentityReference, ICollection<IdentityData>> userContainers = new Dictionary<IdentityReference, ICollection<IdentityData>>();

                var groups = functions.GetContainers();
                TempPrincipalParser tempPrincipalParser = new TempPrincipalParser(_context, _oAuthResourceId, _isSharePointOnline, _useBackwardsSharePointOnlineBehaviour, _translateDomainName);

                foreach (var identity in identities)
                {
                    // Excluded identities still get an entry, but an empty one.
                    userContainers[identity] = new List<IdentityData>();

                    if (tempPrincipalParser.IsLoginExcluded(identity.FullyQualifiedName.FullName))
                        continue;

                    string loginName = identity.FullyQualifiedName.FullName;

                    // On-premises only: when the identity's label maps to the Azure Active
                    // Directory provider and it is a user whose name contains "@", the name is
                    // looked up in SharePoint. If a user is found, its LoginName is used so it can
                    // match group member logins; otherwise the original name is kept.
                    if (!_isSharePointOnline && ((object)GroupProvider.securityManager.GetRoleProviderContext(identity.FullyQualifiedName.Label)).GetType().FullName.Equals("SourceCode.Security.Providers.AzureActiveDirectory.SecurityProvider") && identity.Type == IdentityType.User && identity.FullyQualifiedName.FullName.Contains("@"))
                    {
                        //This is a user, convert the login name to something nice
                        List<User> users = functions.GetUser(identity.FullyQualifiedName.FullName);

                        if (users.Count > 0)
                        {
                            User user = users.First();

                            loginName = user.LoginName;
                        }
                    }

                    IEnumerable<Group> userGroups = null;

                    // For users the login is decoded here and compared against decoded member
                    // logins; other identity types are passed with the login exactly as held.
                    if (identity.Type == IdentityType.User)
                    {
                        userGroups = GetSPGroupForName(tempPrincipalParser, DecodeLoginName(loginName), identity.Type, groups.ToList());                       
                    }
                    else
                    {
                        userGroups = GetSPGroupForName(tempPrincipalParser, loginName, identity.Type, groups.ToList());
                    }

                    foreach (var group in userGroups)
                    {
                        // Container FQNs are built from the group title with this client's label
                        // and provider name.
                        var fqName = getFQN(group.Title);
                        var metaData = new Dictionary<string, object>();
                        metaData.Add("Name", fqName.FullName);
                        metaData.Add("Description", group.Description);
                        metaData.Add("Email", string.Empty);

                        userContainers[identity].Add(new IdentityData(getFQN(group.Title), IdentityType.Group, metaData));
                    }
                }

                return userContainers;
            }
            catch (Exception ex)
            {
                GroupProvider.logger.LogErrorMessage("1", "SharePointRoleProvider.GetContainers: " + ExceptionUtils.PrepareException(ex, _providerName).ToString());
                throw;
            }
        }

        /// <summary>
        /// Returns the groups that contain a principal matching name, compared case-insensitively.
        /// A User identity is matched on each member's decoded LoginName. For any other identity
        /// type, User members are matched on their decoded Title, and other members are first
        /// resolved by the parser, then matched on the decoded resolved LoginName. The break after
        /// a match adds each group at most once.
        /// </summary>
        public IEnumerable<Group> GetSPGroupForName(TempPrincipalParser principalparser, string name, IdentityType identitytype, List<Group> spgroups)
        {
            List<Group> spgroupfiltered = new List<Group>();
            foreach (var spgroup in spgroups)
            {
                foreach (var spgroupuser in spgroup.Users)
                {
                    if (identitytype == IdentityType.User)
                    {
                        if (string.Equals(DecodeLoginName(spgroupuser.LoginName), name, StringComparison.OrdinalIgnoreCase))
                        {
                            spgroupfiltered.Add(spgroup);
                            break;
                        }
                    }
                    else if (spgroupuser.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.User)
                    {
                        if (string.Equals(DecodeLoginName(spgroupuser.Title), name, StringComparison.OrdinalIgnoreCase))
                        {
                            spgroupfiltered.Add(spgroup);
                            break;
                        }
                    }
                    else
                    {
                        // Unresolved principals never match, whatever their login name.
                        TempPrincipal resolved = principalparser.GetTempPrincipal(spgroupuser);
                        if (resolved.Resolved && string.Equals( DecodeLoginName(resolved.LoginName), name, StringComparison.OrdinalIgnoreCase))
                        {
                            spgroupfiltered.Add(spgroup);
                            break;
                        }
                    }
                }
            }
            return spgroupfiltered;
        }


        private string DecodeLoginName(string loginName)
        {
            string result = loginName;

            if (result.Contains("|"))
            {
                string[] splitemt = result.Split('|');
                string res = splitemt.Last();
                if (res.Length > 1)
                {
                    return res;
                }
                else
                {
                    return loginName;
                }
            }

            //Nope? Return full LoginName

            return loginName;
        }
    }
}
