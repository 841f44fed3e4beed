namespace SourceCode.BeltaTia.Model.UserOptions
{
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// User Options parameter class
  /// </summary>
  public class UserOptionsParameter : BaseParameterObject
  {
    /// <summary>
    /// Gets or sets the canvas selection inverted.
    /// </summary>
    /// <value>
    /// The canvas selection inverted.
    /// </value>
    [Required]
    public bool CanvasSelectionInverted { get; set; }
  }
}
