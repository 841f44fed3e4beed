/*
 * Holds one photo entry whose value is a Uri, which Newtonsoft reads and writes as a string, plus
 * an optional type label.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimPhoto
  {
    private const string ElementName = "photo";
    internal const string ArrayName = "photos";

    [JsonProperty(Order = 10, PropertyName = "value", Required = Required.DisallowNull)]
    public Uri Value { get; set; }

    [JsonProperty(Order = 15, PropertyName = "type", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public string Kind { get; set; }

    [JsonConstructor]
    public ScimPhoto()
    {
    }
  }
}
