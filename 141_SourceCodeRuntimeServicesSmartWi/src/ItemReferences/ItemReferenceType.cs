namespace SourceCode.Runtime.Services.SmartWizards.ItemReferences
{
    /// <summary>
    /// Available item reference types.
    /// </summary>
    public enum ItemReferenceType
    {
        /// <summary>
        /// SmartObject CRUD item.
        /// </summary>
        SmartObjectItem
    }
}
