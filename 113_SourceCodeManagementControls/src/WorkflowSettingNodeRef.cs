using System;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing Node in Deployment view for a workflow setting 
    /// </summary>
    internal class WorkflowSettingNodeRef : ComplexTypeNodeRef
    {
        /// <summary>
        /// Class constructor, sets underlying item and reads name using display name
        /// </summary>
        /// <param name="typeRef">a reference to type object</param>
        public WorkflowSettingNodeRef(SourceCode.ComponentModel.TypeRef typeRef)
            :base(typeRef)
        { }

        protected internal override void CheckVisibility()
        {
            // Shown only when the comparison result's type is Target. A null result yields false
            // through the null-conditional, so the node hides.
            Visible = ComparisonResult?.Type == global::SourceCode.ComponentModel.ValidationResultType.Target;
        }
    }
}
