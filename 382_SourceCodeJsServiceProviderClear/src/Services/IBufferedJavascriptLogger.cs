/*
 * Adds a cancellable asynchronous flush to the script logger contract.
 */
namespace SourceCode.JsServiceProvider.Clearscript.Services;

public interface IBufferedJavascriptLogger : IJavascriptLogger
{
	Task FlushBufferAsync(CancellationToken ct = default);
}
