/*
 * A group is a core, managed member container that also carries a primary group token.
 */
namespace SourceCode.Sync.Providers.AD.Interfaces
  {
  internal interface IGroup : ICoreObject, IManaged, IMemberContainer
    {
    int PrimaryGroupToken { get; }
    }
  }
