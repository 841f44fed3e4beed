using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
  /// <summary>
  /// Node used for representing a SmartForms Form.
  /// </summary>
  /// <remarks>
  /// This type of node is not used for placing the SmartForms items that should be added.
  /// </remarks>
  public class AddItemViewSmartFormsNode : AddItemViewComplexTypeNode
  {
    #region Constructor
    /// <summary>
    /// Initializes a new instance of the AddItemViewSmartFormsNode class.
    /// </summary>
    /// <param name="complexType">underlying model item</param>
    public AddItemViewSmartFormsNode(ComplexType complexType)
      : base(complexType)
    {
    }
    #endregion
  }
}
