/*
 * Reads embedded manifest resources from an assembly. TryGetResourceStream picks the first
 * resource name the predicate accepts and opens it, and TryGetResourceText builds on it to read
 * that whole resource as a string. A missing resource, a null stream or an IO or out-of-memory
 * error while reading gives false and a warning log instead of an exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Extensions
{
    public static class AssemblyExtensions
    {
        public static bool TryGetResourceText(this Assembly assembly, Func<string, bool> predicate, out string text)
        {
            Requires.NotNull(assembly, nameof(assembly));

            // Set before any check, so every false path hands the caller an empty string rather
            // than null.
            text = string.Empty;
            if (!TryGetResourceStream(assembly, predicate, out var stream))
            {
                DevLog.Warn("Failed to get resource");
                return false;
            }

            try
            {
                // Disposing the stream here releases it even when ReadToEnd throws.
                using (stream)
                using (TextReader textReader = new StreamReader(stream))
                {
                    text = textReader.ReadToEnd();
                    return true;
                }
            }
            catch (IOException e)
            {
                // Only IO and out-of-memory failures become false; any other exception type
                // reaches the caller.
                DevLog.Warn(e, "Failed to read stream.");
                return false;
            }
            catch (OutOfMemoryException e)
            {
                DevLog.Warn(e, "Out of memory while reading stream.");
                return false;
            }
        }

        public static bool TryGetResourceStream(this Assembly assembly, Func<string, bool> predicate, out Stream stream)
        {
            // DefaultIfEmpty makes an assembly with no resources offer one empty name to the
            // predicate; whether it is accepted or not, the result is empty or null, which the
            // next check treats as not found.
            var selectedResource = assembly.GetManifestResourceNames().DefaultIfEmpty(string.Empty).FirstOrDefault(r => predicate(r));
            if (string.IsNullOrWhiteSpace(selectedResource))
            {
                DevLog.Warn("Resource not found.");
                stream = null;
                return false;
            }

            // GetManifestResourceStream can return null, so the result is checked rather than
            // assumed.
            stream = assembly.GetManifestResourceStream(selectedResource);
            if (stream == null)
            {
                DevLog.Warn("Stream is null for {0}.", selectedResource);
            }

            return stream != null;
        }
    }
}
