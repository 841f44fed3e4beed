using System;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The view model that represents smartobject.
    /// </summary>
    public class AddItemViewSmoNode : AddItemViewComplexTypeNode
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="AddItemViewSmoNode"/> class with the specified smartobject reference.
        /// </summary>
        /// <param name="complexType">The complex type of item to represent.</param>
        public AddItemViewSmoNode(ComplexType complexType) : base(complexType)
        {
        }

        #region Internal Methods

        /// <summary>
        /// Resolve the type of view model node.
        /// </summary>
        internal void RefreshType()
        {
            // Only ticked tagged-data children count, so the label stays plain "SmartObject" both
            // for an empty node and for one whose tagged-data children are all unchecked or
            // indeterminate.
            if (Nodes.OfType<AddItemViewSmoDataNodeRef>().Where(x => x.Checked == CheckState.Checked).Any())
            {
                // The suffix text comes from resources, while the "SmartObject" prefix is a fixed
                // literal and is not localised.
                Type = string.Format("{0} {1}", "SmartObject", Resources.WithSmoDataTag); // type name from resx file, added to smartobject type node
            }
            else
            {
                Type = "SmartObject";
            }
        }

        #endregion Internal Methods
    }
}
