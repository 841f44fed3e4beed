using SourceCode.ComponentModel;
using SourceCode.ComponentModel.ModelBuilders;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Reference view node that represents an image.
    /// </summary>
    public class AddItemViewImageNodeRef : AddItemViewComplexTypeNodeRef
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddItemViewImageNodeRef class.
        /// </summary>
        /// <param name="memberRef">underlying model item</param>
        public AddItemViewImageNodeRef(MemberRefBase memberRef)
            : base(memberRef)
        {
        }
        #endregion

        #region Implementation
        ///<summary>
        ///Base implementation of expanding a node.
        ///</summary>
        protected override void OnExpand()
        { 
            // Adds no behaviour of its own; the override only forwards to the base expansion, so
            // child creation follows the complex type reference rules.
            base.OnExpand();
        }
        #endregion
    }
}
