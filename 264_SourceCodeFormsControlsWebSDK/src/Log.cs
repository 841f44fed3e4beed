using System;
using System.Diagnostics;

namespace SourceCode.Forms.Controls.Web.SDK
{
	/// <summary>
	/// Log extension to send logging messages to the <see cref="System.Diagnostics.Trace"/> methods using a CSV formatted string.
	/// </summary>
	internal static class Log
	{
		/// <summary>
		/// Levels of log messages.
		/// </summary>
		public enum Level
		{
			/// <summary>
			/// Debug message.
			/// </summary>
			Debug,

			/// <summary>
			/// Informational message.
			/// </summary>
			Info,

			/// <summary>
			/// Warning message.
			/// </summary>
			Warning,

			/// <summary>
			/// Error message.
			/// </summary>
			Error
		}

		/// <summary>
		/// Array of the <see cref="Level"/> names.
		/// </summary>
		static string[] _levelNames;

		/// <summary>
		/// The log message format "Timestamp, LogLevel, Category, Message, Stack Trace/Exception"
		/// </summary>
		static readonly string _logFormat = "{0},{1},{2},{3},{4}";

		/// <summary>
		/// Determines if the stack trace should be shown in the message.
		/// </summary>
		static readonly bool _includeStackTrace = false;

		/// <summary>
		/// The names array is taken once and indexed by the enum's integer value, so Level members
		/// must keep their default 0-based, consecutive values.
		/// </summary>
		static Log()
		{
			_levelNames = Enum.GetNames(typeof(Log.Level));
		}

		/// <summary>
		/// Sends a message to the <see cref="System.Diagnostics.Trace"/> methods.
		/// </summary>
		/// <param name="level">The <see cref="Level"/> of the message.</param>
		/// <param name="category">The category of the message.</param>
		/// <param name="message">The message to send to the methods.</param>
		/// <param name="parameters">Parameters passed to the <see cref="String.Format(string,object[])"/> method.</param>
		public static void Message(Level level, string category, string message, params object[] parameters)
		{
			//Convert arguments into strings.
			var parms = ConvertToStrings(parameters);

			//Format the message.
			string formattedMessage = String.Format(message, parms ?? new string[0]);

			// Left empty when traces are off, so the fifth CSV field is still written and every
			// line keeps five columns.
			string stackTrace = String.Empty;

			// This flag is a readonly false, so this overload never includes a stack trace.
			if (_includeStackTrace)
			{
				//Retrieve stack trace and replace new lines w/ slashes.
				stackTrace = new StackTrace(1).ToString().Replace(Environment.NewLine, @"\");
			}

			//Write to the trace.
			Trace.WriteLine(String.Format(_logFormat, DateTime.Now.ToString("o"), _levelNames[(int)level], category, formattedMessage, stackTrace), category);
		}

		/// <summary>
		/// Same as the other overload, but the caller decides per call whether the stack trace is
		/// appended.
		/// </summary>
		public static void Message(Level level, bool includeStackTrace, string category, string message, params object[] parameters)
		{
			//Convert arguments into strings.
			var parms = ConvertToStrings(parameters);

			//Format the message.
			string formattedMessage = String.Format(message, parms ?? new string[0]);

			string stackTrace = String.Empty;

			// StackTrace(1) skips this method's own frame; new lines are replaced so the record
			// stays on one CSV line.
			if (includeStackTrace)
			{
				//Retrieve stack trace and replace new lines w/ slashes.
				stackTrace = new StackTrace(1).ToString().Replace(Environment.NewLine, @"\n");
			}

			//Write to the trace.
			Trace.WriteLine(String.Format(_logFormat, DateTime.Now.ToString("o"), _levelNames[(int)level], category, formattedMessage, stackTrace), category);
		}

		/// <summary>
		/// Converts objects in an array into string representations.
		/// </summary>
		/// <param name="arguments">Array to convert.</param>
		/// <returns>An array of strings.</returns>
		public static string[] ConvertToStrings(object[] arguments)
		{
			// If the argument list is null return null.
			if (arguments == null)
			{
				// The callers format a null array as no arguments.
				return null;
			}

			// Create an array of string whose length is equal to the length of the argument list.
			string[] newargs = new string[arguments.Length];

			// Iterate through the argument list.
			for (int count = 0; count < arguments.Length; count++)
			{
				// Handle null objects
				if (arguments[count] == null)
				{
					// Null arguments print as the word null rather than an empty field.
					newargs[count] = "null";
				}
				else if (arguments[count] is string)
				{
					newargs[count] = (string)arguments[count];
				}
				else
				{
					// Call ToString() on the object and add it to the string array.
					newargs[count] = arguments[count].ToString();
				}
			}

			// Return the string array.
			return newargs;
		}
	}
}
