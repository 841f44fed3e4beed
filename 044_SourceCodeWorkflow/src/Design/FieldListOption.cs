using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Design
{
  /// <summary>
  /// The FieldListOption enumerator. Used to tell the designer
  /// what to add to the designer.
  /// </summary>
  public enum FieldListOption
  {
    /// <summary>
    /// No additional options.
    /// </summary>
    None,
    /// <summary>
    /// All options.
    /// </summary>
    All ,
    /// <summary>
    /// Only Slot options.
    /// </summary>
    Slots,
    ShowContext,
    SingleUser,
    CommaDelimitedList
  }
}
