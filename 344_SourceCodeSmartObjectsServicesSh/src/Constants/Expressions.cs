namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants
{
    /// <summary>
    /// Linq Expression strings.
    /// </summary>
    public static class Expressions
    {
        /// <summary>
        /// The dynamic list id expression
        /// </summary>
        public const string DynamicListId = nameof(DynamicListId);
    }
}
