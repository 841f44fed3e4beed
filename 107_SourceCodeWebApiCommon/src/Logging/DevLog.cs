/*
 * Thin static wrapper over System.Diagnostics.Trace for errors, warnings and debug lines. Every
 * public method carries Conditional("TRACE"), so calls to it compile away in builds without that
 * symbol. The overloads funnel into Error(string, ...), Warn(string, ...) or Debug(string). Only
 * calls with a non-empty argument array go through string.Format, so messages without arguments
 * may contain braces freely. A null message is replaced by a fixed placeholder text.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Security;

namespace SourceCode.Web.Api.Common.Logging
{
	/// <summary>
	/// Having an actual class wrapper around Trace makes it easier to manage and do things like elimiate Debug.WriteLine() in production.
	/// </summary>
	public static class DevLog
	{
		#region Private Variables

		private const string DebugCategory = "Debug";
		private const string NoMessageProvided = "NO MESSAGE";

		#endregion Private Variables

		#region Public Methods

		[System.Diagnostics.Conditional("TRACE")]
		public static void Error(Exception exception)
		{
			Error(exception.ToString());
		}

		[System.Diagnostics.Conditional("TRACE")]
		public static void Error(string message, params object[] param)
		{
			if (param != null && param.Length > 0)
			{
				Trace.TraceError(FormatMessage(message, param));
			}
			else
			{
				Trace.TraceError(message ?? NoMessageProvided);
			}
		}

		[System.Diagnostics.Conditional("TRACE")]
		public static void Warn(Exception exception, string message)
		{
			// The exception text is appended after a newline and passed with no arguments, so it
			// is written as-is rather than formatted.
			Warn(message + System.Environment.NewLine + exception);
		}

		[System.Diagnostics.Conditional("TRACE")]
		public static void Warn(Exception exception, string message, params object[] args)
		{
			Warn(message + System.Environment.NewLine + exception, args);
		}

		[System.Diagnostics.Conditional("TRACE")]
		public static void Warn(string message, params object[] param)
		{
			if (param != null && param.Length > 0)
			{
				Trace.TraceWarning(FormatMessage(message, param));
			}
			else
			{
				Trace.TraceWarning(message ?? NoMessageProvided);
			}
		}

		[System.Diagnostics.Conditional("TRACE")]
		public static void WarnIfNull(object obj, string message, params object[] args)
		{
			if (obj != null)
			{
				return;
			}
			Warn(message, args);
		}

		[System.Diagnostics.Conditional("TRACE")]
		public static void WarnIfNullOrWhitespace(string value, string message, params object[] args)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				Warn(message, args);
			}
		}

		[System.Diagnostics.Conditional("TRACE")]
		public static void Debug(string message, params object[] args)
		{
			if (args != null && args.Length > 0)
			{
				// With a single string argument, overload resolution picks Debug(string) over this
				// params overload, so neither call recurses.
				Debug(FormatMessage(message, args));
			}
			else
			{
				Debug(message ?? NoMessageProvided);
			}
		}

		[System.Diagnostics.Conditional("TRACE")]
		public static void Debug(string message)
		{
			Trace.WriteLine(message, DebugCategory);
		}

		#endregion Public Methods

		#region Private Methods

		private static string FormatMessage(string message, object[] param)
		{
			// Formatting uses the invariant culture, so numbers and dates in log text do not vary
			// with the server's culture.
			return string.Format(CultureInfo.InvariantCulture, message ?? NoMessageProvided, param);
		}

		#endregion Private Methods
	}
}
