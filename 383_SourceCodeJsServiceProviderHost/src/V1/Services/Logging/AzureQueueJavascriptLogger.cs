/*
 * Flushes buffered JavaScript log entries to a queue, one formatted message per entry, sent in
 * order and each awaited before the next.
 */
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain.Services;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging;

/// <summary>
/// Hosting logger implementation that stores logs into
/// an Azure queue
/// </summary>
public class AzureQueueJavascriptLogger : BaseJavascriptLogger, IJavascriptLogger
{
    private readonly IQueueStorageService _queueService;

    public AzureQueueJavascriptLogger(IQueueStorageService queueService)
    {
        _queueService = queueService;
    }

    /// <inheritdoc />
    public override async Task FlushBufferAsync(CancellationToken ct = default)
    {
        foreach (var log in _logBuffer)
        {
            var message = log.FormatMessage();

            await _queueService.AddMessage(message);
        }

        // The buffer is cleared only after the loop, so a failed add leaves every entry buffered,
        // including entries already queued.
        _logBuffer.Clear();
    }
}
