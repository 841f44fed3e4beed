/*
 * Describes a directory object read during sync: its names, mail and description, its status and
 * type, the SyncKey and SID that identify it, and its search result, with raw LDAP values readable
 * from either the search result or its directory entry.
 */
using System.Collections.Generic;
using SourceCode.Sync.Identity.Enums;


namespace SourceCode.Sync.Providers.AD.Interfaces {
  internal interface ICoreObject {
    string Name { get; }
    string SamAccountName { get; }
    string DisplayName { get; }
    string Email { get; }
    string Description { get; }

    IdentityStatus IdentityStatus { get; }
    IdentityType IdentityType { get; }

    SyncKey SyncKey { get; }

    string Sid { get; }

    IK2SearchResult K2SearchResult { get; }

    IEnumerable<object> GetSearchResultLDAPProperty(string propertyName);

    IEnumerable<object> GetDirectoryEntryLDAPProperty(string propertyName);

    bool SearchResultHasKey(string propertyName);

    bool DirectoryEntryHasKey(string propertyName);
  }
}
