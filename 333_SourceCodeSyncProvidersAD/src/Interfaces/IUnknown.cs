namespace SourceCode.Sync.Providers.AD.Interfaces
  {
  /// <summary>
  /// A directory object that is neither a user nor a group.
  /// </summary>
  internal interface IUnknown : ICoreObject
    {
    }
  }
