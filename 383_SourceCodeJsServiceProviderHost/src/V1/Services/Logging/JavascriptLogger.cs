/*
 * Typed logger that also serves as IJavascriptLogger. It writes each script message through the
 * standard logging pipeline as one structured entry, tagged with a UTC timestamp, the level name,
 * and the correlation, environment and script identifiers from the script context.
 */
using Microsoft.Extensions.Logging;
using SourceCode.JsServiceProvider.Clearscript.Services;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging
{
    public class JavascriptLogger<T>(ILoggerFactory factory) : Logger<T>(factory), IJavascriptLogger
    {
        public void Log(LogLevel logLevel, IScriptContext context, string message)
        {
            this.Log(
                logLevel,
                "[{TimeStamp:yyyy-MM-dd HH:mm:ss}][{Level}][CID:{CorrelationId}][EVID:{EnvironmentId}][SCRID:{ScriptId}] {message}",
                DateTime.UtcNow,
                logLevel.ToString(),
                context.CorrelationId.ToString(),
                context.EnvironmentId.ToString(),
                context.ScriptId.ToString(),
                message
            );
        }
    }
}
