namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// Types of database tables.
    /// </summary>
    public enum TableType
    {
        /// <summary>
        /// A database table.
        /// </summary>
        Table = 0,

        /// <summary>
        /// A database view.
        /// </summary>
        View = 1
    }
}
