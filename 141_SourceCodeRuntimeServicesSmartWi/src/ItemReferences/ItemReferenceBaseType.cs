namespace SourceCode.Runtime.Services.SmartWizards.ItemReferences
{
    /// <summary>
    /// Defines the base types that item references can have.
    /// </summary>
    public enum ItemReferenceBaseType
    {
        /// <summary>
        /// Standard item reference.
        /// </summary>
        ItemReferenceFieldPart,

        /// <summary>
        /// Item reference on a forms control.
        /// </summary>
        FormsItemReferencePart
    }
}
