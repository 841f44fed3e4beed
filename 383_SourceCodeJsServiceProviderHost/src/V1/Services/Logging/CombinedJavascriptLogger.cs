using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Host.Services.Periodic;
using SourceCode.JsServiceProvider.Repository.SqlDapper;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging
{
    /// <summary>
    /// Buffers script logs and every 500 ms writes the same batch to both the database and the
    /// storage queue.
    /// </summary>
    public class CombinedJavascriptLogger : PeriodicService, IBufferedJavascriptLogger
    {
        private readonly IDatabaseLoggerRepository _loggerRepository;
        private readonly IQueueStorageService _queueService;

        private readonly List<ScriptLog> _logBuffer = new List<ScriptLog>();

        public CombinedJavascriptLogger(IDatabaseLoggerRepository loggerRepository, IQueueStorageService queueService) : base(TimeSpan.FromMilliseconds(500))
        {
            _queueService = queueService;
            _loggerRepository = loggerRepository;
            // The timer starts here, so flushing begins as soon as the instance is constructed.
            Start();
        }

        public async Task Log(ScriptLog log, CancellationToken ct)
        {
            _logBuffer.Add(log);
        }

        public async Task Log(List<ScriptLog> logs, CancellationToken ct)
        {
            _logBuffer.AddRange(logs);
        }

        public void Log(ScriptLog log)
        {
            _logBuffer.Add(log);
        }

        public void Log(List<ScriptLog> logs)
        {
            _logBuffer.AddRange(logs);
        }

        protected override async Task Action(CancellationToken ct = default)
        {
            await FlushBufferAsync(ct);
        }
        public async Task FlushBufferAsync(CancellationToken ct = default)
        {
            try
            {
                // Nothing to write, so neither the repository nor the queue is called.
                if (_logBuffer.Count == 0)
                {
                    return;
                }

                // Both writers read the same buffer at once, so it must not be cleared until both
                // finish.
                await Task.WhenAll(WriteToDatabase(_logBuffer, ct), WriteToQueue(_logBuffer, ct));

                // Reached only when both writes succeeded; on any failure the entries stay
                // buffered and are retried on the next tick, so some may be written twice.
                _logBuffer.Clear();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Rethrown after printing so the caller of the flush still sees the failure.
                throw;
            }
        }

        private async Task WriteToDatabase(IEnumerable<ScriptLog> logs, CancellationToken ct = default)
        {
            await _loggerRepository.WriteLogsAsync(logs, ct);
        }

        private async Task WriteToQueue(IEnumerable<ScriptLog> logs, CancellationToken ct = default)
        {
            // One queue message per entry, sent in order and awaited one at a time.
            foreach (var log in logs)
            {
                await _queueService.AddMessage(log.FormatMessage());
            }
        }
    }
}
