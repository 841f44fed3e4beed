/*
 * A disposable directory search: Initialize takes the path, credentials, filter, a
 * directory-synchronization cookie and the properties to load, and FindAll yields wrapped results,
 * optionally with another filter. The cookie can be read back and replaced, and a factory creates
 * instances.
 */
#region usings

using System;
using System.Collections.Generic;

#endregion

// disable "identifier contains 'LDAP'" warning
#pragma warning disable SA1300

namespace SourceCode.Sync.Providers.AD.Interfaces
  {
  internal interface IK2ActiveDirectorySearch : IDisposable
    {
    void Initialize(
      string path,
      string username,
      string password,
      string filter,
      byte[] cookie,
      List<string> propertiesToLoad);

    IEnumerable<IK2SearchResult> FindAll();

    IEnumerable<IK2SearchResult> FindAll(string filter);

    byte[] GetDirectorySynchronizationCookie();

    void ResetDirectorySynchronizationCookie(byte[] cookie);

    string RootDirectoryEntrySid { get; }

    string[] GetPropertiesToLoad();
    }

  internal interface IK2ActiveDirectorySearchFactory
    {
    IK2ActiveDirectorySearch CreateInstance();
    }
  }
