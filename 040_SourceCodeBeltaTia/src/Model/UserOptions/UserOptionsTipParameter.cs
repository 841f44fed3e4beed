namespace SourceCode.BeltaTia.Model.UserOptions
{
  using System;
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// User Options tip parameter class
  /// </summary>
  public class UserOptionsTipParameter : BaseParameterObject
  {
    /// <summary>
    /// Gets or sets the Tip Type.
    /// </summary>
    /// <value>
    /// The Tip Type.
    /// </value>
    [Required]
    public int TipType { get; set; }

    /// <summary>
    /// Gets or sets the Tip Value.
    /// </summary>
    /// <value>
    /// The Tip Value.
    /// </value>
    [Required]
    public bool TipValue { get; set; }
  }
}
