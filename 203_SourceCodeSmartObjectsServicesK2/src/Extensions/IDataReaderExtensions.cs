using System;
using System.Data;

namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    /// <summary>
    /// Extensions to the <see cref="System.Data.IDataReader"/> class.
    /// </summary>
    internal static class IDataReaderExtensions
    {
        /// <summary>
        /// Gets the column value or default value.
        /// </summary>
        /// <typeparam name="T">The column type.</typeparam>
        /// <param name="dataReader">An <see cref="System.Data.IDataReader"/>.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>(Parsed value) OR default value.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">columnName</exception>
        internal static T GetValueOrDefault<T>(this IDataReader dataReader, string columnName)
        {
            T returnValue;
            TryParse<T>(dataReader, columnName, out returnValue);

            return returnValue;
        }

        /// <summary>
        /// determinies if the column has a value.
        /// </summary>
        /// <param name="dataReader">An <see cref="System.Data.IDataReader"/>.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">columnName</exception>
        /// <returns></returns>
        internal static bool HasValue(this IDataReader dataReader, string columnName)
        {
            // GetOrdinal usually throws itself for an unknown column, so this check only covers
            // readers that return a negative ordinal.
            if (dataReader.GetOrdinal(columnName) < 0)
            {
                throw new ArgumentOutOfRangeException("columnName");
            }

            // The column is read twice; both DBNull and null count as having no value.
            return dataReader[columnName] != DBNull.Value
                && dataReader[columnName] != null;
        }

        /// <summary>
        /// Tries to parse the value of the specified column.
        /// </summary>
        /// <param name="dataReader">The data reader.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        internal static bool TryParse<T>(this IDataReader dataReader, string columnName, out T value)
        {
            // Only a column that holds a value is parsed; otherwise the output is default(T) and
            // the result is false.
            if (dataReader.HasValue(columnName))
            {
                // Conversion exceptions from ObjectExtensions.TryParse propagate; they are not
                // turned into false.
                return dataReader[columnName].TryParse(out value);
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Gets the specified boolean value.
        /// </summary>
        public static bool? GetBooleanOrNull(this IDataReader dataReader, int ordinalIndex)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            // DBNull maps to null so that callers never hit the cast exception from the typed
            // getter.
            if (dataReader.IsDBNull(ordinalIndex))
            {
                return null;
            }

            return dataReader.GetBoolean(ordinalIndex);
        }

        /// <summary>
        /// Gets the specified unique id.
        /// </summary>
        public static Guid? GetGuidOrNull(this IDataReader dataReader, int ordinalIndex)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            if (dataReader.IsDBNull(ordinalIndex))
            {
                return null;
            }

            return dataReader.GetGuid(ordinalIndex);
        }

        /// <summary>
        /// Gets the specified Integer32 value.
        /// </summary>
        public static int? GetInt32OrNull(this IDataReader dataReader, int ordinalIndex)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            if (dataReader.IsDBNull(ordinalIndex))
            {
                return null;
            }

            return dataReader.GetInt32(ordinalIndex);
        }

        /// <summary>
        /// Gets the specified Integer64 value.
        /// </summary>
        public static long? GetInt64OrNull(this IDataReader dataReader, int ordinalIndex)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            if (dataReader.IsDBNull(ordinalIndex))
            {
                return null;
            }

            return dataReader.GetInt64(ordinalIndex);
        }

        /// <summary>
        /// Gets the specified string value.
        /// </summary>
        public static string GetStringOrDefault(this IDataReader dataReader, int ordinalIndex)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            // Despite the name, DBNull gives null, not an empty string.
            if (dataReader.IsDBNull(ordinalIndex))
            {
                return null;
            }

            return dataReader.GetString(ordinalIndex);
        }
    }
}
