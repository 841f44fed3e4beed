using System;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing Node in Deployment view for a workflow event 
    /// </summary>
    internal class WorkflowEventNodeRef : ComplexTypeNodeRef
    {
        /// <summary>
        /// Class constructor, sets underlying item and reads name using display name
        /// </summary>
        /// <param name="typeRef">a reference to type object</param>
        public WorkflowEventNodeRef(SourceCode.ComponentModel.TypeRef typeRef)
            :base(typeRef)
        { }

        protected internal override void CheckVisibility()
        {
            // Visible only for a Target-type comparison result. With no comparison result the
            // null-conditional comparison is false and the node is hidden.
            Visible = ComparisonResult?.Type == global::SourceCode.ComponentModel.ValidationResultType.Target;
        }
    }
}
