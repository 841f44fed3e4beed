namespace SourceCode.BeltaTia.Model
{
  using System.ComponentModel.DataAnnotations;
  using Newtonsoft.Json;

  /// <summary>
  /// ObjectData class
  /// </summary>
  public class ObjectData
  {
    /// <summary>
    /// Gets or sets the designer host.
    /// </summary>
    /// <value>
    /// The host name.
    /// </value>
    [Required]
    [JsonProperty("host")]
    public string Host { get; set; }

    /// <summary>
    /// Gets or sets the hashes.
    /// </summary>
    /// <value>
    /// The hashes.
    /// </value>
    [Required]
    [JsonProperty("hashes")]
    public string Hashes { get; set; }

    /// <summary>
    /// Gets or sets the source item.
    /// </summary>
    /// <value>
    /// The source item.
    /// </value>
    [Required]
    [JsonProperty("sourceItem")]
    public string SourceItem { get; set; }
  }
}
