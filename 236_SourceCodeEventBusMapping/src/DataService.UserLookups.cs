using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Management;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.EventBus.Common;
using SourceCode.EventBus.Mapping.OutOfOffice;

namespace SourceCode.EventBus.Mapping
{
    /// <summary>
    /// Provides methods to retrieve additional data from Workflow Management server for the resolution process.
    /// </summary>
    partial class DataService : IDataService
    {
        /// <summary>
        /// Gets the member of a group.
        /// </summary>
        /// <param name="fqn">The fully qualified name of the group.</param>
        /// <returns></returns>
        public IEnumerable<IUser> GetGroupMembers(string fqn)
        {
            if (string.IsNullOrEmpty(fqn))
                throw new ArgumentNullException("fqn");

            var label = new FQName(fqn);

            // The queried property names become FindUsers filter keys, each with a null value.
            var attributes = _currentScope.URMServer.QueryUserProperties(label.Label);
            
            var r = _currentScope.URMServer.FindUsers(label.FullName, attributes.ToDictionary(o => o.Key, o => (object) null) , label.Label);

            // Iterator method: argument checks and server calls run only when the result is first
            // enumerated, so a connection must still be open then.
            foreach (IUser user in r)
                yield return EnsureOutOfOffice(user);

            yield break;
        }

        /// <summary>
        /// Gets the member of a PKI add-on group.
        /// </summary>
        /// <param name="fqn">The fully qualified name of the group.</param>
        /// <returns></returns>
        public IEnumerable<IUser> GetRoleMembers(string fqn)
        {
            if (string.IsNullOrEmpty(fqn))
                throw new ArgumentNullException("fqn");

            var r = _currentScope.URMServer.ResolveQueue(fqn);

            foreach (IUser user in r)
                yield return EnsureOutOfOffice(user);

            yield break;
        }

        /// <summary>
        /// Gets a user from the repository.
        /// </summary>
        /// <param name="fqn">The FQN of the user.</param>
        /// <returns></returns>
        public IUser GetUser(string fqn)
        {
            if (string.IsNullOrEmpty(fqn))
                throw new ArgumentNullException("fqn");

            IUser result = null;

            // With no open scope the user is read over a temporary connection opened as the
            // process account; the cast assumes the scope is a ServerConnectionScope.
            if (_currentScope.URMServer == null)
            {
                var current = System.Threading.Thread.CurrentPrincipal;

                using (System.Security.Principal.WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    try
                    {
                        System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());

                        var management = new UserRoleManagerServer();
                        using (var connection = management.CreateConnection())
                        {
                            connection.Open(((ServerConnectionScope)_currentScope)._connectionString);

                            result = management.GetUser(fqn, string.Empty);
                        }
                    }
                    finally
                    {
                        if (current != null)
                            System.Threading.Thread.CurrentPrincipal = current;
                    }
                }

                // exit
                return EnsureOutOfOffice(result);
            }

            result = _currentScope.URMServer.GetUser(fqn, string.Empty);

            return EnsureOutOfOffice(result);
        }

        /// <summary>
        /// Gets a enumeration of users that the specified user might forward worklist items to.
        /// </summary>
        /// <param name="fqn">The FQN of the behalf of user.</param>
        /// <param name="processFullName">The fully qualified name of the process.</param>
        /// <param name="activityName">The activity name of the process.</param>
        /// <returns>Returns a valid enumeration of users that a item can be forwarded to or empty.</returns>
        public IEnumerable<IUser> GetForwardingUsers(string fqn, string processFullName, string activityName)
        {
            // Validate
            if (string.IsNullOrEmpty(fqn))
                throw new ArgumentNullException("fqn");

            if (string.IsNullOrEmpty(processFullName))
                throw new ArgumentNullException("processFullName");

            if (string.IsNullOrEmpty(activityName))
                throw new ArgumentNullException("activityName");

            var result = new List<IUser>();

            // Walks every share, collecting destinations of exceptions without valid criteria and
            // every work type's own destinations, unless a valid exception matches first.
            foreach (WorklistShare workListItem in _currentScope.GetCurrentSharingSettings(fqn, ShareType.OOF))
            {
                foreach (WorkType workType in workListItem.WorkTypes)
                {
                    foreach (WorkTypeException ex in workType.WorkTypeExceptions)
                    {
                        // A matching exception returns its destinations alone, discarding anything
                        // collected so far; that result is lazy and runs GetUser when enumerated.
                        if (HasValidCriteria(ex.WorklistCriteria))
                        {
                            // Requirement: The destination(s) are determined according to a configurable rule which has to be triggered based on a single worklist item’s ProcessFullName and ActivityName.
                            if (IsMatch(ex.WorklistCriteria, processFullName, activityName))
                                return ex.Destinations.Select(x => GetUser(x.Name));
                        }
                        else
                            result.AddRange(ex.Destinations.Select(x => GetUser(x.Name)));
                    }

                    result.AddRange(workType.Destinations.Select(x => GetUser(x.Name)));
                }
            }

            // exit
            return result;
        }

        /// <summary>
        /// Valid only with at least two filters, including an Equal/AND filter with a value on
        /// ProcessFullName and another on ActivityName.
        /// </summary>
        internal bool HasValidCriteria(WorklistCriteria criteria)
        {
            if (criteria.Filters.Count() >= 2)
            {
                if (criteria.Filters.Any(x => x.Field == SourceCode.Workflow.Client.WCField.ProcessFullName && x.Compare == WCCompare.Equal && x.Logical == WCLogical.And && x.Value != null))
                {
                    if (criteria.Filters.Any(x => x.Field == SourceCode.Workflow.Client.WCField.ActivityName && x.Compare == WCCompare.Equal && x.Logical == WCLogical.And && x.Value != null))
                        return true;
                }
            }

            return false;
        }

        internal bool IsMatch(WorklistCriteria criteria, string procFullName, string activityName)
        {
            // Matches by the field's enum name and the filter value's string form, ignoring case;
            // both fields must match somewhere among the filters.
            return criteria.Filters.Any(x => string.Equals(x.Field.ToString(), "ActivityName", StringComparison.CurrentCultureIgnoreCase) && string.Equals(x.Value.ToString(), activityName, StringComparison.CurrentCultureIgnoreCase)) &&
                   criteria.Filters.Any(x => string.Equals(x.Field.ToString(), "ProcessFullName", StringComparison.CurrentCultureIgnoreCase) && string.Equals(x.Value.ToString(), procFullName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Ensures the out of office flag is in the user metadata object. 
        /// </summary>
        /// <param name="user">The IUser object to process.</param>
        /// <returns>A object modified.</returns>
        private IUser EnsureOutOfOffice(IUser user)
        {
            // Overwrites any existing OutOfOffice property on the user.
            user.Properties["OutOfOffice"] = IsOutOfOffice(user.UserID);

            return user;
        }

        /// <summary>
        /// Determines if the specified user is out of office.
        /// </summary>
        /// <param name="fqn">The FQN of the user.</param>
        /// <returns></returns>
        internal bool IsOutOfOffice(string fqn)
        {
            if (_currentScope.GetUserStatus(fqn) == UserStatuses.OOF)
            {
                var worklistItems = _currentScope.GetCurrentSharingSettings(fqn, ShareType.OOF);
                if (worklistItems.Count() > 0)
                {
                    // Only the first share counts; both dates at DateTime.MinValue means no date
                    // window, so the user is out of office indefinitely, otherwise the window is
                    // checked against local time.
                    return ((worklistItems[0].StartDate == DateTime.MinValue && worklistItems[0].EndDate == DateTime.MinValue) ? true : (worklistItems[0].StartDate <= DateTime.Now && worklistItems[0].EndDate >= DateTime.Now));
                }
                else
                    return false;
            }
            return (false);
        }

        public void QueueOutOfOfficeNotification(string recipient, string sharedUser, IPolicyMappingsResolver resolver)
        {
            if (string.IsNullOrEmpty(recipient))
                throw new ArgumentNullException("recipient");

            if (string.IsNullOrEmpty(sharedUser))
                throw new ArgumentNullException("sharedUser");

            if (resolver == null)
                throw new ArgumentNullException("resolver");

            // The literal identifier and both event names select which event handler receives the
            // notification.
            _currentScope.EventBusClient.QueueMessage(resolver.CreateNotificationContext(sharedUser, recipient), "bc76ec99-6acd-4e9a-8dd8-db05b6be30ee", "ForwardOutOfOfficeNotificationEvent", "OnForwardOutOfOfficeNotification");
        }

        /// <summary>
        /// Opens a Workflow Management connection for the duration of a operation.
        /// </summary>
        /// <returns>A IDisposable object.</returns>
        public IDisposable OpenConnection()
        {
            lock (this)
            {
                // The lock only guards creating the scope; AddRef locks on the scope itself.
                if (_currentScope == null)
                    _currentScope = new ServerConnectionScope();
            }

            _currentScope.AddRef();

            // The caller must dispose the returned scope exactly once to release this reference.
            return _currentScope;
        }
    }
}
