namespace SourceCode.BeltaTia.Model
{
  using System;

  /// <summary>
  /// Object containing parameters for searching identities.
  /// </summary>
  public class IdentitySearch : BaseParameterObject
  {
    /// <summary>
    /// Gets or sets the host.
    /// </summary>
    /// <value>
    /// The host.
    /// </value>
    public string host { get; set; }

    /// <summary>
    /// Gets or sets the label.
    /// </summary>
    /// <value>
    /// The label.
    /// </value>
    public string label { get; set; }

    /// <summary>
    /// Gets or sets the name of the partial.
    /// </summary>
    /// <value>
    /// The name of the partial.
    /// </value>
    public string partialName { get; set; }

    /// <summary>
    /// Gets or sets the page.
    /// </summary>
    /// <value>
    /// The page.
    /// </value>
    public int page { get; set; }

    /// <summary>
    /// Gets or sets the size of the page.
    /// </summary>
    /// <value>
    /// The size of the page.
    /// </value>
    public int pageSize { get; set; }

    /// <summary>
    /// Gets or sets the types to return.
    /// </summary>
    /// <value>
    /// The types to return.
    /// </value>
    public string typesToReturn { get; set; }
  }
}
