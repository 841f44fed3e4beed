/*
 * Declares what a data service must provide. It resolves a user, group members, role members and
 * forwarding users for a process and activity from an fqn string. It also opens a connection
 * returned as IDisposable and queues out-of-office notices through a policy resolver.
 */
using System;
using System.Collections.Generic;
using SourceCode.EventBus.Mapping.OutOfOffice;

namespace SourceCode.EventBus.Mapping
{
    public interface IDataService
    {
        IEnumerable<SourceCode.Hosting.Server.Interfaces.IUser> GetGroupMembers(String fqn);
        IEnumerable<SourceCode.Hosting.Server.Interfaces.IUser> GetRoleMembers(string fqn);
        SourceCode.Hosting.Server.Interfaces.IUser GetUser(string fqn);
        IEnumerable<SourceCode.Hosting.Server.Interfaces.IUser> GetForwardingUsers(string fqn, string processFullName, string activityName);
        IDisposable OpenConnection();
        void QueueOutOfOfficeNotification(string recipient, string sharedUser, IPolicyMappingsResolver resolver);
    }
}
