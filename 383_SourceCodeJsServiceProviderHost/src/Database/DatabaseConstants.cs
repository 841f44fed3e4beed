namespace SourceCode.JsServiceProvider.Host.Database;

/// <summary>
/// Constants relating to the application database.
/// </summary>
internal static class DatabaseConstants
{
    /// <summary>
    /// Constants relating to the schema versions table.
    /// </summary>
    public static class JsspSchemaVersions
    {
        /// <summary>
        /// The name of the schema versions table.
        /// </summary>
        public const string Name = nameof(JsspSchemaVersions);
    }
}
