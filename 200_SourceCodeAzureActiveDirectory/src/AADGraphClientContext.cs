/*
 * Wraps a Microsoft Graph client that signs each request with a bearer token, and answers user and
 * group lookups for the hosting server's identity interfaces. The constructor fixes the token, the
 * nested-group setting and the Graph endpoint. It also writes the static security label in
 * AADObjectFactory, which every context shares. Lookups take one of two routes: they turn a
 * property dictionary into an OData filter through AADObjectFactory, or they resolve a name with
 * the Graph client extensions and then walk group membership breadth-first. Each asynchronous
 * Graph call is run to completion with AsyncHelper.RunSync, so every public method blocks until
 * its models are built.
 */
using Microsoft.Graph;
using SourceCode.Azure.ActiveDirectory.Models;
using SourceCode.Azure.ActiveDirectory.Properties;
using SourceCode.Hosting.Server.Interfaces;
using Microsoft.WindowsAzure.ActiveDirectory.GraphHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SourceCode.Azure.ActiveDirectory.GraphClient.Extensions;
using SourceCode.Async;
using Group = Microsoft.Graph.Group;

namespace SourceCode.Azure.ActiveDirectory
{
    public class AADGraphClientContext
    {
        #region Private Members
        
        /// <summary>
        /// Created once in the constructor; every lookup below goes through this client.
        /// </summary>
        private GraphServiceClient _graphConnection;
        #endregion

        /// <summary>
        /// Set only in the constructor and read by the authentication delegate for each outgoing
        /// request.
        /// </summary>
        public string AccessToken { get; private set; }

        /// <summary>
        /// The Graph service root the requests go to.
        /// </summary>
        public string BaseUrl { get { return _graphConnection.BaseUrl; } }

        /// <summary>
        /// Whether the users of a group include those of the groups in it.
        /// </summary>
        public bool ResolveNestedGroups { get; private set; }
        #region Constructors
        public AADGraphClientContext(string accessToken, string securityLabel)
            : this(accessToken, securityLabel, true, null)
        {
        }

        /// <summary>
        /// With a base URL, the Graph requests go there instead of the public Graph service.
        /// </summary>
        public AADGraphClientContext(string accessToken, string securityLabel, bool resolveNestedGroups, string baseUrl)
        {
            // An empty token is rejected as well as null, so a client is never built without a
            // token.
            if (string.IsNullOrEmpty(accessToken))
                throw new ArgumentNullException("accessToken");

            // The security label lands in a static on AADObjectFactory, so the most recently
            // constructed context decides it for all instances.
            AccessToken = accessToken; 
            
            // Configure the HTTP Bearer Authorization Header
            AADObjectFactory.SecurityLabel = securityLabel;
            ResolveNestedGroups = resolveNestedGroups;
            var authenticationProvider =
                new DelegateAuthenticationProvider((requestMessage) =>
                {
                    // The header is rebuilt from AccessToken on each request instead of being
                    // fixed when the client is created.
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
                    return Task.CompletedTask;
                });
            // An empty string counts as no base URL, just like null.
            _graphConnection = string.IsNullOrEmpty(baseUrl) ? new GraphServiceClient(authenticationProvider) : new GraphServiceClient(baseUrl, authenticationProvider);
        }
        #endregion

        #region GetGroup & GetGroups

        public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties)
        {
            return FindGroups(userName, properties, null);
        }

        /// <summary>
        /// With no user name, the properties become a filter over all groups. With a user name, the
        /// result depends only on that user's memberships.
        /// </summary>
        public IGroupCollection FindGroups(string userName, IDictionary<string, object> properties, string extraData)
        {
            AADGroupCollection groupCollection = new AADGroupCollection();
            if (String.IsNullOrEmpty(userName))
            {
                // If no user name is passed in, get the groups matching the properties
                string filterString = AADObjectFactory.BuildFilterGenerator<Group>(AADObjectType.Group, properties);
                // Example: properties {Name: "Sales*"} give the filter startsWith(displayName,
                // 'Sales').
                IEnumerable<Group> aadGroups = AsyncHelper.RunSync(async () => await _graphConnection.Groups.Request().Filter(filterString).GetAsync()).GetEnumerable();
                groupCollection.Convert(aadGroups);
            }
            else
            {
                List<Group> groups = new List<Group>();
                // Resolves the name to a Graph user, because the membership call is addressed by
                // the user's object id.
                User retrievedUser = _graphConnection.GetUserOnFqn(userName);
                
                // GetMemberGroups(false) is Graph's getMemberGroups action with
                // securityEnabledOnly false. It returns the ids of every group the user belongs
                // to, including groups reached through nesting, not only security groups.
                IEnumerable<string> groupIds = AsyncHelper.RunSync(async () => await _graphConnection.Users[string.Format("{0}", retrievedUser.Id)].GetMemberGroups(false).Request().PostAsync()).ToList();

                // Each returned id costs one more Graph lookup to load the full group object.
                foreach(var groupId in groupIds)
                {
                    groups.Add(_graphConnection.GetGroupByObjectId(groupId));
                }
                groupCollection.Convert(groups);
            }
            return groupCollection;
        }

        public IGroup GetGroup(string name)
        {
            return GetGroup(name, null);
        }

        /// <summary>
        /// A Graph not-found error yields null; any other Graph error is rethrown to the caller.
        /// </summary>
        public IGroup GetGroup(string name, string extraData)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            Group group = null;
            try
            {
                group = _graphConnection.GetGroupByFqn(name);
            }
            catch (ServiceException ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    //Not Supposed To Throw Errors in this scenario, return null so lookup smart object works
                    return null;
                }
                else
                {
                    throw ex;

                }
            }

            return AADGroup.CreateNew(group);
        }

        public Dictionary<String, String> QueryGroupProperties()
        {
            return AADObjectFactory.BuildQueryProperties(AADObjectType.Group);
        }

        /// <summary>
        /// Returns the groups reached by walking down the member lists starting from the named
        /// group; the named group itself is never included.
        /// </summary>
        public IGroupCollection GetGroupContainers(String groupName)
        {
            AADGroupCollection groups = new AADGroupCollection();
            groups.Convert(GetGroupContainersRecursive(groupName));
            return groups;
        }

        #region GetGroup Helpers

        /// <summary>
        /// Breadth-first walk: each dequeued group's members are fetched, and every group among
        /// them not seen before is both queued for expansion and added to the result.
        /// </summary>
        private IEnumerable<Group> GetGroupContainersRecursive(String groupName)
        {
            Group group = _graphConnection.GetGroupByFqn(groupName);
            if (group == null)
            {
                // A name that resolves to no group ends the walk with an ArgumentNullException
                // carrying the localized not-found text.
                throw new ArgumentNullException(string.Format(Resources.error_GroupNotFound, groupName));
            }
            Queue<Group> groupQueue = new Queue<Group>();
            HashSet<string> groupOjectIdSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);  //contains the groups already visited
            List<Group> retGroups = new List<Group>();
            
            groupQueue.Enqueue(group);
            // Marking the start group as visited keeps it out of the result even when a nested
            // group lists it as a member.
            groupOjectIdSet.Add(group.Id);
            while(groupQueue.Count>0)
            {
                Group currentGroup = groupQueue.Dequeue();
                // OfType<Group> keeps only the group members; users and other member kinds do not
                // affect this walk.
                var followingGroups = AsyncHelper.RunSync(async () =>
                {
                    var query = await _graphConnection.Groups[string.Format("{0}", currentGroup.Id)].Members.Request().GetAsync();
                    return query;
                }).OfType<Group>();
                if (followingGroups != null)
                {
                    foreach (Group followingGroup in followingGroups)
                    {
                        // The visited check makes cycles terminate. Example: A contains B, and B
                        // contains A and C; the walk from A yields B then C, and A is never
                        // revisited.
                        if (!groupOjectIdSet.Contains(followingGroup.Id))
                        {
                            groupQueue.Enqueue(followingGroup);
                            groupOjectIdSet.Add(followingGroup.Id);
                            retGroups.Add(followingGroup);
                        }
                    }
                }
            }
            return retGroups;
        }

        #endregion

        #endregion

        #region GetUser & GetUsers
        public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties, string extraData)
        {
            return FindUsers(groupName, properties);
        }

        /// <summary>
        /// Only a null groupName selects the filter path; an empty string is treated as a group
        /// name and goes to GetUserInGroup.
        /// </summary>
        public IUserCollection FindUsers(string groupName, IDictionary<string, object> properties)
        {
            AADUserCollection userCollection = new AADUserCollection(_graphConnection);
            IEnumerable<User> aadUsers;
            if (groupName == null){
                string filterString = AADObjectFactory.BuildFilterGenerator<User>(AADObjectType.User, properties);
                // The filter is empty when no properties are given or none map to a Graph property
                // name; then all users are requested without a filter.
                if (String.IsNullOrEmpty(filterString))
                {
                    aadUsers = (AsyncHelper.RunSync(async () => await _graphConnection.Users.Request().GetAsync())).GetEnumerable().ToList();
                }
                else
                {
                    aadUsers = (AsyncHelper.RunSync(async () => await _graphConnection.Users.Request().Filter(filterString).GetAsync())).GetEnumerable().ToList();
                }
            }
            else
            {
                // Membership path: the properties play no part here.
                aadUsers = GetUserInGroup(groupName);
            }
            userCollection.Convert(aadUsers);
            return userCollection;
        }

        public IUser GetUser(string name)
        {
            return GetUser(name, null);
        }

        /// <summary>
        /// A not-found lookup returns null instead of throwing, matching GetGroup.
        /// </summary>
        public IUser GetUser(string name, string extraData)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            User user = null;
            try
            {
                user = _graphConnection.GetUserOnFqn(name);
            }
            catch (ServiceException ex)
            {
                if (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    //Not Supposed To Throw Errors in this scenario, return null so lookup smart object works
                    return null;
                }
                else
                {
                    throw ex;

                }
            } catch (AggregateException ex) when (ex.InnerException is ServiceException) {
                // The lookup can also surface the Graph error wrapped in an AggregateException.
                // Its inner ServiceException gets the same not-found handling, and other status
                // codes rethrow that inner exception unwrapped.
                ServiceException serviceEx = (ServiceException)ex.InnerException;
                if (serviceEx.StatusCode == HttpStatusCode.NotFound) {
                    //Not Supposed To Throw Errors in this scenario, return null so lookup smart object works
                    return null;
                } else {
                    throw serviceEx;

                }
            }

            AADUser aadUser = new AADUser(_graphConnection);
            aadUser.Convert(user);

            return aadUser;
        }

        public Dictionary<String, String> QueryUserProperties()
        {
            return AADObjectFactory.BuildQueryProperties(AADObjectType.User);
        }

        /// <summary>
        /// Breadth-first walk over the named group's members, collecting users. It descends into
        /// nested groups only when ResolveNestedGroups is true.
        /// </summary>
        private IEnumerable<User> GetUserInGroup(String groupName)
        {
            Group group = _graphConnection.GetGroupByFqn(groupName);

            if (group == null)
            {
                throw new ArgumentNullException(string.Format(Resources.error_GroupNotFound, groupName));
            }
            Queue<Group> groupQueue = new Queue<Group>();
            HashSet<string> groupOjectIdSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);  //contains the groups already visited
            HashSet<string> userObjectIdSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);  //ignore the user objects already found
            List<User> retUsers = new List<User>();
            
            groupQueue.Enqueue(group);
            groupOjectIdSet.Add(group.Id);
            while(groupQueue.Count > 0)
            {
                Group currentGroup = groupQueue.Dequeue();
                var currentGroupMembersResult = AsyncHelper.RunSync(async () =>
                {
                    var query = await _graphConnection.Groups[string.Format("{0}", currentGroup.Id)].Members.Request().GetAsync();
                    return query;
                });
                // Each fetched member list is split into users and groups; other member kinds are
                // dropped.
                var users = currentGroupMembersResult.OfType<User>();
                var groups = currentGroupMembersResult.OfType<Group>();

                if (users != null)
                {
                    foreach (User user in users)
                    {
                        // A user reachable through several groups is added once, at its first
                        // encounter, so result order follows the walk.
                        if (!userObjectIdSet.Contains(user.Id))
                        {
                            retUsers.Add(user);
                            userObjectIdSet.Add(user.Id);
                        }
                    }
                }
                // With ResolveNestedGroups false, nothing more is queued, so only direct user
                // members are returned. Example: G holds user u1 and group H, and H holds u1 and
                // u2. True gives u1 and u2; false gives u1.
                if (groups != null && ResolveNestedGroups)
                {
                    foreach (Group followingGroup in groups)
                    {
                        if (!groupOjectIdSet.Contains(followingGroup.Id))
                        {
                            groupQueue.Enqueue(followingGroup);
                            groupOjectIdSet.Add(followingGroup.Id);
                        }
                    }
                }
            }
            return retUsers;
        }

        #endregion
        #region GetContainers

        /// <summary>
        /// Gets all the containers for a user
        /// </summary>
        /// <param name="userName"></param>
        /// <returns>an IGroup collection</returns>
        public IGroupCollection GetUserContainers(string userName)
        {
            // Delegates to FindGroups with a user name, so the empty property dictionary has no
            // effect and the result is the user's memberships from getMemberGroups.
            return this.FindGroups(userName, new Dictionary<String, Object>());
        }
        #endregion

    }
}
