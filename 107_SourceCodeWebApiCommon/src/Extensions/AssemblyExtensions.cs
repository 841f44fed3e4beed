/*
 * Finds an embedded manifest resource in an assembly by predicate and returns it either as a
 * stream or as its full text. TryGetResourceText relies on TryGetResourceStream, then takes
 * ownership of the stream and disposes it. Every failure is logged as a warning and reported
 * through a false return rather than an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Extensions
{
	/// <summary/>
	public static class AssemblyExtensions
	{
		/// <summary/>
		public static bool TryGetResourceText(this Assembly assembly, Func<string, bool> predicate, out string text)
		{
			Requires.NotNull(assembly, nameof(assembly));
			text = string.Empty;

			Stream stream;
			if (!assembly.TryGetResourceStream(predicate, out stream))
			{
				DevLog.Warn("Failed to get resource");
				return false;
			}

			try
			{
				using (stream)
				using (TextReader reader = new StreamReader(stream))
				{
					text = reader.ReadToEnd();
					return true;
				}
			}
			catch (IOException ex)
			{
				DevLog.Warn(ex, "Failed to read stream.");
				return false;
			}
			catch (OutOfMemoryException oex)
			{
				DevLog.Warn(oex, "Out of memory while reading stream.");
				return false;
			}
		}

		/// <summary/>
		public static bool TryGetResourceStream(this Assembly assembly, Func<string, bool> predicate, out Stream stream)
		{
			// DefaultIfEmpty makes an assembly with no resources yield one empty name, which the
			// predicate still sees. An empty or whitespace result, or null when nothing matches,
			// ends as not found.
			string resourceName = assembly
				.GetManifestResourceNames()
				.DefaultIfEmpty(string.Empty)
				.FirstOrDefault(r => predicate(r));
			if (string.IsNullOrWhiteSpace(resourceName))
			{
				DevLog.Warn("Resource not found.");
				stream = null;
				return false;
			}

			stream = assembly.GetManifestResourceStream(resourceName);
			if (stream == null)
			{
				DevLog.Warn("Stream is null for {0}.", resourceName);
			}

			return stream != null;
		}
	}
}
