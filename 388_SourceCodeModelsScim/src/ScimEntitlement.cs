/*
 * Wraps a single entitlement string under "value". Value has no Required setting, so a null is
 * accepted on read and written as null.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimEntitlement
  {
    private const string ElementName = "entitlement";
    internal const string ArrayName = "entitlements";

    [JsonProperty(Order = 10, PropertyName = "value")]
    public string Value { get; set; }

    [JsonConstructor]
    public ScimEntitlement()
    {
    }
  }
}
