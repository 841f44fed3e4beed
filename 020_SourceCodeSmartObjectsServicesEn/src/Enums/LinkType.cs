namespace SourceCode.SmartObjects.Services.Endpoints.OData.Enums
{
    /// <summary>
    /// Enum to identify the link operations - Create/Delete
    /// </summary>
    public enum LinkType
    {
        /// <summary>
        /// Create iteration of the service Link operations takes place
        /// </summary>
        Create,

        /// <summary>
        /// Delete iteration of the service Link operations
        /// </summary>
        Delete
    }
}
