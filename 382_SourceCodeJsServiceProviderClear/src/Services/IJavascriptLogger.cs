using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Clearscript.Services;

/// <summary>
/// Accepts script log entries one at a time or as a list, each in a synchronous form and a
/// cancellable asynchronous form.
/// </summary>
public interface IJavascriptLogger
{
	Task Log(ScriptLog log, CancellationToken ct);
	void Log(ScriptLog log);
	Task Log(List<ScriptLog> logs, CancellationToken ct);
	void Log(List<ScriptLog> logs);
}
