/*
 * Wraps one role string under "value", where an explicit JSON null is rejected on read.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimRole
  {
    private const string ElementName = "role";
    internal const string ArrayName = "roles";

    [JsonProperty(Order = 10, PropertyName = "value", Required = Required.DisallowNull)]
    public string Value { get; set; }

    [JsonConstructor]
    public ScimRole()
    {
    }
  }
}
