namespace SourceCode.Management.Controls
{
    using SourceCode.ComponentModel;

    /// <summary>
    /// Class used for representing an association. The _Association_ type is for relationships between SmartObjects.
    /// </summary>
    /// <remarks>
    /// This node does not contribute in building up the model used by the Add Item page.
    /// </remarks>
    public class AddItemViewSmoAssNode : AddItemViewComplexTypeNode
    {

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddItemViewSmoAssNode class.
        /// </summary>
        /// <param name="complexType">underlying model item</param>
        public AddItemViewSmoAssNode(ComplexType complexType)
            : base(complexType)
        {
        }
        #endregion

        #region CheckVisibility override
        /// <summary>
        /// Class specific visibility decision.
        /// </summary>
        /// <remarks>
        /// Visibility is temporarily turned off.
        /// </remarks>
        protected internal override void CheckVisibility()
        {
          // Hidden unconditionally, so association nodes never appear in the tree even when they
          // have children.
          Visible = false;
        }
        #endregion
    }
}
