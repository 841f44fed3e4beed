/*
 * Holds a resource's meta block: resource type, creation and modification times, location URI and
 * version.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimMetadata
  {
    private const string ElementName = "meta";

    [JsonProperty(Order = 10, PropertyName = "resourceType", Required = Required.DisallowNull)]
    public virtual string ResourceType { get; set; }

    /// <summary>
    /// DateTime cannot be null, so NullValueHandling.Ignore has no effect here. Because default
    /// values are included, an unset time is written as DateTime.MinValue.
    /// </summary>
    [JsonProperty(Order = 15, PropertyName = "created", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public virtual DateTime Created { get; set; }

    [JsonProperty(Order = 20, PropertyName = "lastModified", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public virtual DateTime LastModified { get; set; }

    [JsonProperty(Order = 25, PropertyName = "location", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    public virtual Uri Location { get; set; }

    /// <summary>
    /// Version is the only property here without DefaultValueHandling; a null version is left out
    /// of the output.
    /// </summary>
    [JsonProperty(Order = 30, PropertyName = "version", NullValueHandling = NullValueHandling.Ignore)]
    public virtual string Version { get; set; }

    [JsonConstructor]
    public ScimMetadata()
    {
    }
  }
}
