namespace SourceCode.SmartObjects.Runtime.Extensions
{
    using System.Data.SqlClient;
    using SourceCode.Data.DacClient;

    /// <summary>
    /// Hands the SQL parameters of a SmartObject SQL query on to the data access layer.
    /// </summary>
    internal static class SqlParameterExtensions
    {
        /// <summary>
        /// The parameter's name and value; the data access layer types it from the value.
        /// </summary>
        public static DacParameter ToDacParameter(this SqlParameter sqlParameter)
        {
            return new DacParameter(sqlParameter.ParameterName, sqlParameter.Value);
        }
    }
}
