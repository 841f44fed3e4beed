using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.EventBus.Mapping
{
    /// <summary>
    /// Provides methods to retrieve additional data from Hostserver for the resolution process.
    /// </summary>
    interface IDataService
    {
        /// <summary>
        /// Gets the collection of Hostserver users and users which are members of this group.
        /// </summary>
        /// <param name="fqn">The fully qualified name of the group.</param>
        /// <returns>A enumerable of users which are members of the <paramref name="fqn"/> group.</returns>
        IEnumerable<IUser> GetGroupMembers(string fqn);
        /// <summary>
        /// Returns a collection of users based upon the PKI add-on's.
        /// </summary>
        /// <param name="fqn">The FQN of the PKI group.</param>
        /// <returns>A collection of IUser objects.</returns>
        IEnumerable<IUser> GetRoleMembers(string fqn);
        /// <summary>
        /// Gets a user from the system
        /// </summary>
        /// <param name="fqn">The name of the user to retrieve</param>
        /// <returns>A user object which was found; Otherwise null.</returns>
        IUser GetUser(string fqn);
        /// <summary>
        /// Gets a enumeration of users that the specified user might forward worklist items to.
        /// </summary>
        /// <param name="fqn">The FQN of the behalf of user.</param>
        /// <param name="processFullName">The fully qualified name of the process.</param>
        /// <param name="activityName">The activity name of the process.</param>
        /// <returns>Returns a valid enumeration of users that a item can be forwarded to or empty.</returns>
        IEnumerable<IUser> GetForwardingUsers(string fqn, string processFullName, string activityName);
        /// <summary>
        /// Queues a communication message to notify the initiator of the process about the out of office setting of an specific user.
        /// </summary>
        /// <param name="recipient">The behalf of user.</param>
        /// <param name="sharedUser">The out of office user.</param>
        /// <param name="resolver">The resolver to use.</param>
        void QueueOutOfOfficeNotification(string recipient, string sharedUser, OutOfOffice.IPolicyMappingsResolver resolver);
        /// <summary>
        /// Opens a new connection to a WorkflowManagement server.
        /// </summary>
        /// <returns>A IDisposable object.</returns>
        IDisposable OpenConnection();
    }
}
