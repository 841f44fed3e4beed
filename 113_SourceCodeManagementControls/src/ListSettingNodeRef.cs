namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Class representing Node in Deployment view for a list setting 
    /// </summary>
    internal class ListSettingNodeRef : ComplexTypeNodeRef
    {
        /// <summary>
        /// Class constructor, sets underlying item and reads name using display name
        /// </summary>
        /// <param name="typeRef">a reference to type object</param>
        public ListSettingNodeRef(SourceCode.ComponentModel.TypeRef typeRef)
            : base(typeRef)
        { }

        /// <summary>
        /// List setting references are always hidden, whatever their comparison or error state, and
        /// never re-check their parent.
        /// </summary>
        protected internal override void CheckVisibility()
        {
            Visible = false;
        }
    }
}
