/*
 * Collects script log entries in a shared list and hands them to a subclass in batches. Every Log
 * overload and the periodic Action (the base is given 100 ms) take the same SemaphoreSlim. So
 * FlushBufferAsync runs with the buffer locked and may read and clear _logBuffer directly. The
 * synchronous overloads block the calling thread until the lock is free.
 */
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Host.Services.Periodic;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging
{
    public abstract class BaseJavascriptLogger : PeriodicService, IBufferedJavascriptLogger
    {
        /// <summary>
        /// Protected so subclasses can read and clear it inside FlushBufferAsync; any other access
        /// must hold _bufferLock.
        /// </summary>
        protected readonly List<ScriptLog> _logBuffer = new List<ScriptLog>();
        private readonly SemaphoreSlim _bufferLock = new SemaphoreSlim(1, 1);

        protected BaseJavascriptLogger() : base(TimeSpan.FromMilliseconds(100))
        {
        }

        /// <summary>
        /// May wait for a running flush; the token is not consulted, the entry only joins the buffer.
        /// </summary>
        public async Task Log(ScriptLog log, CancellationToken ct = default)
        {
            await _bufferLock.WaitAsync();
            try { _logBuffer.Add(log); }
            finally { _bufferLock.Release(); }
        }

        public async Task Log(List<ScriptLog> logs, CancellationToken ct = default)
        {
            await _bufferLock.WaitAsync();
            try { _logBuffer.AddRange(logs); }
            finally { _bufferLock.Release(); }
        }

        public void Log(ScriptLog log)
        {
            _bufferLock.Wait();
            try { _logBuffer.Add(log); }
            finally { _bufferLock.Release(); }
        }

        public void Log(List<ScriptLog> logs)
        {
            _bufferLock.Wait();
            try { _logBuffer.AddRange(logs); }
            finally { _bufferLock.Release(); }
        }

        protected override async Task Action(CancellationToken ct = default)
        {
            await _bufferLock.WaitAsync();
            try { await FlushBufferAsync(ct); }
            finally { _bufferLock.Release(); }
        }

        /// <summary>
        /// Called while _bufferLock is held. SemaphoreSlim is not reentrant, so an implementation
        /// that calls Log would wait forever.
        /// </summary>
        public abstract Task FlushBufferAsync(CancellationToken ct = default);
    }
}
