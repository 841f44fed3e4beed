/*
 * Extension helpers that read typed values from directory search results and entries and turn them
 * into sync concepts. The low-level readers (HasPropertyKey, GetPropertyValueCollection,
 * FirstOrDefault) cast raw attribute values to the requested type and fall back to default when an
 * attribute has no values. The higher-level methods build on them to derive identity status,
 * identity type, sync keys, SID strings, RIDs and relationship objects. GetIdentityStatus consults
 * the isDeleted attribute, then the deleted-objects path check, then the userAccountControl flag,
 * in that order. The helpers throw ArgumentNullException for a null search result or entry, and
 * the GUID and SID helpers throw when the raw bytes cannot be parsed.
 */
#region usings

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using SourceCode.Security.ADManager;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Providers.AD.Interfaces;
using SourceCode.Sync.Providers.AD.Properties;

#endregion

namespace SourceCode.Sync.Providers.AD
  {
  internal static class QuerySearchResult
    {
    #region HasPropertyKey

    /// <summary>
    /// Builds a new set of the result's property names on every call, then matches without regard
    /// to case, so "ObjectGUID" finds "objectguid".
    /// </summary>
    public static bool HasPropertyKey(this IK2SearchResult k2SearchResult, string propertyName)
      {
      if (k2SearchResult == null)
        {
        throw new ArgumentNullException(nameof(k2SearchResult));
        }

      return HasPropertyKey(new HashSet<string>(k2SearchResult.Properties.PropertyNames.Cast<string>()), propertyName);
      }

    public static bool HasPropertyKey(this HashSet<string> propertyNamesHashSet, string propertyName)
      {
      if (propertyNamesHashSet == null)
        {
        throw new ArgumentNullException(nameof(propertyNamesHashSet));
        }

      // The case-insensitive comparer passed to Contains decides the match, whatever comparer the
      // set was built with.
      return propertyNamesHashSet.Contains(propertyName, StringComparer.OrdinalIgnoreCase);
      }

    #endregion

    #region GetPropertyValueCollection

    /// <summary>
    /// Copies the named attribute's values into a new list, casting each to T; a value of another
    /// type throws InvalidCastException, so T must match the stored type, and no values give an
    /// empty list.
    /// </summary>
    public static IEnumerable<T> GetPropertyValueCollection<T>(this IK2SearchResult k2SearchResult, string propertyName)
      {
      if (k2SearchResult == null)
        {
        throw new ArgumentNullException(nameof(k2SearchResult));
        }

      var values = new List<T>();

      ResultPropertyValueCollection resultPropertyValuesCollection = k2SearchResult.Properties[propertyName];

      foreach (object resultObject in resultPropertyValuesCollection)
        {
        values.Add((T)resultObject);
        }

      return values;
      }

    /// <summary>
    /// Same copy-and-cast as the search-result overload, applied to a directory entry's property
    /// values.
    /// </summary>
    public static IEnumerable<T> GetPropertyValueCollection<T>(this PropertyValueCollection propertyValueCollection)
      {
      if (propertyValueCollection == null)
        {
        throw new ArgumentNullException(nameof(propertyValueCollection));
        }

      var values = new List<T>();

      foreach (object resultObject in propertyValueCollection)
        {
        values.Add((T)resultObject);
        }

      return values;
      }

    #endregion

    #region FirstOrDefault

    /// <summary>
    /// Returns the first value cast to T, or default(T) when there are none; for value types that
    /// default cannot be told apart from a stored zero or false.
    /// </summary>
    public static T FirstOrDefault<T>(this PropertyValueCollection propertyValueCollection)
      {
      if (propertyValueCollection == null)
        {
        throw new ArgumentNullException(nameof(propertyValueCollection));
        }

      if (propertyValueCollection.Count > 0)
        {
        return propertyValueCollection.Cast<T>().FirstOrDefault();
        }

      return default;
      }

    /// <summary>
    /// Callers rely on its default: int gives 0 for a missing userAccountControl, bool? gives null
    /// for a missing isDeleted, and byte[] gives null for a missing objectGUID.
    /// </summary>
    public static T FirstOrDefault<T>(this IK2SearchResult searchResult, string propertyName)
      {
      if (searchResult == null)
        {
        throw new ArgumentNullException(nameof(searchResult));
        }

      ResultPropertyValueCollection resultPropertyValuesCollection = searchResult.Properties[propertyName];

      if (resultPropertyValuesCollection.Count > 0)
        {
        return resultPropertyValuesCollection.Cast<T>().FirstOrDefault();
        }

      return default;
      }

    #endregion

    internal static bool IsInDeletedObjects(this IK2SearchResult searchResult)
      {
      if (searchResult == null)
        {
        throw new ArgumentNullException(nameof(searchResult));
        }

      // A missing or empty adspath counts as not deleted.
      string adsPath = searchResult.FirstOrDefault<string>("adspath");

      if (string.IsNullOrEmpty(adsPath))
        {
        return false;
        }

      // Only the CN= segments matter: CN=A, CN=Deleted Objects, DC=x gives two CN segments and a
      // match, so true; CN=A, CN=B, CN=Deleted Objects gives three and returns false before any
      // name is compared.
      var dn = new LDAPPath(adsPath);

      // get the segments that start with "CN="
      string[] cnSegments = dn.Segments.Where(x => x.StartsWith("CN=", StringComparison.OrdinalIgnoreCase)).ToArray();

      if (cnSegments.Count() > 2)
        {
        // if we have more than two cn segments, we cannot be in deleted objects and can exit
        return false;
        }

      // if one of them is CN=DELETED OBJECTS, then we know we are in deleted objects
      if (cnSegments.Any(x => x.Equals("CN=DELETED OBJECTS", StringComparison.OrdinalIgnoreCase)))
        {
        return true;
        }

      return false;
      }

    internal static IdentityStatus GetIdentityStatus(this IK2SearchResult searchResult)
      {
      if (searchResult == null)
        {
        throw new ArgumentNullException(nameof(searchResult));
        }

      // A stored isDeleted value, true or false, decides on its own; only when the attribute is
      // absent does the adspath check run.
      bool? isDeleted = searchResult.FirstOrDefault<bool?>("isDeleted") ?? searchResult.IsInDeletedObjects();

      if (isDeleted == true)
        {
        return IdentityStatus.Deleted;
        }

      // Deleted outranks the enabled flag; after that, a zero or missing userAccountControl yields
      // None rather than a guess.
      bool? isActive = searchResult.IsActive();

      if (!isActive.HasValue)
        {
        return IdentityStatus.None;
        }

      return isActive.Value ? IdentityStatus.Enabled : IdentityStatus.Disabled;
      }

    internal static IdentityType GetIdentityFromSamAccount(this IK2SearchResult searchResult)
      {
      if (searchResult == null)
        {
        throw new ArgumentNullException(nameof(searchResult));
        }

      // A missing sAMAccountType reads as 0, which matches no listed member and so maps to
      // Unknown.
      return GetIdentityType(searchResult.FirstOrDefault<SAMAccountType>("sAMAccountType"));
      }

    internal static IdentityType GetIdentityFromSamAccount(this IK2DirectoryEntry directoryEntry)
      {
      if (directoryEntry == null)
        {
        throw new ArgumentNullException(nameof(directoryEntry));
        }

      // Entry-based twin of the overload above, mapping the first sAMAccountType value the same
      // way.
      return GetIdentityType(directoryEntry.GetProperty("sAMAccountType").FirstOrDefault<SAMAccountType>());
      }

    internal static IdentityType GetIdentityFromObjectClass(this IK2SearchResult searchResult)
      {
      if (searchResult == null)
        {
        throw new ArgumentNullException(nameof(searchResult));
        }

      var identityType = IdentityType.Unknown;

      IEnumerable<string> objectClassValues = searchResult.GetPropertyValueCollection<string>("objectClass");

      if (objectClassValues != null)
        {
        // The match is exact and case-sensitive, and user is tested first, so a list holding both
        // user and group yields User; a list with neither gives Unknown.
        if (objectClassValues.Contains("user"))
          {
          identityType = IdentityType.User;
          }
        else if (objectClassValues.Contains("group"))
          {
          identityType = IdentityType.Group;
          }
        }

      return identityType;
      }

    /// <summary>
    /// Only the two group-object kinds, the alias object and the normal user account map to a known
    /// type; machine, trust, non-security alias, app groups and any unlisted value give Unknown.
    /// </summary>
    internal static IdentityType GetIdentityType(this SAMAccountType samAccountType)
      {
      switch (samAccountType)
        {
        case SAMAccountType.SAM_GROUP_OBJECT:
        case SAMAccountType.SAM_NON_SECURITY_GROUP_OBJECT:
        case SAMAccountType.SAM_ALIAS_OBJECT:
          return IdentityType.Group;
        case SAMAccountType.SAM_NORMAL_USER_ACCOUNT:
          return IdentityType.User;
        case SAMAccountType.SAM_NON_SECURITY_ALIAS_OBJECT:
        case SAMAccountType.SAM_MACHINE_ACCOUNT:
        case SAMAccountType.SAM_TRUST_ACCOUNT:
        case SAMAccountType.SAM_APP_BASIC_GROUP:
        case SAMAccountType.SAM_APP_QUERY_GROUP:
        case SAMAccountType.SAM_ACCOUNT_TYPE_MAX:
        default:
          return IdentityType.Unknown;
        }
      }

    /// <summary>
    /// A missing objectGUID comes back as Guid.Empty and leads to InvalidOperationException, as
    /// does a null from SyncKey.Create, so a returned key is never null.
    /// </summary>
    internal static SyncKey CreateSyncKey(this IK2SearchResult searchResult)
      {
      if (searchResult == null)
        {
        throw new ArgumentNullException(nameof(searchResult));
        }

      SyncKey syncKey = null;

      Guid guid = searchResult.GetObjectGuid();

      if (guid != Guid.Empty)
        {
        syncKey = SyncKey.Create(guid);
        }

      if (syncKey == null)
        {
        throw new InvalidOperationException(Resources.InvalidOperationCannotCreateSyncKey);
        }

      return syncKey;
      }

    /// <summary>
    /// Applies the same rule to a GUID already in hand.
    /// </summary>
    internal static SyncKey CreateSyncKey(this Guid guid)
      {
      SyncKey syncKey = null;

      if (guid != Guid.Empty)
        {
        syncKey = SyncKey.Create(guid);
        }

      if (syncKey == null)
        {
        throw new InvalidOperationException(Resources.InvalidOperationCannotCreateSyncKey);
        }

      return syncKey;
      }

    internal static Guid GetObjectGuid(this IK2SearchResult searchResult)
      {
      if (searchResult == null)
        {
        throw new ArgumentNullException(nameof(searchResult));
        }

      // The Guid constructor needs exactly 16 bytes and throws ArgumentException for any other
      // length; an absent or zero-length value gives Guid.Empty.
      byte[] rawGuidValue = searchResult.FirstOrDefault<byte[]>("objectGUID");

      if (rawGuidValue != null && rawGuidValue.Length > 0)
        {
        return new Guid(rawGuidValue);
        }

      return Guid.Empty;
      }

    internal static string GetObjectSid(this IK2SearchResult searchResult)
      {
      if (searchResult == null)
        {
        throw new ArgumentNullException(nameof(searchResult));
        }

      // Converts the binary objectSid into its S-1-... string form; an absent value gives null,
      // and malformed bytes throw from the SecurityIdentifier constructor.
      byte[] rawSid = searchResult.FirstOrDefault<byte[]>("objectSid");

      if (rawSid != null && rawSid.Length > 0)
        {
        var securityIdentifer = new SecurityIdentifier(rawSid, 0);
        return securityIdentifer.Value;
        }

      return null;
      }

    internal static string GetObjectSid(this IK2DirectoryEntry k2DirectoryEntry)
      {
      if (k2DirectoryEntry == null)
        {
        throw new ArgumentNullException(nameof(k2DirectoryEntry));
        }

      // Same conversion, reading the first objectSid value from a directory entry.
      byte[] rawSid = k2DirectoryEntry.GetProperty("objectSid").FirstOrDefault<byte[]>();

      if (rawSid != null && rawSid.Length > 0)
        {
        var securityIdentifer = new SecurityIdentifier(rawSid, 0);
        return securityIdentifer.Value;
        }

      return null;
      }

    /// <summary>
    /// Returns the RID from the last 4 bytes of the SID
    /// </summary>
    internal static int GetObjectRID(this byte[] sidBytes)
      {
      // Overall SID byte array length must be 28
      if (sidBytes != null && sidBytes.Length == 28)
        {
        // BitConverter uses the machine's byte order; on a little-endian host, a 28-byte array
        // ending 0x01 0x02 0x00 0x00 gives 0x0201 = 513, and null or any other length gives 0.
        return BitConverter.ToInt32(sidBytes, sidBytes.Length - 4);
        }

      return 0;
      }

    /// <summary>
    /// Parses an extended DN into a RelationshipObject carrying its GUID, SID, DN and domain SID;
    /// an empty string also throws ArgumentNullException, and a DN without a SID returns null,
    /// which callers must handle.
    /// </summary>
    internal static RelationshipObject CreateRelationshipObject(this string value, string domainIdentifier)
      {
      //Args
      if (string.IsNullOrEmpty(value))
        {
        throw new ArgumentNullException(nameof(value));
        }

      //Action
      var extendedDNObject = new ExtendedDNObject(value);

      if (extendedDNObject?.ObjectSid == null)
        {
        return null;
        }

      // domainIdentifier must be a SID string, or the SecurityIdentifier constructor throws.
      return new RelationshipObject(
        extendedDNObject.ObjectGuid,
        extendedDNObject.ObjectSid,
        extendedDNObject.DistinguishedName,
        new SecurityIdentifier(domainIdentifier));
      }

    #region IsActive

    /// <summary>
    /// Has no null check of its own, so a null result throws from FirstOrDefault; a missing
    /// attribute also reads as 0 and returns null. For example, 514 has bit 0x2 set and returns
    /// false, while 512 returns true.
    /// </summary>
    public static bool? IsActive(this IK2SearchResult result)
      {
      int userAccountControl = result.FirstOrDefault<int>("userAccountControl");
      if (userAccountControl == 0)
        {
        return null; //Unknown
        }

      // userAccountControl value 2 (0x0002) signifies it's disabled
      return !Convert.ToBoolean(userAccountControl & 0x0002); //Disabled
      }
    #endregion  
    }
}
