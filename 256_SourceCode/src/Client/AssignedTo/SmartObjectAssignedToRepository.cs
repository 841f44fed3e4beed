/*
 * Builds the list of parties, either users or groups, that an activity instance destination is
 * assigned to, and marks which entries belong to the current user. Each destination name is
 * resolved through the user role manager server or the groups repository, and per-instance caches
 * mean a repeated name costs one server call. Once the entries are collected, an audit record
 * whose target is the current user supplies AssignReason and AssignReasonDetail. If the reason is
 * a delegation and no entry is the current user's, an entry for the current user is added.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Security.Claims;
using System.Web;
using SourceCode.Client.Identities;
using SourceCode.Client.SmartObjects;
using SourceCode.Client.Workflow;

namespace SourceCode.Client.AssignedTo
{
 public class SmartObjectAssignedToRepository : IAssignedToRepository
    {
        private readonly IActivityInstanceDestinationRepository _activityInstanceDestinationRepository;
        private readonly IActivityInstanceAuditRepository _auditRepository;
        private readonly IGroupsRepository _groupsRepository;
        private readonly IUserRoleManagerServer _urmServer;
        private readonly ICurrentUser _currentUser;

        /// <summary>
        /// These caches are keyed by the exact name (case-sensitive) and live as long as this
        /// instance. A null result from the server is cached too, so that name is not queried
        /// again.
        /// </summary>
        private Dictionary<string, IUser> _userColl = new Dictionary<string, IUser>();
        private Dictionary<string, IGroup> _groupColl = new Dictionary<string, IGroup>();

        /// <summary>
        /// This is loaded lazily by the first IsUsersGroup call and reused for every later group
        /// check.
        /// </summary>
        private IList<IGroup> _userGroups;
        /// <summary>
        /// This backs CurrentUserName and holds the label-qualified name once it has been computed.
        /// </summary>
        private string username;

        public SmartObjectAssignedToRepository(IActivityInstanceDestinationRepository activityInstanceDestinationRepository, IActivityInstanceAuditRepository auditRepository, IGroupsRepository groupsRepository, IUserRoleManagerServer urmServer, ICurrentUser currentUser)
        {
            _activityInstanceDestinationRepository = activityInstanceDestinationRepository;
            _groupsRepository = groupsRepository;
            _auditRepository = auditRepository;
            _currentUser = currentUser;
            _urmServer = urmServer;
        }

        /// <summary>
        /// The order of steps matters: the entries are built first, then the reason is applied, and
        /// only then can the redirect check read AssignReason.
        /// </summary>
        public IAssignedToCollection Get(int processInstanceId, int activityInstanceId, int activityInstanceDestinationId)
        {
            var result = new AssignedToCollection();
            var activityInstanceDestinations = _activityInstanceDestinationRepository.Get(processInstanceId, activityInstanceId, activityInstanceDestinationId);
            foreach (var activityInstanceDestination in activityInstanceDestinations)
            {
                var assignedTo = GetAssignedTo(activityInstanceDestination);
                result.Add(assignedTo);
            }

            DecorateWithAssignReason(result, processInstanceId, activityInstanceId);
            // The redirect check must follow DecorateWithAssignReason, because it only acts when
            // AssignReason is DelegatedTo.
            EnsureRedirectIsDetected(result);
            return result;
        }

        private bool HasDuplicateFqn(string userFqn, int instanceId, AssignedToCollection assignedToColl)
        {
            bool result = false;
            foreach (var userItem in assignedToColl)
            {
                if (userItem.UserDetail != null)
                {
                    if (userItem.UserDetail.Fqn.ToLower() == userFqn.ToLower() && userItem.ProcessInstanceId == instanceId)
                    {
                        result = true;
                        break;
                    }
                }
                else if (userItem.GroupDetail != null)
                {
                    if (userItem.GroupDetail.GroupName.ToLower() == userFqn.ToLower() && userItem.ProcessInstanceId == instanceId)
                    {
                        result = true;
                        break;
                    }
                }
            }
         
            return result;
        }


        /// <summary>
        /// Loads the destinations for all criteria in one call, then gives each criterion its own
        /// collection filtered by process instance id. A name already present in a collection is
        /// not added again. The result has one collection per criterion, in the order of the
        /// criteria.
        /// </summary>
        public List<IAssignedToCollection> Get(List<IAssignedToSearchCriteria> searchCriteria)
        {
            var query = new List<IAssignedToCollection>();
            var activityInstanceDestinations = _activityInstanceDestinationRepository.Get(searchCriteria).ToList();

            foreach (var procInstId in searchCriteria)
            {
                var node = new AssignedToCollection();
                // The process instance id is compared with the criterion's ProcessInstanceId.
                var instDest = activityInstanceDestinations.Where(c => c.ProcessInstanceId == procInstId.ProcessInstanceId);
               
                foreach (var activityInstanceDestination in instDest)
                {
                    var assignedTo = GetAssignedTo(activityInstanceDestination);
                    // An entry that has neither UserDetail nor GroupDetail is not added.
                    if (assignedTo.UserDetail != null)
                    {
                        var bDup = HasDuplicateFqn(assignedTo.UserDetail.Fqn, assignedTo.ProcessInstanceId, node);
                        if (!bDup)
                        {
                            node.Add(assignedTo);

                        }
                    }
                    else if (assignedTo.GroupDetail != null)
                    {
                        var bDup = HasDuplicateFqn(assignedTo.GroupDetail.GroupName, assignedTo.ProcessInstanceId, node);
                        if (!bDup)
                        {
                            node.Add(assignedTo);

                        }
                         
                    }
                }

                node.ProcessInstanceId = procInstId.ProcessInstanceId;
                // A criterion with no activity instance id gives 0.
                node.ActivityInstanceId = procInstId.ActivityInstanceId.HasValue? procInstId.ActivityInstanceId.Value : 0;

                query.Add(node);
            }
         

            // This overload also runs the redirect check for each collection.
            DecorateWithAssignReason(query, searchCriteria);

            return query;
        }

        private void DecorateWithAssignReason(AssignedToCollection result, List<IAssignedToSearchCriteria> searchCriteria)
        {
            if (result.Count == 0)
            {
                // there is no assigned to 
                return;
            }

            var activityInstanceAudit = _auditRepository.Get(searchCriteria).ToList();
            PopulateAssignWithReasonFields(result, activityInstanceAudit);
        }

        private void DecorateWithAssignReason(List<IAssignedToCollection> result, List<IAssignedToSearchCriteria> searchCriteria)
        {
            if (result.Count == 0)
            {
                // there is no assigned to 
                return;
            }

            // The audits for all criteria are fetched once and then split per collection.
            var activityInstanceAudit = _auditRepository.Get(searchCriteria).ToList() as IList<IActivityInstanceAudit>;
            foreach (var res in result)
            {
                var collection = res as AssignedToCollection;
                // The audits are filtered only by process instance id, so for each collection the
                // first matching audit is taken from the whole instance.
                PopulateAssignWithReasonFields(collection, activityInstanceAudit.Where(x => x.ProcessInstanceId == collection.ProcessInstanceId));
                // This runs after the reason is set for this collection, because it depends on
                // AssignReason.
                EnsureRedirectIsDetected(collection);
            }
        }

        private void PopulateAssignWithReasonFields(List<IAssignedToCollection> result, IEnumerable<IActivityInstanceAudit> audits)
        {
            foreach (var assignedToCollection in result)
            { 
                // For each collection this finds the same first audit, because the condition does
                // not depend on the collection.
                var audit = audits.FirstOrDefault(x => x.AssignReason != AssignReason.Null && x.ToFqn.ToLowerInvariant() == CurrentUserName.ToLowerInvariant());
                if (audit != null)
                {
                    var collection = assignedToCollection as AssignedToCollection;
                    collection.AssignReason = audit.AssignReason;
                    assignedToCollection.AssignReasonDetail = audit.ByFqn;
                }
            }
        }

        private void PopulateAssignWithReasonFields(AssignedToCollection result, IEnumerable<IActivityInstanceAudit> audits)
        {
            // Takes the first audit with a real reason whose ToFqn equals the current user's name,
            // ignoring case. ByFqn, the party that made the assignment, becomes the detail. If
            // nothing matches, both fields keep their previous values.
            var audit = audits.FirstOrDefault(x => x.AssignReason != AssignReason.Null && x.ToFqn.ToLowerInvariant() == CurrentUserName.ToLowerInvariant());
            if (audit != null)
            {
                result.AssignReason = audit.AssignReason;
                result.AssignReasonDetail = audit.ByFqn;
            }
        }

        private void DecorateWithAssignReason(AssignedToCollection result, int processInstanceId, int activityInstanceId)
        {
            if (result.Count == 0)
            {
                // there is no assigned to 
                return;
            }

            var activityInstanceAudit = _auditRepository.Get(processInstanceId, activityInstanceId).ToList();
            PopulateAssignWithReasonFields(result, activityInstanceAudit);
        }

        private void EnsureRedirectIsDetected(AssignedToCollection result)
        {
            // For example, a task delegated to the current user whose destination lists only the
            // delegator gets one extra entry for the current user, flagged as theirs.
            if (!result.Any(x => x.IsMine) && result.AssignReason == AssignReason.DelegatedTo)
            {
                var user = GetUserFromCache(CurrentUserName);
                result.Add(new AssignedTo(user, true));
            }
        }

        private IUser GetUserFromCache(string userName)
        {
            IUser user = null;
            if (!_userColl.ContainsKey(userName))
            {
             
                user = _urmServer.GetUser(userName, null);
                _userColl.Add(userName, user);
            }
            else
            {
                user = _userColl[userName];
            }

            return user;
        }
        private IGroup GetGroupFromCache(string groupName)
        {
            IGroup group = null;
            if (!_groupColl.ContainsKey(groupName))
            {
                group = _urmServer.ResolveQueue(groupName);
                _groupColl.Add(groupName, group);
            }
            else
            {
                group = _groupColl[groupName];
            }
            return group;
        }

        /// <summary>
        /// Names without a colon are resolved as queues. Other names are tried as groups from the
        /// repository, and if that fails they are resolved as users. Every result carries the
        /// destination's process instance id.
        /// </summary>
        private IAssignedTo GetAssignedTo(IActivityInstanceDestination destination)
        {
            IGroup group = null;
            IUser user = null;

            // Check if the destination is a group
            if (IsRoleName(destination.Name) == true)
            {
                group = GetGroupFromCache(destination.Name);
                // Membership here is an exact, case-sensitive match on Fqn, unlike the
                // case-insensitive checks used in IsUser and IsUsersGroup.
                return new AssignedTo(@group, @group.Users.Any(x => x.Fqn == CurrentUserName)) { ProcessInstanceId = destination.ProcessInstanceId };
            }
            else
            {
                group = _groupsRepository.GetGroup(destination.Name);
            }

            // A group that is missing or not valid falls through to a user lookup under the same
            // name.
            if (group != null && group.IsValid == true)
            {
                return new AssignedTo(group, IsUsersGroup(@group)) { ProcessInstanceId = destination.ProcessInstanceId };
            }

            user = GetUserFromCache(destination.Name);
            return new AssignedTo(user, IsUser(user)) { ProcessInstanceId = destination.ProcessInstanceId };
        }

        private bool IsRoleName(string p)
        {
            // A null or empty name throws, which aborts the whole Get call rather than skipping
            // that destination.
            if (String.IsNullOrEmpty(p))
            {
                throw new ArgumentNullException("Not a valid destination name.");
            }
            return p.Contains(':') == false;
        }

        private bool IsUsersGroup(IGroup group)
        {
            if (_userGroups == null)
            {
                // The current user's groups are fetched once per instance, with an empty property
                // filter.
                _userGroups = _urmServer.FindGroups(this.CurrentUserName, new Dictionary<string, object>(), null).ToList();
            }
            // Group ids are compared ignoring case.
            return _userGroups.Any(x => x.GroupId.ToLowerInvariant() == group.GroupId.ToLowerInvariant());
        }

        private bool IsUser(IUser user)
        { 
            // A name the server cannot resolve gives no user, which is not the current user.
            return user != null && user.Fqn.Equals(this.CurrentUserName, StringComparison.CurrentCultureIgnoreCase);
        }

        private string CurrentUserName
        {
            get
            {
                if (username != null)
                {
                    return username;
                }

                username = _currentUser.Username;

                // username is wihtout label
                if (!username.Contains(':'))
                {
                       username = $"{_urmServer.GetDefaultLabelName()}:{username}";
                }


                return username;
            }
        }

    }
}
