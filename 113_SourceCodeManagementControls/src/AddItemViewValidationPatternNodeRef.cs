namespace SourceCode.Management.Controls
{
    using SourceCode.ComponentModel;

    /// <summary>
    /// Reference node to represent a reference to a validation pattern.
    /// </summary>
    public class AddItemViewValidationPatternNodeRef : AddItemViewComplexTypeNodeRef
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddItemViewValidationPatternNodeRef class.
        /// </summary>
        /// <param name="memberRef">underlying model item</param>
        public AddItemViewValidationPatternNodeRef(MemberRefBase memberRef)
            : base(memberRef)
        {
        }
        #endregion

        #region Implementation
        /// <summary>
        /// Base implementation of expanding a node.
        /// </summary>
        protected override void OnExpand()
        {
            // Adds no behaviour of its own; expansion is entirely the base implementation.
            base.OnExpand();
        }
        #endregion
    }
}
