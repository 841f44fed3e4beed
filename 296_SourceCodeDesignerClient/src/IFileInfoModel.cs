/*
 * File-style metadata for a process, with the camel-case JSON names given by each JsonProperty.
 * Dates are plain strings here, unlike the DateTime values in IProcessInfo, and DesignerVersion is
 * the only integer.
 */
using Newtonsoft.Json;

namespace SourceCode.Designer.Client
{
  public interface IFileInfoModel
  {
    [JsonProperty("categoryId")]
    string CategoryId { get; set; }

    [JsonProperty("categoryName")]
    string CategoryName { get; set; }

    [JsonProperty("path")]
    string Path { get; set; }

    [JsonProperty("owner")]
    string Owner { get; set; }

    [JsonProperty("modifiedOwner")]
    string ModifiedOwner { get; set; }

    [JsonProperty("createdDate")]
    string CreatedDate { get; set; }

    [JsonProperty("modifiedDate")]
    string ModifiedDate { get; set; }

    [JsonProperty("title")]
    string Title { get; set; }

    [JsonProperty("designerVersion")]
    int DesignerVersion { get; set; }

    [JsonProperty("clientIdentifier")]
    string ClientIdentifier { get; set; }
  }
}
