/*
 * Serilog batched sink that turns each log event into a ScriptLog record and passes it to the
 * database logger repository. It reads the ScriptId, EnvironmentId, CorrelationId and message
 * properties, which match the placeholders JavascriptLogger fills. An event missing any of these
 * keys makes the indexer throw; the exception is written to the console and rethrown.
 */
using Serilog.Core;
using Serilog.Events;
using SourceCode.JsServiceProvider.Domain;
using SourceCode.JsServiceProvider.Repository.SqlDapper;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging.Sinks.Database
{
    public class DatabaseSink(IDatabaseLoggerRepository loggerRepository) : IBatchedLogEventSink
    {
        private readonly IDatabaseLoggerRepository _repository = loggerRepository;

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            // A single event goes to WriteLogAsync. Larger batches, and an empty one, go to
            // WriteLogsAsync as a lazily mapped sequence.
            if (batch.Count == 1)
            {
                await this._repository.WriteLogAsync(batch.Select(GetScriptLog).FirstOrDefault());
            }
            else
            {
                await this._repository.WriteLogsAsync(batch.Select(GetScriptLog));
            }
        }

        private ScriptLog GetScriptLog(LogEvent logEvent)
        {
            try
            {
                var properties = logEvent.Properties;

                // The identifiers arrive as strings because JavascriptLogger formats them with
                // ToString. A null or non-string value maps to Guid.Empty, while a malformed
                // string makes Guid.Parse throw.
                var scriptId = (properties["ScriptId"] as ScalarValue)?.Value as string;
                var environmentId = (properties["EnvironmentId"] as ScalarValue)?.Value as string;
                var correlationId = (properties["CorrelationId"] as ScalarValue)?.Value as string;
                var message = (properties["message"] as ScalarValue)?.Value as string;

                // Each record gets a fresh Id. TimeStamp keeps only the clock time of the event's
                // DateTimeOffset and drops its offset.
                var scriptLog = new ScriptLog
                {
                    Id = Guid.NewGuid(),
                    ScriptId = scriptId == null ? Guid.Empty : Guid.Parse(scriptId),
                    EnvironmentId = environmentId == null ? Guid.Empty : Guid.Parse(environmentId),
                    CorrelationId = correlationId == null ? Guid.Empty : Guid.Parse(correlationId),
                    Message = message,
                    LogLevel = logEvent.Level.ToString(),
                    TimeStamp = logEvent.Timestamp.DateTime
                };

                return scriptLog;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
