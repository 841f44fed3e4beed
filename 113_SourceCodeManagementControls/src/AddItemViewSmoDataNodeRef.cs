using System.Windows.Forms;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.SmartObjects.DataTags;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The view model that represents smartobject configured data.
    /// </summary>
    public class AddItemViewSmoDataNodeRef : AddItemViewComplexTypeNodeRef
    {
        #region Public Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="AddItemViewSmoDataNodeRef"/> class with the specified data tag reference.
        /// </summary>
        /// <param name="memberRef">The data tag reference.</param>
        public AddItemViewSmoDataNodeRef(MemberRefBase memberRef) : base(memberRef)
        {
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets a value that represents the checked state of the node.
        /// </summary>
        /// <value>A <see cref="CheckState"/> that represents the checked state of the node.</value>
        public override CheckState Checked
        {
            get
            {
                return base.Checked;
            }
            set
            {
                if (base.Checked != value)
                {
                    // The stored state is set before the parents are refreshed, because their
                    // RefreshType reads the Checked values of their children.
                    base.Checked = value;

                    // gets the smartobject parent node if the parent node is smartobject reference
                    if (Parent is AddItemViewSmoNodeRef && (Parent as AddItemViewSmoNodeRef).LinkedNode != null)
                    {
                        ((Parent as AddItemViewSmoNodeRef).LinkedNode as AddItemViewSmoNode).RefreshType(); // refresh smartobject underlined node
                        (Parent as AddItemViewSmoNodeRef).RefreshType(); // refresh smartobject reference node
                    }
                    else if (Parent is AddItemViewSmoNode)
                    {
                        (Parent as AddItemViewSmoNode).RefreshType(); // refresh smartobject node
                    }
                }
            }
        }
        #endregion Public Properties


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
