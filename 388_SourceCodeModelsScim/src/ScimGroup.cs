/*
 * Represents a SCIM group resource: the inherited id, meta and externalId plus a required display
 * name and an optional array of member references. Newtonsoft sorts by Order across the class
 * hierarchy. The JSON therefore comes out as schemas, id, meta, externalId, displayName, members.
 * ValidateRequestModel checks the display name first and then defers to each member's own
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Newtonsoft.Json;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Validation;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimGroup : ScimResource, IValidator
  {
    public const string ElementName = "group";
    public const string ResourceType = "Group";
    public const string Urn = "urn:ietf:params:scim:schemas:core:2.0:Group";

    /// <summary>
    /// Returns a fresh list holding only the core group URN on each read.
    /// </summary>
    public override IList<string> Schemas => new List<string> { Urn };

    [JsonProperty(Order = 10, PropertyName = "displayName", Required = Required.DisallowNull)]
    [PropertyMetadata(Mutability = PropertyMutability.Immutable, Required = true,
      Description = "A human-readable name for the Group. REQUIRED.")]
    public string DisplayName { get; set; }

    [JsonProperty(Order = 20, PropertyName = "members", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, MultiValued = true, Type = PropertyType.complex,
      Description = "A list of members of the Group.")]
    public virtual ScimMember[] Members { get; set; }

    [JsonConstructor]
    public ScimGroup()
    {
    }

    public ScimGroup(string id, ScimMetadata metadata, string displayName, ScimMember[] members,
      string externalId = null) : base(id, metadata, externalId)
    {
      // The constructor rejects whitespace-only names. ValidateRequestModel below rejects only
      // null or empty ones.
      if (string.IsNullOrWhiteSpace(displayName))
        throw new ArgumentNullException(nameof(displayName));

      DisplayName = displayName;
      Members = members;
    }

    public ScimError ValidateRequestModel()
    {
      if (string.IsNullOrEmpty(DisplayName))
        return new ScimError(HttpStatusCode.BadRequest, "DisplayName is always required.",
          ScimErrorKind.InvalidValue);

      // A null or empty array skips the loop. Null entries are passed over by the ?. call. The
      // first member error is returned without checking the members after it.
      if (Members?.Length > 0)
        foreach (var member in Members)
        {
          var error = member?.ValidateRequestModel();

          if (error != null)
            return error;
        }

      return null;
    }
  }
}
