namespace SourceCode.BeltaTia.Model.Favorites
{
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// HostUniqueIdentifier class containing the host name and GUID
  /// </summary>
  public class HostUniqueIdentifier
  {
    [Required]
    public string Host { get; set; }

    /// <summary>
    /// Validation checks only that a value is present, not that it is a GUID.
    /// </summary>
    [Required]
    public string UniqueIdentifier { get; set; }
  }
}
