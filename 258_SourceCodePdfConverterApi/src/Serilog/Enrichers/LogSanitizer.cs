/*
 * Serilog enricher that rewrites log event properties whose rendered text has surrounding
 * backslashes or double quotes, or contains carriage returns or line feeds. Enrich collects the
 * changed values first and applies them after the loop, because changing the property dictionary
 * while enumerating it would throw. GetHostFromUrl is a helper that reduces a URL to its host for
 * log messages.
 */
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;

namespace Serilog.Enrichers
{
    public class LogSanitizer : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            List<LogEventProperty> encodedProperties = new List<LogEventProperty>();
            foreach (var property in logEvent.Properties)
            {
                // Serilog renders string scalars inside double quotes, so a string property "abc"
                // renders with quotes, trims to abc, and is replaced by an unquoted ScalarValue.
                var val = property.Value.ToString();
                var safeVal = EncodeText(val);
                // Only properties whose text actually changed are replaced; all others keep their
                // original structured value.
                if (!val.Equals(safeVal))
                {
                    encodedProperties.Add(new LogEventProperty(property.Key, new ScalarValue(safeVal)));
                }
            }
            foreach (var encodedProperty in encodedProperties)
            {
                logEvent.AddOrUpdateProperty(encodedProperty);
            }
        }

        internal static string EncodeText(string input)
        {
            string encodedText = input;
            if (!string.IsNullOrEmpty(input))
            {
                // Null or empty input is returned as is. Runs of backslashes and quotes are
                // trimmed from both ends, and CR and LF each become a space, so a\r\nb becomes "a
                // b".
                encodedText = input.Trim('\\', '"').Replace("\r", " ").Replace("\n", " ");
            }
            return encodedText;
        }

        internal static string GetHostFromUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }
            if (Uri.TryCreate(url, UriKind.Absolute, out var uriResult))
            {
                return uriResult.Host;
            }
            return null;
        }
    }
}
