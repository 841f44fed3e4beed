// Stand-in for Serilog.Enrichers.Span: adds the current activity's trace, span and parent ids to each log event.
using System.Diagnostics;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Enrichers.Span;

public static class LoggerConfigurationExtensions
{
    public static LoggerConfiguration WithSpan(this LoggerEnrichmentConfiguration enrichment)
        => enrichment.With<ActivityEnricher>();

    private sealed class ActivityEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            var activity = Activity.Current;
            if (activity == null)
            {
                return;
            }

            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("SpanId", activity.GetSpanId()));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("TraceId", activity.GetTraceId()));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ParentId", activity.GetParentId()));
        }
    }

    private static string GetSpanId(this Activity activity)
        => activity.IdFormat == ActivityIdFormat.W3C ? activity.SpanId.ToHexString() : activity.Id ?? string.Empty;

    private static string GetTraceId(this Activity activity)
        => activity.IdFormat == ActivityIdFormat.W3C ? activity.TraceId.ToHexString() : activity.RootId ?? string.Empty;

    private static string GetParentId(this Activity activity)
        => activity.IdFormat == ActivityIdFormat.W3C ? activity.ParentSpanId.ToHexString() : activity.ParentId ?? string.Empty;
}
