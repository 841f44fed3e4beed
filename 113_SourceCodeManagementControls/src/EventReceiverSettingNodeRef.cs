using System;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing Node in Deployment view for an event receiver setting 
    /// </summary>
    internal class EventReceiverSettingNodeRef : ComplexTypeNodeRef
    {
        /// <summary>
        /// Class constructor, sets underlying item and reads name using display name
        /// </summary>
        /// <param name="typeRef">a reference to type object</param>
        public EventReceiverSettingNodeRef(SourceCode.ComponentModel.TypeRef typeRef)
            :base(typeRef)
        { }

        protected internal override void CheckVisibility()
        {
            // Visibility follows the comparison result: only a Target type shows the node. A
            // missing result compares false and hides it.
            Visible = ComparisonResult?.Type == global::SourceCode.ComponentModel.ValidationResultType.Target;
        }
    }
}
