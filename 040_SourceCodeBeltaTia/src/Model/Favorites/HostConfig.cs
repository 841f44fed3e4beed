namespace SourceCode.BeltaTia.Model.Favorites
{
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// HostConfig class containig host name and related configuration
  /// </summary>
  public class HostConfig
  {
    /// <summary>
    /// Model validation rejects a null or empty Host.
    /// </summary>
    [Required]
    public string Host { get; set; }

    [Required]
    public string Config { get; set; }
  }
}
