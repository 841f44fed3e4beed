namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client
{
    /// <summary>
    /// How search values should be applied to the search
    /// </summary>
    public enum SearchType
    {
        /// <summary>
        /// Results will begin with the search value [SearchValue%]
        /// </summary>
        StartsWith,
        /// <summary>
        /// Results will contain the search value [%SearchValue%]
        /// </summary>
        Contains,
        /// <summary>
        /// Results will end with the search value [%SearchValue]
        /// </summary>
        EndsWith,
        /// <summary>
        /// Results will only be an exact match to the search value
        /// </summary>
        EqualTo,
    }

}
