using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing a conditional start rule reference
    /// </summary>
    internal class ConditionalStartRuleNodeRef : ComplexTypeNodeRef
    {
        /// <summary>
        /// Class constructor, sets underlying item and reads name using display name
        /// </summary>
        /// <param name="typeRef">a reference to type object</param>
        public ConditionalStartRuleNodeRef(TypeRef typeRef) : base(typeRef) { }

        protected internal override void CheckVisibility()
        {
            // Conditional start rule references are always hidden, regardless of comparison result
            // or errors, and never re-check their parent.
            Visible = false;
        }
    }
}
