/*
 * Disposable search result exposing its properties, its directory entry and a domain identifier.
 */
using System;
using System.DirectoryServices;


namespace SourceCode.Sync.Providers.AD.Interfaces {
  public interface IK2SearchResult : IDisposable {
    ResultPropertyCollection Properties { get; }

    IK2DirectoryEntry GetDirectoryEntry();

    string DomainIdentifier { get; }
  }
}
