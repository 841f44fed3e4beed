/*
 * Models one email entry with a required address, an optional type label and a primary flag, and
 * checks an incoming request copy of it. Properties are serialized in the order value, type,
 * primary. The metadata attributes attach mutability, canonical type values and descriptions for
 * use elsewhere in the library. ValidateRequestModel returns a ScimError for the first rule that
 * fails, or null when the entry passes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Newtonsoft.Json;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Extensions;
using SourceCode.Models.Scim.Interfaces;
using SourceCode.Models.Scim.Patching;
using SourceCode.Models.Scim.Validation;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  [ObjectMetadata(JsonEqualityComparer = typeof(JTokenValueKeyAndTypeKeyComparer))]
  public class ScimEmail : ISupportPreferredValue, IValidator
  {
    private const string ElementName = "email";
    internal const string ArrayName = "emails";

    /// <summary>
    /// DisallowNull rejects an explicit JSON null for value but still allows the key to be absent;
    /// the validator below catches the absent or empty case.
    /// </summary>
    [JsonProperty(Order = 10, PropertyName = "value", Required = Required.DisallowNull)]
    [PropertyMetadata(Mutability = Enums.PropertyMutability.ReadWrite, Required = true,
      Description = "Email addresses for the user.The value SHOULD be canonicalized by the service provider, e.g., 'bjensen@example.com' instead of 'bjensen@EXAMPLE.COM'.Canonical type values of 'work', 'home', and 'other'.")]
    public string Value { get; set; }

    [JsonProperty(Order = 15, PropertyName = "type", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = Enums.PropertyMutability.ReadWrite, CanonicalValues = new[] { "work", "home", "other" },
      Description = "A label indicating the attribute's function, e.g., 'work' or 'home'.")]
    public string Kind { get; set; }

    [JsonProperty(Order = 20, PropertyName = "primary", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = Enums.PropertyMutability.ReadWrite,
      Description = "A Boolean value indicating the 'primary' or preferred attribute value for this attribute, e.g., the preferred mailing address or primary email address.The primary attribute value 'true' MUST appear no more than once.")]
    public bool IsPrimary { get; set; }

    [JsonConstructor]
    public ScimEmail()
    {
    }

    public ScimError ValidateRequestModel()
    {
      // Null and empty are both rejected before the format check, so IsValidEmail is only ever
      // called on a non-empty string.
      if (string.IsNullOrEmpty(Value))
        return new ScimError(HttpStatusCode.BadRequest, "email.value is always required.",
          ScimErrorKind.InvalidValue);
      if (!Value.IsValidEmail())
        return new ScimError(HttpStatusCode.BadRequest,
          "The attribute \'email.value\' must be a valid email as defined in [RFC5321].", ScimErrorKind.InvalidValue);
      // A null result means no rule failed.
      return null;
    }
  }
}
