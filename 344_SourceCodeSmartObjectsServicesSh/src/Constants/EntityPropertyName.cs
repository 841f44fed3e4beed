namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Contains list of names for entities.
    /// </summary>
    public static class EntityPropertyName
    {
        /// <summary>
        /// OData ModerationComments entity.
        /// </summary>
        public const string ModerationComments = "OData__ModerationComments";
    }
}
