/*
 * Keeps every log line in memory in the public LogList, for reading back via ToString. Each write
 * is redacted, stored and raised through OnMessageLogged. Errors and warnings are also recorded in
 * LoggedErrors and LoggedWarnings with their prefixes. Indent and unindent calls write plain
 * lines, because this logger tracks no indentation.
 */
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Install.Logging
{
	public class ListLogger : Logging
	{
	    public List<string> LogList = new List<string>();

		public override event MessageLogged OnMessageLogged;

		public override void Write(string msg)
		{
			if (Disabled)
			{
				return;
			}

			// FormatMessage without arguments returns the text as is, so LastMessage, LogList and
			// the event all get the same redacted string.
			msg = RedactionStore.RedactMessage(msg);

			LastMessage = FormatMessage(msg);

			LogList.Add(LastMessage);
			OnMessageLogged?.Invoke(msg);
		}

		public override void Write(string msg, params object[] messageArgs)
		{
			Write(FormatMessage(msg, messageArgs));
		}

		public override void WriteDebug(string msg, params object[] messageArgs)
		{
			msg = "DEBUG: " + msg;

			Write(FormatMessage(msg, messageArgs));
		}

		public override void WriteError(string msg, params object[] messageArgs)
		{
			msg = "Logged Error: " + msg;
			// The prefixed, formatted text is both recorded as an error and written to the list.
			LoggedErrors.Add(FormatMessage(msg, messageArgs));
			Write(FormatMessage(msg, messageArgs));
		}

		public override void WriteImportant(string msg)
		{
			string important = "!" + msg;
			// Also prints straight to the console, redacted, independent of LogToConsole.
			System.Console.WriteLine(RedactionStore.RedactMessage(important));
			Write(important);
		}

		public override void WriteImportant(string msg, params object[] messageArgs)
		{
			WriteImportant(FormatMessage(msg, messageArgs));
		}

		public override void WriteIndent(string msg)
		{
			Write(msg);
		}

		public override void WriteIndent(string msg, params object[] messageArgs)
		{
			WriteIndent(FormatMessage(msg, messageArgs));
		}

		public override void WriteSpecial(string msg)
		{
			msg = "Logged Special: " + msg;
			Write(msg);
		}

		public override void WriteSpecial(string msg, params object[] messageArgs)
		{
			WriteSpecial(FormatMessage(msg, messageArgs));
		}

		public override void WriteUnindent(string msg)
		{
			Write(msg);
		}

		public override void WriteUnindent(string msg, params object[] messageArgs)
		{
			Write(msg, messageArgs);
		}

		public override void WriteWarning(string msg, params object[] messageArgs)
		{
			msg = "Logged Warning: " + msg;
			LoggedWarnings.Add(FormatMessage(msg, messageArgs));
			Write(FormatMessage(msg, messageArgs));
		}

		public override void Finish()
		{
		}

		public override string ToString()
		{
			var logBuilder = new StringBuilder();
			LogList.ForEach(logEntry => logBuilder.AppendLine(logEntry));
			// TrimEnd removes the final line break; an empty list gives an empty string.
			return logBuilder.ToString().TrimEnd();
		}
	}
}
