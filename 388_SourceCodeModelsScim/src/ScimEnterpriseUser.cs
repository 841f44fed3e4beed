/*
 * Represents the enterprise user extension object, keyed by its URN, of which only the manager
 * reference reaches JSON. The five organization strings carry both JsonProperty and JsonIgnore.
 * Newtonsoft gives JsonIgnore precedence, so they are neither written nor populated during
 * deserialization. They exist only as in-memory values.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using SourceCode.Models.Scim.Attributes;
using SourceCode.Models.Scim.Enums;

namespace SourceCode.Models.Scim
{
  [JsonObject(ElementName)]
  public class ScimEnterpriseUser
  {
    /// <summary>
    /// ElementName and Urn hold the same string, so either one can name the extension key.
    /// </summary>
    public const string ElementName = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User";
    public const string Urn = "urn:ietf:params:scim:schemas:extension:enterprise:2.0:User";

    /// <summary>
    /// Order 40 places manager after the slots 10 to 30. The nested ScimManager brings its own
    /// value and $ref validation.
    /// </summary>
    [JsonProperty(Order = 40, PropertyName = "manager", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [PropertyMetadata(Mutability = PropertyMutability.ReadWrite, Type = PropertyType.complex,
      Description = "The User's manager. A complex type that optionally allows service providers to represent organizational hierarchy by referencing the 'id' attribute of another User.")]
    public virtual ScimManager Manager { get; set; }

    [JsonConstructor]
    public ScimEnterpriseUser()
    {
    }

    /// <summary>
    /// Removing JsonIgnore here would let the JsonProperty settings take effect and add
    /// employeeNumber to the JSON.
    /// </summary>
    [JsonProperty(Order = 10, PropertyName = "employeeNumber", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [JsonIgnore]
    public string EmployeeNumber { get; set; }

    [JsonProperty(Order = 15, PropertyName = "costCenter", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [JsonIgnore]
    public string CostCenter { get; set; }

    [JsonProperty(Order = 20, PropertyName = "organization", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [JsonIgnore]
    public string Organization { get; set; }

    [JsonProperty(Order = 25, PropertyName = "division", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [JsonIgnore]
    public string Division { get; set; }

    [JsonProperty(Order = 30, PropertyName = "department", NullValueHandling = NullValueHandling.Ignore,
      DefaultValueHandling = DefaultValueHandling.Include)]
    [JsonIgnore]
    public string Department { get; set; }
  }
}
