/*
 * Base for references that point at another resource either by its id in value or by a URI in
 * $ref. Group members and managers both use it. Setting Reference also parses the string into a
 * private Uri. ValidateRequestModel and GetLookupValue use that Uri to check the reference and
 * take its last path segment. Subclasses supply ReferenceName, which appears in every error
 * message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Extensions;
using SourceCode.Models.Scim.Validation;

namespace SourceCode.Models.Scim
{
  public abstract class ScimLookupReference : IValidator
  {
    [JsonProperty(Order = 10, PropertyName = "value", Required = Required.DisallowNull)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Required = true)]
    public virtual string Value { get; set; }

    private string _reference;

    [JsonProperty(Order = 15, PropertyName = "$ref", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [SwaggerIgnore]
    public virtual string Reference
    {
      get => _reference;
      set
      {
        // The raw string is stored before parsing, so Reference returns exactly what was set even
        // if parsing then throws.
        _reference = value;
        SetReferenceUri(value);
      }
    }

    [JsonIgnore]
    public abstract string ReferenceName { get; }

    [JsonIgnore]
    private Uri ReferenceUri;

    private void SetReferenceUri(string reference)
    {
      // Blank strings leave ReferenceUri as it was.
      if (string.IsNullOrWhiteSpace(reference))
        return;

      try
      {
        ReferenceUri = new Uri(reference, UriKind.Relative);
      }
      catch (UriFormatException)
      {
        ReferenceUri = new Uri(reference, UriKind.Absolute);
      }
    }

    [JsonProperty(Order = 20, PropertyName = "display", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadOnly)]
    public virtual string DisplayName { get; set; }

    [JsonConstructor]
    protected ScimLookupReference()
    {
    }

    public ScimError ValidateRequestModel()
    {
      var hasValue = !string.IsNullOrEmpty(Value);
      // Only null counts as missing here, whereas an empty Value also counts as missing.
      var hasReference = Reference != null;

      if (!hasValue && !hasReference)
        return new ScimError(HttpStatusCode.BadRequest,
          $"To modify a {ReferenceName} you must specify either a '{ReferenceName}.value' or '{ReferenceName}.ref'.",
          ScimErrorKind.InvalidValue);

      if (hasReference && !ReferenceUri.IsValidUri())
        return new ScimError(HttpStatusCode.BadRequest, $"'{ReferenceName}.ref' is not a valid URI",
          ScimErrorKind.InvalidValue);

      // The last segment of the ref must equal value, ignoring case. Ref "Users/abc" with value
      // "ABC" passes. "Users/abc/" splits to an empty last segment and fails.
      if (hasValue && hasReference &&
          !ReferenceUri.OriginalString.Split('/').Last().Equals(Value, StringComparison.OrdinalIgnoreCase))
        return new ScimError(HttpStatusCode.BadRequest,
          $"To modify a {ReferenceName} you specified a '{ReferenceName}.value' and '{ReferenceName}.ref' for different resources. You must specify either a '{ReferenceName}.value' or '{ReferenceName}.ref' or they should point to the same resource.",
          ScimErrorKind.InvalidValue);

      return null;
    }

    /// <summary>
    /// Returns value when present, otherwise the last path segment of the parsed ref, or null when
    /// neither was set. With validate set to true, a failing check throws InvalidOperationException
    /// carrying the error detail.
    /// </summary>
    public string GetLookupValue(bool validate = false)
    {
      if (validate)
      {
        var error = ValidateRequestModel();

        if (error != null)
          throw new InvalidOperationException(error.Detail);
      }

      if (!string.IsNullOrEmpty(Value))
        return Value;

      return ReferenceUri?.OriginalString.Split('/').Last();
    }
  }
}
