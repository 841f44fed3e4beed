using System.Resources;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The view model that represents webworkflow.
    /// </summary>
    public class AddItemViewWebWorkflowNode : AddItemViewComplexTypeNode
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="AddItemViewWebWorkflowNode"/> class with the specified smartobject reference.
        /// </summary>
        /// <param name="complexType">The complex type of item to represent.</param>
        public AddItemViewWebWorkflowNode(ComplexType complexType) : base(complexType)
        {
        }
    }
}
