/*
 * Common base for SCIM resources that supplies the id, meta and externalId members and leaves the
 * schemas list to each subclass. The Order values 0 to 6 sit below the 10 and above used by
 * subclasses, so these members come first in the JSON.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Interfaces;

namespace SourceCode.Models.Scim
{
  public abstract class ScimResource : IScimCoreSchema
  {
    [JsonProperty(Order = 0, PropertyName = "schemas", Required = Required.DisallowNull)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Required = true)]
    public abstract IList<string> Schemas { get; }

    /// <summary>
    /// The metadata marks id as case-exact and always returned; a null id is left out of the JSON.
    /// </summary>
    [JsonProperty(Order = 2, PropertyName = "id", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.Immutable, CaseExact = true, Returned = PropertyReturned.always)]
    public virtual string Id { get; set; }

    [JsonProperty(Order = 4, PropertyName = "meta", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadOnly)]
    public virtual ScimMetadata Metadata { get; set; }

    [JsonProperty(Order = 6, PropertyName = "externalId", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadWrite)]
    public string ExternalId { get; set; }

    protected ScimResource()
    {
    }

    /// <summary>
    /// Subclass constructors such as ScimGroup's call this overload; it assigns the three values
    /// without checking them.
    /// </summary>
    protected ScimResource(string id, ScimMetadata metadata, string externalId)
    {
      Id = id;
      Metadata = metadata;
      ExternalId = externalId;
    }
  }
}
