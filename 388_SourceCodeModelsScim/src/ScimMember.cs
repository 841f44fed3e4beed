/*
 * Specializes the lookup reference for a group member, which may point at a user or a group, with
 * value and $ref marked immutable.
 */
using Newtonsoft.Json;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Patching;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  [ObjectMetadata(JsonEqualityComparer = typeof(JTokenValueKeyComparer))]
  public class ScimMember : ScimLookupReference
  {
    private const string ElementName = "member";

    [JsonProperty(Order = 10, PropertyName = "value", Required = Required.DisallowNull)]
    [PropertyMetadata(Mutability = PropertyMutability.Immutable, Required = true,
      Description = "Identifier of the member of this Group.")]
    public override string Value { get; set; }

    [JsonProperty(Order = 15, PropertyName = "$ref", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.Immutable, Type = PropertyType.reference,
      ReferenceTypes = new[] { "User", "Group" },
      Description = "The URI corresponding to a SCIM resource that is a member of this Group.")]
    public override string Reference
    {
      // As in the manager override, the setter routes through the base so the URI is still parsed.
      get => base.Reference;
      set => base.Reference = value;
    }

    /// <summary>
    /// Errors from the base checks read as 'member.value' or 'member.ref'.
    /// </summary>
    public override string ReferenceName => ElementName;

    /// <summary>
    /// Only the metadata differs from the base property: it marks the display name as display-only.
    /// </summary>
    [PropertyMetadata(Mutability = PropertyMutability.DisplayOnly)]
    public override string DisplayName { get; set; }

    [JsonConstructor]
    public ScimMember()
    {
    }
  }
}
