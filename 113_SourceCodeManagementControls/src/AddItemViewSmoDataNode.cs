using System.Resources;
using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.SmartObjects;
using SourceCode.ComponentModel.SmartObjects.DataTags;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The view model that represents smartobject configured data.
    /// </summary>
    public class AddItemViewSmoDataNode : AddItemViewComplexTypeNode
    {
        #region Public Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="AddItemViewSmoDataNode"/> class with the specified complex type.
        /// </summary>
        /// <param name="complexType">The complex type of item to represent.</param>
        public AddItemViewSmoDataNode(ComplexType complexType) : base(complexType)
        {
        }

        #endregion Public Constructors

        #region Internal Methods

        /// <summary>
        /// Performs a check to determine if the model node should be visible.
        /// </summary>
        internal protected override void CheckVisibility()
        {
            // Refer to property: StudioAPI.ComponentModel.SmartObjects.DataTags.SmoDataTag
            // A data tag is not supposed to have child elements. If the namespace of a datatag item but itself doesn't have child elements,
            // the datatag namespace item will be shown in VO/VS, SmoDataNode is equal to namespace concept from back end.
            // The fix is hidden this kind of namespace item.
            Visible = false;
        }

        #endregion Internal Methods
    }
}
