/*
 * Process record exchanged as JSON, with each key set by JsonProperty.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Designer.Client
{
  public interface IProcessInfo
  {
    [JsonProperty("fullName")]
    string FullName { get; set; }
    [JsonProperty("processId")]
    int ProcessID { get; set; }
    /// <summary>
    /// Left out of JSON; MajorNo, MinorNo and Version are serialized instead.
    /// </summary>
    [JsonIgnore]
    int VersionNumber { get; set; }
    [JsonProperty("dateCreated")]
    DateTime DateCreated { get; set; }
    /// <summary>
    /// Some JSON keys differ from property names: Owner is createdBy, ProcessID is processId and Id
    /// is objectId.
    /// </summary>
    [JsonProperty("createdBy")]
    string Owner { get; set; }
    [JsonProperty("checkedOutBy")]
    string CheckedOutBy { get; set; }
    [JsonProperty("jsonId")]
    Guid JsonId { get; set; }
    [JsonProperty("objectId")]
    int Id { get; set; }
    [JsonProperty("clientIdentifier")]
    Guid ClientIdentifier { get; set; }
    [JsonProperty("designerVersion")]
    int DesignerVersion { get; set; }
    [JsonProperty("json")]
    string Json { get; set; }
    [JsonProperty("dateModified")]
    DateTime DateModified { get; set; }
    [JsonProperty("modifiedBy")]
    string ModifiedBy { get; set; }
    [JsonProperty("categoryId")]
    int CategoryId { get; set; }
    [JsonProperty("categoryFullPath")]
    string CategoryFullPath { get; set; }
    [JsonProperty("majorNo")]
    int MajorNo { get; set; }
    [JsonProperty("minorNo")]
    int MinorNo { get; set; }
    /// <summary>
    /// The only capitalized key in this interface.
    /// </summary>
    [JsonProperty("Version")]
    string Version { get; set; }
  }
}
