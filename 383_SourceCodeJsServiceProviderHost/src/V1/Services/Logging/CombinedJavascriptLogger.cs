/*
 * Buffers script log entries and flushes each batch to both a database repository and a queue; the
 * base is given 500 ms. The constructor calls Start itself. The Log overloads only append under a
 * plain lock and finish at once, since the async ones contain no await. FlushBufferAsync swaps the
 * buffer out under the lock, then writes outside it, so logging is not held up by I/O.
 */
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Domain.Services;
using SourceCode.JsServiceProvider.Host.Services.Periodic;
using SourceCode.JsServiceProvider.Repository.SqlDapper;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging
{
    public class CombinedJavascriptLogger : PeriodicService, IBufferedJavascriptLogger
    {
        private readonly IDatabaseLoggerRepository _loggerRepository;
        private readonly IQueueStorageService _queueService;

        private readonly List<ScriptLog> _logBuffer = new List<ScriptLog>();
        private readonly object _bufferLock = new object();

        public CombinedJavascriptLogger(IDatabaseLoggerRepository loggerRepository, IQueueStorageService queueService) : base(TimeSpan.FromMilliseconds(500))
        {
            _queueService = queueService;
            _loggerRepository = loggerRepository;
            Start();
        }

        public async Task Log(ScriptLog log, CancellationToken ct)
        {
            lock (_bufferLock) { _logBuffer.Add(log); }
        }

        public async Task Log(List<ScriptLog> logs, CancellationToken ct)
        {
            lock (_bufferLock) { _logBuffer.AddRange(logs); }
        }

        public void Log(ScriptLog log)
        {
            lock (_bufferLock) { _logBuffer.Add(log); }
        }

        public void Log(List<ScriptLog> logs)
        {
            lock (_bufferLock) { _logBuffer.AddRange(logs); }
        }

        protected override async Task Action(CancellationToken ct = default)
        {
            await FlushBufferAsync(ct);
        }
        public async Task FlushBufferAsync(CancellationToken ct = default)
        {
            List<ScriptLog> batch = null;
            try
            {
                lock (_bufferLock)
                {
                    // An empty buffer ends the call without touching either store.
                    if (_logBuffer.Count == 0)
                    {
                        return;
                    }

                    // Copy, then clear, under the lock: entries logged during the writes go into
                    // the now-empty buffer.
                    batch = new List<ScriptLog>(_logBuffer);
                    _logBuffer.Clear();
                }

                // Both writers read the same batch at once; on any failure the entries go back
                // into the buffer and are retried on the next tick, so some may be written twice.
                await Task.WhenAll(WriteToDatabase(batch, ct), WriteToQueue(batch, ct));
            }
            catch (Exception ex)
            {
                if (batch != null)
                {
                    // Inserting at the front keeps order. If batch [a,b] fails while c was logged,
                    // the buffer becomes [a,b,c].
                    lock (_bufferLock) { _logBuffer.InsertRange(0, batch); }
                }
                // The error is printed and then rethrown, so Action and its caller also see the
                // failure.
                Console.WriteLine(ex);
                throw;
            }
        }

        private async Task WriteToDatabase(IEnumerable<ScriptLog> logs, CancellationToken ct = default)
        {
            await _loggerRepository.WriteLogsAsync(logs, ct);
        }

        private async Task WriteToQueue(IEnumerable<ScriptLog> logs, CancellationToken ct = default)
        {
            // Sends one queue message per entry, one after another in batch order, each formatted
            // with FormatMessage.
            foreach (var log in logs)
            {
                await _queueService.AddMessage(log.FormatMessage());
            }
        }
    }
}
