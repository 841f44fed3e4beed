/*
 * Internal contract to get, set and delete a per-user default workspace record keyed by an fqn
 * string.
 */
using System;

namespace SourceCode.SmartObjects.Services.K2Management
{
    internal interface INavigationUserDefaultWorkspaceDataRepository
    {
        NavigationUserDefaultWorkspaceData GetUserDefaultWorkspaceID(string fqn);
        void SetUserDefaultWorkspaceID(string fqn, Guid workspaceID);
        void DeleteUserDefaultWorkspace(string fqn);
    }
}
