/*
 * Adds a fluent Database method to Serilog's sink configuration. It registers a DatabaseSink
 * behind Serilog's batching with the given queue limit (100 events by default) and minimum level
 * (Verbose by default, so every level passes).
 */
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using SourceCode.JsServiceProvider.Host.V1.Services.Logging.Sinks.Database;
using SourceCode.JsServiceProvider.Repository.SqlDapper;

namespace SourceCode.JsServiceProvider.Host.V1.Services.Logging.Sinks
{
    public static class SerilogExtensions
    {
        public static LoggerConfiguration Database(
                  this LoggerSinkConfiguration sinkConfiguration,
                  IDatabaseLoggerRepository databaseLoggerRepository,
            int queueLimit = 100,
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose)
        {
            var sink = new DatabaseSink(databaseLoggerRepository);
            return sinkConfiguration.Sink(sink, new BatchingOptions { QueueLimit = queueLimit }, restrictedToMinimumLevel);
        }
    }
}
