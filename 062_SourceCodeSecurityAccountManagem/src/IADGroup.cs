/*
 * Declares a disposable directory group that maps properties and adds, removes and checks user or
 * nested-group members. The group can also be saved or deleted.
 */
using System;

namespace SourceCode.Security.AccountManagement
{
	public interface IADGroup : IADObject, IDisposable
    {
        void AddMember(IADUser ADUser);
        void RemoveMember(IADUser ADUser);
        bool HasMember(IADUser ADUser);
        void Save();
        void MapProperties(ADProperties properties);
        void Delete();
        bool HasMember(IADGroup ADGroup);
        void AddMember(IADGroup ADGroup);
        void RemoveMember(IADGroup ADGroup);
    }
}
