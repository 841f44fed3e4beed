namespace SourceCode.Data
{
    using System;
    using System.Data;

    /// <summary>
    /// Provides extension methods for <see cref="IDataReader"/> to ease value acquisition within its current record.
    /// </summary>
    public static class IDataReaderExtensions
    {
        /// <summary>
        /// Gets a value in the <paramref name="reader"/>'s current row as <see langword="T"/>, which may avoid large memory allocation.
        /// Requesting <see cref="System.IO.Stream"/> or <see cref="System.IO.TextReader"/> for supported database types avoids
        /// data allocation until is requested from the returned instance.
        /// </summary>
        /// <typeparam name="T">The .NET Framework <see langword="Type"/> to get of the column value represented by <paramref
        /// name="ordinal" />.</typeparam>
        /// <param name="reader">The reader to use.</param>
        /// <param name="ordinal">The zero-based column ordinal.</param>
        /// <returns>The value of the specified column.</returns>
        /// <exception cref="InvalidCastException">The specified cast is not valid.</exception>
        /// <exception cref="IndexOutOfRangeException"><paramref name="ordinal" /> set to an invalid index.</exception>
        /// <exception cref="DataException">There is an error retrieving data from the data source.</exception>
        /// <include file="..\..\DocumentationExamples\IDataReader+Get.xml" path="//Example/*" />
        public static T Get<T>(this IDataReader reader, int ordinal)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // A database null becomes default(T), so for a value type it cannot be told apart from
            // a real zero or false.
            if (reader.IsDBNull(ordinal))
            {
                return default(T);
            }

            // The value is read before any stream is made, so streamed types gain nothing from
            // this on allocation.
            var value = reader.GetValue(ordinal);
            var data_reader = reader as ReliableDbDataReader;

            if (typeof(T) == typeof(System.IO.TextReader))
            {
                return (T)(object)new ReliableDbStreamReader(ordinal, reader, true);
            }

            if (typeof(T) == typeof(System.IO.Stream))
            {
                return (T)(object)new ReliableDbStream(ordinal, reader, true);
            }

            if (typeof(T) == typeof(System.Xml.XmlReader))
            {
                return (T)(object)System.Xml.XmlReader.Create(new ReliableDbStreamReader(ordinal, reader, true));
            }

            // A plain reader gets a direct cast with no conversion, so T must match the provider's
            // type exactly.
            if (data_reader == null)
            {
                return (T)value;
            }

            return data_reader.Connection.DataAccessProvider.CoerceFromDbValue<T>(value);
        }
    }
}
