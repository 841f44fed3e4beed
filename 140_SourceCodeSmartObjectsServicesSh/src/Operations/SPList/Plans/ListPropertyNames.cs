namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    /// <summary>
    /// Names of the plan data values the list commands read.
    /// </summary>
    public static class ListPropertyNames
    {
        /// <summary>
        /// Set when list reads are chained into one request.
        /// </summary>
        public const string IsChained = "IsChained";
    }
}
