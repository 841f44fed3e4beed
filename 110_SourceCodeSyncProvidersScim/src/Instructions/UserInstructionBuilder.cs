/*
 * Converts SCIM user resources into sync instructions for the identity store. Create and replace
 * each produce an identity instruction and a property instruction that share one sync key: the
 * identity instruction carries the username, core properties, enabled or disabled status, manager
 * key and external ID, and the property instruction carries the full flattened attribute list. A
 * patch is applied to the stored identity, which is fetched through the identity service and
 * converted back to a ScimUser; if anything changed, the result goes down the replace path, so an
 * update ends as a full replace. Delete produces only a Deleted identity instruction. The
 * GenerateProperties overloads flatten the user, its name, its enterprise extension and its
 * multi-valued attributes into named properties, with each array entry numbered by its index.
 */
namespace SourceCode.Sync.Providers.Scim.Instructions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using SourceCode.Models.Scim;
  using SourceCode.Models.Scim.Patching;
  using SourceCode.Sync.Core.Extensions;
  using SourceCode.Sync.Identity.Enums;
  using SourceCode.Sync.Identity;
  using SourceCode.Sync.Interfaces;
  using SourceCode.Sync.Providers.Scim.Interfaces;
  using SourceCode.Sync.Runtime;

  /// <summary>
  /// Holds no fields, so one instance can serve any number of calls.
  /// </summary>
  internal class UserInstructionBuilder : IInstructionBuilder<ScimUser, ScimUserPatch>
  {
    /// <summary>
    /// A resource that is not a ScimUser becomes null through the as cast, and the generic overload
    /// then rejects it with ArgumentNullException.
    /// </summary>
    public IEnumerable<ISyncInstruction> CreateOperation(string resourceId, ScimResource resourceObj, Action<string> setResourceId, IScimIdentityService identityService)
    {
      return this.CreateOperation<ScimUser>(resourceId, resourceObj as ScimUser, setResourceId, identityService);
    }

    public IEnumerable<ISyncInstruction> CreateOperation<TInput>(string resourceId, TInput resourceObj, Action<string> setResourceId, IScimIdentityService identityService)
      where TInput : ScimUser
    {
      if (resourceObj == null)
      {
        throw new ArgumentNullException(nameof(resourceObj));
      }

      var results = new HashSet<ISyncInstruction>();

      // With no ID supplied, a key is generated from the resource and passed back through
      // setResourceId before the sync key is built, so the caller and the instructions end up with
      // the same ID. setResourceId is invoked only in this branch.
      if (string.IsNullOrWhiteSpace(resourceId))
      {
        resourceId = resourceObj.GenerateKey();
        setResourceId(resourceId);
      }

      var syncKey = SyncKey.Create(resourceId);

      // The list is built once and feeds both the identity instruction's core properties and the
      // property instruction below.
      var props = GenerateProperties(resourceObj);
      // Upsert lets a create for an existing key update it rather than fail. Active maps to
      // Enabled, and anything else maps to Disabled.
      results.Add(new IdentityInstruction(syncKey, resourceObj.Username, props.GetCoreProperties(), IdentityType.User, resourceObj.Active ? IdentityStatus.Enabled : IdentityStatus.Disabled)
      {
        ManagerKey = GetManagerKey(resourceObj, identityService),
        ExternalID = resourceObj.ExternalId,
        Options = IdentityInstructionOptions.Upsert,
      });

      // The property instruction sends the full attribute list under the Create operation, paired
      // with the identity's Upsert option.
      results.Add(new PropertyInstruction(syncKey, SyncOperation.Create, props));
      return results;
    }

    /// <summary>
    /// A patch that is not a ScimUserPatch becomes null here and is rejected by the generic
    /// overload.
    /// </summary>
    public IEnumerable<ISyncInstruction> UpdateOperation(string resourceId, ScimPatch resourceObj, IScimIdentityService identityService)
    {
      return this.UpdateOperation<ScimUserPatch>(resourceId, resourceObj as ScimUserPatch, identityService);
    }

    public IEnumerable<ISyncInstruction> UpdateOperation<TInput>(string resourceId, TInput resourceObj, IScimIdentityService identityService)
      where TInput : ScimUserPatch
    {
      if (string.IsNullOrWhiteSpace(resourceId))
      {
        throw new ArgumentNullException(nameof(resourceId));
      }

      if (resourceObj == null)
      {
        throw new ArgumentNullException(nameof(resourceObj));
      }

      if (identityService == null)
      {
        throw new ArgumentNullException(nameof(identityService));
      }

      // The patch is applied to the identity's current stored state, not to an empty user, so
      // attributes the patch leaves alone are carried into the replace unchanged.
      var resourceObject = identityService.GetIdentityByKey(resourceId, IdentityType.User).ToScimUser();
      resourceObject = resourceObj.Apply(resourceObject);

      // HasChanged is read after Apply. When it is false, an empty set is returned and nothing is
      // sent to the store.
      if (resourceObj.HasChanged)
      {
        // The patched user reuses the existing resourceId, and the update emits the same Replace
        // and ReplaceSet instructions that a full replace would.
        return this.ReplaceOperation(resourceId, resourceObject, identityService);
      }

      return new HashSet<ISyncInstruction>();
    }

    /// <summary>
    /// A resource that is not a ScimUser becomes null through the cast and fails the null check in
    /// the generic overload.
    /// </summary>
    public IEnumerable<ISyncInstruction> ReplaceOperation(string resourceId, ScimResource resourceObj, IScimIdentityService identityService)
    {
      return this.ReplaceOperation<ScimUser>(resourceId, resourceObj as ScimUser, identityService);
    }

    public IEnumerable<ISyncInstruction> ReplaceOperation<TInput>(string resourceId, TInput resourceObj, IScimIdentityService identityService)
      where TInput : ScimUser
    {
      // Unlike create, replace never generates an ID. All three arguments are checked before any
      // instruction is built.
      if (string.IsNullOrWhiteSpace(resourceId))
      {
        throw new ArgumentNullException(nameof(resourceId));
      }

      if (resourceObj == null)
      {
        throw new ArgumentNullException(nameof(resourceObj));
      }

      if (identityService == null)
      {
        throw new ArgumentNullException(nameof(identityService));
      }

      var syncKey = SyncKey.Create(resourceId);

      var props = GenerateProperties(resourceObj);
      // Both instructions use the same sync key. The identity instruction carries the Replace
      // option and the properties use ReplaceSet, where create uses Upsert and Create.
      return new HashSet<ISyncInstruction>
      {
        new IdentityInstruction(syncKey, resourceObj.Username, props.GetCoreProperties(), IdentityType.User, resourceObj.Active ? IdentityStatus.Enabled : IdentityStatus.Disabled)
        {
          ManagerKey = GetManagerKey(resourceObj, identityService),
          ExternalID = resourceObj.ExternalId,
          Options = IdentityInstructionOptions.Replace,
        },
        new PropertyInstruction(syncKey, SyncOperation.ReplaceSet, props),
      };
    }

    /// <summary>
    /// A delete sends only the identity with Deleted status. No property instruction is sent, and
    /// no username or properties are needed.
    /// </summary>
    public IEnumerable<ISyncInstruction> DeleteOperation(string resourceId)
    {
      // Create the core syncInstruction.
      var results = new HashSet<ISyncInstruction>();

      // Built the same way as in create and replace, so the delete targets the identity those
      // operations wrote.
      var syncKey = SyncKey.Create(resourceId);
      results.Add(new IdentityInstruction(syncKey, null, IdentityType.User, IdentityStatus.Deleted));

      return results;
    }

    /// <summary>
    /// Parses a body as a full ScimUser, the input that create and replace expect.
    /// </summary>
    public ScimResource LoadFromJsonString(string jsonString)
    {
      return InstructionBuilderFactory.LoadFromJsonString<ScimUser>(jsonString);
    }

    /// <summary>
    /// Parses a body as a patch document, the input that UpdateOperation expects.
    /// </summary>
    public ScimPatch LoadPatchResourceFromJsonString(string jsonString)
    {
      return InstructionBuilderFactory.LoadFromJsonString<ScimUserPatch>(jsonString);
    }

    /// <summary>
    /// Returns SyncKey.Empty when the user, the enterprise extension or the manager is missing, or
    /// when the manager value is blank. Otherwise the manager reference's lookup value is treated
    /// as a SCIM ID and translated by the identity service into the stored key.
    /// </summary>
    internal SyncKey GetManagerKey(ScimUser user, IScimIdentityService identityService)
    {
      if (user?.EnterpriseUser?.Manager == null || string.IsNullOrWhiteSpace(user?.EnterpriseUser?.Manager?.Value))
      {
        return SyncKey.Empty;
      }

      string managerKey = user.EnterpriseUser.Manager.GetLookupValue(false);

      return SyncKey.Create(identityService.GetKeyForScimId(managerKey));
    }

    /// <summary>
    /// scimUser must not be null. Username, DisplayName and ExternalId are always added, even when
    /// null, while the optional scalar attributes are added only when they are non-null.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimUser scimUser)
    {
      var props = new List<IdentityProperty>
      {
        new IdentityProperty(CoreProperty.Name, "Username", scimUser.Username),
        new IdentityProperty(CoreProperty.DisplayName, "DisplayName", scimUser.DisplayName),
        new IdentityProperty(CoreProperty.None, "ExternalId", scimUser.ExternalId),
      };

      if (scimUser.Language != null)
      {
        props.Add(new IdentityProperty(CoreProperty.None, "Language", scimUser.Language));
      }

      if (scimUser.Locale != null)
      {
        props.Add(new IdentityProperty(CoreProperty.None, "Locale", scimUser.Locale));
      }

      if (scimUser.NickName != null)
      {
        props.Add(new IdentityProperty(CoreProperty.None, "NickName", scimUser.NickName));
      }

      if (scimUser.ProfileUrl != null)
      {
        props.Add(new IdentityProperty(CoreProperty.None, "ProfileUrl", scimUser.ProfileUrl));
      }

      if (scimUser.Timezone != null)
      {
        props.Add(new IdentityProperty(CoreProperty.None, "Timezone", scimUser.Timezone));
      }

      if (scimUser.Title != null)
      {
        props.Add(new IdentityProperty(CoreProperty.None, "Title", scimUser.Title));
      }

      if (scimUser.UserType != null)
      {
        props.Add(new IdentityProperty(CoreProperty.None, "UserType", scimUser.UserType));
      }

      // Add main attributes.
      props.AddRange(GenerateProperties(scimUser.Name));
      props.AddRange(GenerateProperties(scimUser.EnterpriseUser));
      // Each array overload accepts null, but they behave differently. A null email array still
      // yields one empty Email entry, while null phone or photo arrays yield nothing.
      props.AddRange(GenerateProperties(scimUser.Emails));
      props.AddRange(GenerateProperties(scimUser.PhoneNumbers));
      props.AddRange(GenerateProperties(scimUser.Photos));
      props.AddRange(GenerateProperties(scimUser.Addresses));
      props.AddRange(GenerateProperties(scimUser.Certificates));
      props.AddRange(GenerateProperties(scimUser.Entitlements));
      props.AddRange(GenerateProperties(scimUser.IMs));

      return props;
    }

    /// <summary>
    /// Every access goes through ?., so a null name produces an empty list. FirstName and LastName
    /// are tagged as core properties; the other fields use CoreProperty.None.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimUserName scimUserName)
    {
      var properties = new List<IdentityProperty>();

      if (scimUserName?.FirstName != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.FirstName, "Name.FirstName", scimUserName?.FirstName));
      }

      if (scimUserName?.MiddleName != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.None, "Name.MiddleName", scimUserName?.MiddleName));
      }

      if (scimUserName?.LastName != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.LastName, "Name.LastName", scimUserName?.LastName));
      }

      if (scimUserName?.Prefix != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.None, "Name.Prefix", scimUserName?.Prefix));
      }

      if (scimUserName?.Suffix != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.None, "Name.Suffix", scimUserName?.Suffix));
      };

      if (scimUserName?.Formatted != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.None, "Name.Formatted", scimUserName?.Formatted));
      };

      return properties;
    }

    /// <summary>
    /// Department is the only field here tagged as a core property. A null extension contributes
    /// nothing.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimEnterpriseUser scimEnterpriseUser)
    {
      if (scimEnterpriseUser == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      var properties = new List<IdentityProperty>();

      if (scimEnterpriseUser?.CostCenter != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.None, "EnterpriseUser.CostCenter", scimEnterpriseUser?.CostCenter));
      }

      if (scimEnterpriseUser?.Department != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.Department, "EnterpriseUser.Department", scimEnterpriseUser?.Department));
      }

      if (scimEnterpriseUser?.Division != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.None, "EnterpriseUser.Division", scimEnterpriseUser?.Division));
      }

      if (scimEnterpriseUser?.EmployeeNumber != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.None, "EnterpriseUser.EmployeeNumber", scimEnterpriseUser?.EmployeeNumber));
      }

      if (scimEnterpriseUser?.Organization != null)
      {
        properties.Add(new IdentityProperty(CoreProperty.None, "EnterpriseUser.Organization", scimEnterpriseUser?.Organization));
      }

      return properties;
    }

    /// <summary>
    /// The summary Email takes the value of the first entry marked primary, otherwise the first
    /// entry's value, and null for an empty array. For example, [work (not primary), home
    /// (primary)] gives home's value, followed by Email.IsPrimary.0, Email.Kind.0, Email.Value.0,
    /// then the same three keys with .1.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimEmail[] scimEmails)
    {
      var results = new List<IdentityProperty>();

      if (scimEmails != null)
      {
        results.Add(new IdentityProperty(CoreProperty.Email, "Email", scimEmails.Any(a => a.IsPrimary) ? scimEmails.First(f => f.IsPrimary).Value : scimEmails.FirstOrDefault()?.Value));

        for (var i = 0; i < scimEmails.Length; i++)
        {
          results.AddRange(GenerateProperties(scimEmails[i], $".{i}"));
        }
      }
      else
      {
        results.Add(new IdentityProperty(CoreProperty.Email, "Email", string.Empty));
      }

      return results;
    }

    /// <summary>
    /// When postFix is null the interpolation adds nothing, giving plain keys such as Email.Kind.
    /// IsPrimary is stored as the bool's text, "True" or "False".
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimEmail scimEmail, string postFix = null)
    {
      if (scimEmail == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      return new List<IdentityProperty>
      {
        new IdentityProperty(CoreProperty.None, $"Email.IsPrimary{postFix}", scimEmail.IsPrimary.ToString()),
        new IdentityProperty(CoreProperty.None, $"Email.Kind{postFix}", scimEmail.Kind),
        new IdentityProperty(CoreProperty.None, $"Email.Value{postFix}", scimEmail.Value),
      };
    }

    /// <summary>
    /// Follows the same primary-then-first rule as the email overload, but a null array adds no
    /// PhoneNumber summary entry.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimPhone[] scimPhoneNumbers)
    {
      var results = new List<IdentityProperty>();

      if (scimPhoneNumbers != null)
      {
        results.Add(new IdentityProperty(CoreProperty.PhoneNumber, "PhoneNumber", scimPhoneNumbers.Any(a => a.IsPrimary) ? scimPhoneNumbers.First(f => f.IsPrimary).Value : scimPhoneNumbers.FirstOrDefault()?.Value));

        for (var i = 0; i < scimPhoneNumbers.Length; i++)
        {
          results.AddRange(GenerateProperties(scimPhoneNumbers[i], $".{i}"));
        }
      }

      return results;
    }

    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimPhone scimPhone, string postFix = null)
    {
      if (scimPhone == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      return new List<IdentityProperty>
      {
        new IdentityProperty(CoreProperty.None, $"PhoneNumber.IsPrimary{postFix}", scimPhone.IsPrimary.ToString()),
        new IdentityProperty(CoreProperty.None, $"PhoneNumber.Kind{postFix}", scimPhone.Kind),
        new IdentityProperty(CoreProperty.None, $"PhoneNumber.Value{postFix}", scimPhone.Value),
      };
    }

    /// <summary>
    /// ThumbnailUrl takes the value of the first photo whose Kind equals "thumbnail", compared
    /// without regard to case. If no photo matches, including when the array is empty, it is set to
    /// an empty string.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimPhoto[] scimPhotos)
    {
      var results = new List<IdentityProperty>();

      if (scimPhotos != null)
      {
        results.Add(new IdentityProperty(CoreProperty.ThumbnailUrl, "Photo", scimPhotos.Any(a => string.Equals(a.Kind, "thumbnail", StringComparison.OrdinalIgnoreCase)) ? scimPhotos.First(f => string.Equals(f.Kind, "thumbnail", StringComparison.OrdinalIgnoreCase)).Value.ToString() : string.Empty));

        for (var i = 0; i < scimPhotos.Length; i++)
        {
          results.AddRange(GenerateProperties(scimPhotos[i], $".{i}"));
        }
      }

      return results;
    }

    /// <summary>
    /// Value is converted to text with ToString, the same way as in the thumbnail summary above.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimPhoto scimPhoto, string postFix = null)
    {
      if (scimPhoto == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      return new List<IdentityProperty>
      {
        new IdentityProperty(CoreProperty.None, $"Photo.Kind{postFix}", scimPhoto.Kind),
        new IdentityProperty(CoreProperty.None, $"Photo.Value{postFix}", scimPhoto.Value.ToString()),
      };
    }

    /// <summary>
    /// Addresses get no summary entry, only indexed ones. Two addresses yield keys ending in .0 and
    /// .1.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimAddress[] scimAddresses)
    {
      if (scimAddresses == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      var properties = new List<IdentityProperty>();

      for (var i = 0; i < scimAddresses.Length; i++)
      {
        properties.AddRange(GenerateProperties(scimAddresses[i], $".{i}"));
      }

      return properties;
    }

    /// <summary>
    /// Each address always yields all six keys, even when some of the fields are null.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimAddress scimAddress, string postFix = null)
    {
      if (scimAddress == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      return new List<IdentityProperty>
      {
        new IdentityProperty(CoreProperty.None, $"Address.Formatted{postFix}", scimAddress.Formatted),
        new IdentityProperty(CoreProperty.None, $"Address.IsPrimary{postFix}", scimAddress.IsPrimary),
        new IdentityProperty(CoreProperty.None, $"Address.Locality{postFix}", scimAddress.Locality),
        new IdentityProperty(CoreProperty.None, $"Address.PostalCode{postFix}", scimAddress.PostalCode),
        new IdentityProperty(CoreProperty.None, $"Address.Region{postFix}", scimAddress.Region),
        new IdentityProperty(CoreProperty.None, $"Address.StreetAddress{postFix}", scimAddress.StreetAddress),
      };
    }

    /// <summary>
    /// Null certificates and certificates without bytes are skipped, but the index still advances.
    /// For example, [null, cert] produces only Certificate.1.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimCertificate[] scimCertificates)
    {
      if (scimCertificates == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      var properties = new List<IdentityProperty>();

      for (var i = 0; i < scimCertificates.Length; i++)
      {
        properties.AddRange(GenerateProperties(scimCertificates[i], $".{i}"));
      }

      return properties;
    }

    /// <summary>
    /// The certificate's whole byte array is encoded as Base64 text under a single key.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimCertificate scimCertificate, string postFix = null)
    {
      if (scimCertificate == null || scimCertificate.Value == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      return new List<IdentityProperty>
      {
        new IdentityProperty(CoreProperty.None, $"Certificate{postFix}", Convert.ToBase64String(scimCertificate.Value, 0, scimCertificate.Value.Length)),
      };
    }

    /// <summary>
    /// Each entitlement yields one entry keyed Entitlement.i, holding only its Value.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimEntitlement[] scimEntitlements)
    {
      if (scimEntitlements == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      var properties = new List<IdentityProperty>();

      for (var i = 0; i < scimEntitlements.Length; i++)
      {
        properties.AddRange(GenerateProperties(scimEntitlements[i], $".{i}"));
      }

      return properties;
    }

    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimEntitlement scimEntitlement, string postFix = null)
    {
      if (scimEntitlement == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      return new List<IdentityProperty>
      {
        new IdentityProperty(CoreProperty.None, $"Entitlement{postFix}", scimEntitlement.Value),
      };
    }

    /// <summary>
    /// A null array contributes nothing. Each instant-messaging entry yields three indexed keys.
    /// </summary>
    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimIM[] scimIMs)
    {
      if (scimIMs == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      var properties = new List<IdentityProperty>();

      for (var i = 0; i < scimIMs.Length; i++)
      {
        properties.AddRange(GenerateProperties(scimIMs[i], $".{i}"));
      }

      return properties;
    }

    internal static IEnumerable<IdentityProperty> GenerateProperties(ScimIM scimIM, string postFix = null)
    {
      if (scimIM == null)
      {
        return Enumerable.Empty<IdentityProperty>();
      }

      return new List<IdentityProperty>
      {
        new IdentityProperty(CoreProperty.None, $"IM.IsPrimary{postFix}", scimIM.IsPrimary),
        new IdentityProperty(CoreProperty.None, $"IM.Kind{postFix}", scimIM.Kind),
        new IdentityProperty(CoreProperty.None, $"IM.Value{postFix}", scimIM.Value),
      };
    }
  }
}
