using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Node used for representing a validation pattern.
    /// </summary>
    public class AddItemViewValidationPatternNode : AddItemViewComplexTypeNode
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddItemViewValidationPatternNode class.
        /// </summary>
        /// <param name="complexType">underlying model item</param>
        public AddItemViewValidationPatternNode(ComplexType complexType)
            : base(complexType)
        {
        }
        #endregion
    }
}
