/*
 * Disposable wrapper around an entry's property collection and a cache refresh for named
 * properties.
 */
using System;
using System.DirectoryServices;


namespace SourceCode.Sync.Providers.AD.Interfaces {
  internal interface IDirectoryEntry : IDisposable {
    PropertyCollection Properties { get; }
    void RefreshCache(string[] propertyNames);
  }
}
