namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// Indicates the direction of an order by sort (Ascending or Descending).
    /// </summary>
    public enum SortDirection
    {
        /// <summary>
        /// Order by ascending sort.
        /// </summary>
        Ascending,

        /// <summary>
        /// Order by descending sort.
        /// </summary>
        Descending
    }
}
