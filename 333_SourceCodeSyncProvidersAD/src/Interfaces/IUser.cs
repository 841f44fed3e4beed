/*
 * A user is a core, managed object that also carries its primary group ID.
 */
namespace SourceCode.Sync.Providers.AD.Interfaces
  {
  internal interface IUser : ICoreObject, IManaged
    {
    int PrimaryGroupID { get; }
    }
  }
