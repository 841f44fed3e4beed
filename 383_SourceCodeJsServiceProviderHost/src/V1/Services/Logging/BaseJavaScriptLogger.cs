using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Host.Services.Periodic;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging
{
    /// <summary>
    /// Base for loggers that collect script logs in memory and let a periodic service write them
    /// out every 100 ms; subclasses decide where a flush goes.
    /// </summary>
    public abstract class BaseJavascriptLogger : PeriodicService, IBufferedJavascriptLogger
    {
        protected readonly List<ScriptLog> _logBuffer = new List<ScriptLog>();

        protected BaseJavascriptLogger() : base(TimeSpan.FromMilliseconds(100))
        {
        }

        /// <summary>
        /// Completes synchronously; the token is not consulted, the entry only joins the buffer.
        /// </summary>
        public async Task Log(ScriptLog log, CancellationToken ct = default)
        {
            _logBuffer.Add(log);
        }

        public async Task Log(List<ScriptLog> logs, CancellationToken ct = default)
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

        /// <summary>
        /// Runs on each timer tick; an empty buffer is still passed to FlushBufferAsync, so
        /// subclasses handle zero entries themselves.
        /// </summary>
        protected override async Task Action(CancellationToken ct = default)
        {
            await FlushBufferAsync(ct);
        }

        public abstract Task FlushBufferAsync(CancellationToken ct = default);
    }
}
