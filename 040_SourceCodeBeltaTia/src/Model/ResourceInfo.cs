namespace SourceCode.BeltaTia.Model
{
  using System;

  /// <summary>
  /// Object containing properties for resource.
  /// </summary>
  public class ResourceInfo
  {
    /// <summary>
    /// Gets or sets the locale.
    /// </summary>
    /// <value>
    /// The locale.
    /// </value>
    public string locale { get; set; }

    /// <summary>
    /// Gets or sets the commands.
    /// </summary>
    /// <value>
    /// The commands.
    /// </value>
    public string commands { get; set; }

    /// <summary>
    /// Gets or sets the appdx.
    /// </summary>
    /// <value>
    /// The appdx.
    /// </value>
    public string appdx { get; set; }
  }
}
