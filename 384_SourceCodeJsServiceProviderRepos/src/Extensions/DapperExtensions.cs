/*
 * Extension methods give any IDataReader awaitable calls for reading rows, moving to the next
 * result set, reading field values and testing for null. Each one checks whether the reader is a
 * DbDataReader: if so, it forwards to the real async method with the token, and otherwise it runs
 * the synchronous call and wraps the result in a completed ValueTask.
 */
using System.Data;
using System.Data.Common;

namespace SourceCode.JsServiceProvider.Repository.SqlDapper.Extensions;

internal static class DapperExtensions
{
    /// <summary>
    /// For a reader that is not a DbDataReader, the token is ignored and Read runs synchronously
    /// before the ValueTask is returned.
    /// </summary>
    public static ValueTask<bool> ReadAsync(this IDataReader dataReader, CancellationToken cancellationToken = default)
    {
        return dataReader is not DbDataReader dbDataReader
            ? new ValueTask<bool>(dataReader.Read())
            : new ValueTask<bool>(dbDataReader.ReadAsync(cancellationToken));
    }

    public static ValueTask<bool> NextResultAsync(this IDataReader dataReader,
        CancellationToken cancellationToken = default)
    {
        return dataReader is not DbDataReader dbDataReader
            ? new ValueTask<bool>(dataReader.NextResult())
            : new ValueTask<bool>(dbDataReader.NextResultAsync(cancellationToken));
    }

    public static ValueTask<T> GetFieldValueAsync<T>(this IDataReader dataReader, int i,
        CancellationToken cancellationToken = default)
    {
        // On the synchronous path the boxed GetValue result is cast to T, so a value of another
        // runtime type throws when this method is called, not when it is awaited.
        return dataReader is not DbDataReader dbDataReader
            ? new ValueTask<T>((T)dataReader.GetValue(i))
            : new ValueTask<T>(dbDataReader.GetFieldValueAsync<T>(i, cancellationToken));
    }

    public static ValueTask<T> GetFieldValueAsync<T>(this IDataReader dataReader, string name,
        CancellationToken cancellationToken = default)
    {
        // The name is turned into an ordinal first, so an unknown column throws from GetOrdinal
        // before either branch runs.
        var i = dataReader.GetOrdinal(name);
        return dataReader is not DbDataReader dbDataReader
            ? new ValueTask<T>((T)dataReader.GetValue(i))
            : new ValueTask<T>(dbDataReader.GetFieldValueAsync<T>(i, cancellationToken));
    }

    public static ValueTask<bool> IsDbNullAsync(this IDataReader dataReader, int i,
        CancellationToken cancellationToken = default)
    {
        return dataReader is not DbDataReader dbDataReader
            ? new ValueTask<bool>(dataReader.IsDBNull(i))
            : new ValueTask<bool>(dbDataReader.IsDBNullAsync(i, cancellationToken));
    }

    public static ValueTask<bool> IsDbNullAsync(this IDataReader dataReader, string name,
        CancellationToken cancellationToken = default)
    {
        var i = dataReader.GetOrdinal(name);
        return dataReader is not DbDataReader dbDataReader
            ? new ValueTask<bool>(dataReader.IsDBNull(i))
            : new ValueTask<bool>(dbDataReader.IsDBNullAsync(i, cancellationToken));
    }
}
