namespace SourceCode.Forms.Utilities
{
	using System;

	/// <summary>
	/// Interface to wrap up the commonly used logging functions
	/// </summary>
	public interface ILogging
	{
		/// <summary>
		/// Enables the logging
		/// </summary>
		bool Enabled
		{
			// Both accessors are part of the contract. Every implementation must let callers
			// switch logging on or off at runtime, not only read a fixed value.
			get;
			// This contract does not tie Enabled to HasFilter or to the LogType passed to
			// WriteToLog. Whether a disabled logger still writes errors, or skips the Func<string>
			// overloads without calling them, is left to each implementation.
			set;
		}

		/// <summary>
		/// Determines whether the specified category has a defined filter
		/// </summary>
		bool HasFilter(LoggingCategoryType category);

		/// <summary>
		/// Performs a log of the string message
		/// </summary>
		/// <param name="format">The string message</param>
		/// <param name="arguments">The additional details</param>
		void LogMessage(string format, params object[] arguments);

		/// <summary>
		/// Performs a log of the string message
		/// </summary>
		/// <param name="logHttpDetails">The log HTTP details.</param>
		/// <param name="format">The string message</param>
		/// <param name="arguments">The additional details</param>
		void LogMessage(bool logHttpDetails, string format, params object[] arguments);

		/// <summary>
		/// Performs a log of the exception
		/// </summary>
		/// <param name="exception">The exception</param>
		/// <param name="additional">The additional details</param>
		/// <param name="asWarning">if set to true [as warning].</param>
		/// <param name="generateStackTrace">Ignores the exception's stack trace, and creates a new one.</param>
		/// <param name="correlationId">Correlation Ids to be added to both the error and the blob</param>
		void LogException(Exception exception, string additional = null, bool asWarning = false, bool generateStackTrace = true, Guid? correlationId = null, bool isAnonymous = false);

		/// <summary>
		/// Perform the end user logging.
		/// </summary>
		void WriteToLog(LogType logType, LoggingCategoryType category, string type, string method, string message, params object[] parameters);

		/// <summary>
		/// Writes to log.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="message">The message.</param>
		/// <param name="logType">Type of the log.</param>
		void WriteToLog(LoggingCategoryType category, string message, LogType logType);

		/// <summary>
		/// Writes to log.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="message">The message.</param>
		/// <param name="logType">Type of the log.</param>
		void WriteToLog(LoggingCategoryType category, Func<string> message, LogType logType);

		/// <summary>
		/// Writes to log.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="page">The page.</param>
		/// <param name="method">The method.</param>
		/// <param name="message">The message.</param>
		/// <param name="logType">Type of the log.</param>
		void WriteToLog(LoggingCategoryType category, string page, string method, string message, LogType logType = LogType.Info);

		/// <summary>
		/// Writes to log.
		/// </summary>
		/// <param name="category">The category.</param>
		/// <param name="page">The page.</param>
		/// <param name="method">The method.</param>
		/// <param name="message">The message.</param>
		/// <param name="logType">Type of the log.</param>
		void WriteToLog(LoggingCategoryType category, string page, string method, Func<string> message, LogType logType);
	}
}
