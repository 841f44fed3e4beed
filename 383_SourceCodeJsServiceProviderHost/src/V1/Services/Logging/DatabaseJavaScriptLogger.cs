/*
 * Writes buffered script logs to the database repository. The base class calls FlushBufferAsync
 * with the buffer locked.
 */
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Repository.SqlDapper;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging
{
    public class DatabaseJavascriptLogger : BaseJavascriptLogger, IJavascriptLogger
    {
        private readonly IDatabaseLoggerRepository _repository;

        public DatabaseJavascriptLogger(IDatabaseLoggerRepository loggerRepository)
        {
            _repository = loggerRepository;
        }

        public override async Task FlushBufferAsync(CancellationToken ct = default)
        {
            await _repository.WriteLogsAsync(_logBuffer, ct);
            // The buffer is cleared only after the write returns, so a failed write leaves the
            // entries in place to be sent again on the next flush.
            _logBuffer.Clear();
        }
    }
}
