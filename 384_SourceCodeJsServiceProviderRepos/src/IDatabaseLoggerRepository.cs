/*
 * Contract for writing ScriptLog entries asynchronously, either as a batch or one at a time.
 */
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Repository.SqlDapper;

public interface IDatabaseLoggerRepository
{
    Task WriteLogsAsync(IEnumerable<ScriptLog> messages, CancellationToken ct = default);
    Task WriteLogAsync(ScriptLog message, CancellationToken ct = default);
}
