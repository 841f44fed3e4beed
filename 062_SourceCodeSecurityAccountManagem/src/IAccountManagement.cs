/*
 * Declares a disposable facade for directory accounts. It creates, updates and disables users, and
 * creates, updates and removes groups. It changes membership either from the user side, with
 * arrays of group names, or from the group side, with arrays of user names.
 */
using System;

namespace SourceCode.Security.AccountManagement
{
	public interface IAccountManagement : IDisposable
    {
        string CreateADUser(ADProperties props);
        void UpdateADUser(ADProperties aDProperties);
        void DisableADUser(string name);
        void AddUserToGroups(string name, string[] groups);
        void RemoveUserFromGroups(string name, string[] groups);
        void RemoveUserFromAllGroups(string name);
        string CreateADGroup(ADProperties adProps);
        void UpdateADGroup(ADProperties adProps);
        void RemoveADGroup(string name);
        void AddMembersToGroup(string name, string[] users);
        void RemoveMembersFromGroup(string name, string[] users);
    }
}
