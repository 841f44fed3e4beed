/*
 * Specializes the lookup reference for a user's manager. Its overrides exist only to attach
 * manager-specific JSON names and metadata; the behaviour comes from the base class.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimManager : ScimLookupReference
  {
    private const string ElementName = "manager";

    [JsonProperty(Order = 10, PropertyName = "value", Required = Required.DisallowNull)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Required = true,
      Description = "The id of the SCIM resource representing the User's manager.")]
    public override string Value { get; set; }

    [JsonProperty(Order = 15, PropertyName = "$ref", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Type = PropertyType.reference,
      ReferenceTypes = new[] { "User" },
      Description = "The URI of the SCIM resource representing the User's manager.")]
    public override string Reference
    {
      // Delegating to the base keeps the base setter, which parses the string into the base
      // class's URI.
      get => base.Reference;
      set => base.Reference = value;
    }

    /// <summary>
    /// "manager" feeds the base error messages, for example "'manager.ref' is not a valid URI".
    /// </summary>
    public override string ReferenceName => ElementName;

    /// <summary>
    /// Here the name is written as displayName, whereas the base class uses display.
    /// </summary>
    [JsonProperty(Order = 20, PropertyName = "displayName", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadOnly,
      Description = "The displayName of the User's manager.")]
    public override string DisplayName { get; set; }

    [JsonConstructor]
    public ScimManager()
    {
    }
  }
}
