using System.Data;

namespace SourceCode.Workflow.Runtime.Management.Extensions
{
    /// <summary>
    /// Extensions for the <see cref="IDataReader"/> class.
    /// </summary>
    internal static class IDataReaderExtensions
    {
        /// <summary>
        /// Retrieves value from dataReader if it exists and otherwise returns a default value.
        /// </summary>
        /// <typeparam name="T">The .NET data type to return; i.e. string, int, etc.</typeparam>
        /// <param name="dataReader">The <see cref="IDataReader"/> to search within.</param>
        /// <param name="columnName">The name of the column to retrieve the value from.</param>
        /// <param name="defaultValue">The value returned if unsuccessful.</param>
        /// <returns>Returns the column value or the default value if unsuccessful.</returns>
        internal static T GetValueOrDefault<T>(this IDataReader dataReader, string columnName, T defaultValue = default(T))
        {
            // A column that is absent, DBNull or of another type yields defaultValue, so a null in
            // the database cannot be told apart from a missing column here.
            return TryParse<T>(dataReader, columnName, out var result) ? result : defaultValue;
        }

        /// <summary>
        /// Tries to read a column value from a data reader.
        /// </summary>
        /// <typeparam name="T">The .NET type to return as a result; i.e. string, int, etc.</typeparam>
        /// <param name="dataReader">The <see cref="IDataReader"/> to read from.</param>
        /// <param name="columnName">The name of the column to read.</param>
        /// <param name="result">The value output from the column read operation; returns the default value for <typeparamref name="T"/> if unsuccessful.</param>
        /// <returns>Returns true if the value was succesfully parsed.</returns>
        internal static bool TryParse<T>(this IDataReader dataReader, string columnName, out T result)
        {
            try
            {
                // This is an unboxing cast, not a conversion: an int column read as long, or
                // DBNull read as string, throws and is reported as false.
                result = (T)dataReader[columnName];
                return true;
            }
            catch
            {
                // The catch takes every exception, including a missing column name, so callers
                // only ever see true or false.
                result = default(T);
                return false;
            }
        }
    }
}
