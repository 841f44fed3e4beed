namespace SourceCode.Web.Api.Workflow.Models
{
  /// <summary>
  /// Marks whether a custom task action can be applied to many tasks at once.
  /// </summary>
  public class TaskCustomAction
  {
    public bool Batchable { get; set; }
  }

  public class UserDefinedDataField
  {
    /// <summary>
    /// Gets or sets the data fields's name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the data field's value
    /// </summary>
    public object Value { get; set; }
  }
}
