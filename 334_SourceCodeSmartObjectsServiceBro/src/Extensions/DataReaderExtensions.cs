/*
 * Reads one column of the current row by name and returns it as a nullable value, so callers can
 * pull optional columns without checking the schema first. Every method takes the same two steps:
 * it looks up the ordinal and returns null if that fails, then it returns null for a database null
 * and the provider's typed value otherwise. A missing column and a null value therefore look the
 * same to callers.
 */
using System;
using System.Data;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
    internal static class DataReaderExtensions
    {
        public static bool? GetBoolean(this IDataReader dataReader, string name)
        {
            if (dataReader == null)
                throw new ArgumentNullException(nameof(dataReader));

            int index;
            // GetOrdinal throws when the reader has no such column, and the bare catch turns that,
            // or any other failure of the lookup, into null.
            try
            {
                index = dataReader.GetOrdinal(name);
            }
            catch
            {
                return null;
            }

            // Only the lookup is guarded, so a column that exists but holds another type still
            // lets the provider's typed getter throw.
            return dataReader.IsDBNull(index) ? null : (bool?)dataReader.GetBoolean(index);
        }

        public static DateTime? GetDateTime(this IDataReader dataReader, string name)
        {
            if (dataReader == null)
                throw new ArgumentNullException(nameof(dataReader));

            int index;
            try
            {
                index = dataReader.GetOrdinal(name);
            }
            catch
            {
                return null;
            }

            return dataReader.IsDBNull(index) ? null : (DateTime?)dataReader.GetDateTime(index);
        }

        public static Guid? GetGuid(this IDataReader dataReader, string name)
        {
            if (dataReader == null)
                throw new ArgumentNullException(nameof(dataReader));

            int index;
            try
            {
                index = dataReader.GetOrdinal(name);
            }
            catch
            {
                return null;
            }

            return dataReader.IsDBNull(index) ? null : (Guid?)dataReader.GetGuid(index);
        }

        public static int? GetInt32(this IDataReader dataReader, string name)
        {
            if (dataReader == null)
                throw new ArgumentNullException(nameof(dataReader));

            int index;
            try
            {
                index = dataReader.GetOrdinal(name);
            }
            catch
            {
                return null;
            }

            // The Parse methods call GetValueOrDefault on this result, so a missing or null ID
            // becomes 0.
            return dataReader.IsDBNull(index) ? null : (int?)dataReader.GetInt32(index);
        }

        public static long? GetInt64(this IDataReader dataReader, string name)
        {
            if (dataReader == null)
                throw new ArgumentNullException(nameof(dataReader));

            int index;
            try
            {
                index = dataReader.GetOrdinal(name);
            }
            catch
            {
                return null;
            }

            return dataReader.IsDBNull(index) ? null : (long?)dataReader.GetInt64(index);
        }

        /// <summary>
        /// Returns a plain string because string already accepts null; a call with a string
        /// argument binds here because IDataReader.GetString takes only an index.
        /// </summary>
        public static string GetString(this IDataReader dataReader, string name)
        {
            if (dataReader == null)
                throw new ArgumentNullException(nameof(dataReader));

            int index;
            try
            {
                index = dataReader.GetOrdinal(name);
            }
            catch
            {
                return null;
            }

            return dataReader.IsDBNull(index) ? null : dataReader.GetString(index);
        }
    }
}
