/*
 * Maps reader rows lazily, so no row is read until the result is enumerated, and callers must
 * finish enumerating before the reader is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Extensions
{
    internal static class IDataReaderExtensions
    {
        internal static IEnumerable<T> GetEnumerable<T>(this IDataReader reader, Func<IDataReader, T> map)
        {
            while (reader.Read()) {
                yield return map(reader);
            }
        }
    }
}
