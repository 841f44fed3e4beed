namespace SourceCode.BeltaTia.Model
{
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// Base model for all models acting as parameter holders from POST requests
  /// </summary>
  public class BaseParameterObject
  {
    /// <summary>
    /// Gets or sets the host.
    /// </summary>
    /// <value>
    /// The host.
    /// </value>
    [Required]
    public string Host { get; set; }
  }
}
