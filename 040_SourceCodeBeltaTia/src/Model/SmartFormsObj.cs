namespace SourceCode.BeltaTia.Model
{
  /// <summary>
  /// SmartFormsObj class
  /// </summary>
  public class SmartFormsObj
  {
    /// <summary>
    /// Gets or sets the host.
    /// </summary>
    public string host { get; set; }
    /// <summary>
    /// Gets or sets to serialize.
    /// </summary>
    /// <value>
    /// To serialize.
    /// </value>
    public string toSerialize { get; set; }
  }
}
