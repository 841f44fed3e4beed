/*
 * Writes log lines to standard output, each redacted and prefixed with the type and method that
 * called the logger. The level-specific methods pick a console color and add any prefix, then all
 * funnel into Write(string). Write(string) applies the stored color, redacts, finds the calling
 * method from the stack, adds indentation and prints. It then updates LastMessage and raises
 * OnMessageLogged. Indentation and color are instance state that persist between calls. Both
 * WriteSpecial overloads write nothing.
 */
using System;

namespace SourceCode.Install.Logging
{
    public class ConsoleLogger : Logging
    {
        /// <summary>
        /// Applied in Write and changed only by SetColor, so a bare Write(string) reuses whatever
        /// color the previous level-specific call chose.
        /// </summary>
        ConsoleColor _currentColor = ConsoleColor.White;

        int _indentLevel;

        /// <summary>
        /// Clamped at zero so that unbalanced unindent calls cannot go negative; Write prepends two
        /// spaces per level.
        /// </summary>
        private int IndentLevel
        {
            get { return _indentLevel; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }

                _indentLevel = value;
            }
        }

        public override event MessageLogged OnMessageLogged;

        public override void Finish()
        {
        }

        public override void Write(string msg)
        {
            if (Disabled)
            {
                return;
            }

            Console.ForegroundColor = _currentColor;

            // Redaction happens before the caller prefix and indentation are added, so the printed
            // line, LastMessage and the event all carry redacted text.
            msg = RedactionStore.RedactMessage(msg);

            int callStackLevelNum = 1;

            // Frame 0 is this Write and frame 1 is its direct caller; when that caller is Log or
            // InstallTrace forwarding the message, frame 2 is used instead, so Log.Write called
            // from a method Run reports Run.
            var caller = new System.Diagnostics.StackTrace();
            var method = caller.GetFrame(callStackLevelNum).GetMethod();
            if (method.DeclaringType == typeof(InstallTrace) || method.DeclaringType == typeof(Log))
            {
                method = caller.GetFrame(callStackLevelNum + 1).GetMethod();
            }
            
            // For example, with caller Setup.Run and message Done this gives "Setup.Run:Done"
            // before indentation.
            string logMsg = $"{method.DeclaringType.Name}.{method.Name}:{msg}";

            for (int i = 0; i < IndentLevel; i++)
            {
                logMsg = "  " + logMsg;
            }
            // Always output to Std Out
            Console.WriteLine(logMsg);

            // Holds the redacted message without the caller prefix or indentation.
            LastMessage = msg;
            OnMessageLogged?.Invoke(msg);
        }

        private void SetColor(ConsoleColor color)
        {
            _currentColor = color;
        }

        public override void Write(string msg, params object[] messageArgs)
        {
            SetColor(ConsoleColor.White);
            Write(FormatMessage(msg, messageArgs));
        }

        public override void WriteSpecial(string msg)
        {
        }

        public override void WriteSpecial(string msg, params object[] messageArgs)
        {

        }

        public override void WriteImportant(string msg)
        {
            SetColor(ConsoleColor.Cyan);
            Write(string.Format("!{0}", msg));
        }

        public override void WriteImportant(string msg, params object[] messageArgs)
        {
            WriteImportant(FormatMessage(msg, messageArgs));
        }

        public override void WriteError(string msg, params object[] messageArgs)
        {
            SetColor(ConsoleColor.White);
            msg = FormatMessage(msg, messageArgs);
            // Stores the formatted text without the "Logged Error" prefix; HasLoggedError depends
            // on this list being non-empty.
            LoggedErrors.Add(msg);
            Write(string.Format("Logged Error: {0}", msg));
        }

        public override void WriteIndent(string msg)
        {
            SetColor(ConsoleColor.White);
            Write(FormatMessage(msg));
            // The level rises after the message is printed, so the opening line appears at the
            // outer level and only later lines are indented.
            IndentLevel++;
        }

        public override void WriteIndent(string msg, params object[] messageArgs)
        {
            SetColor(ConsoleColor.White);
            Write(FormatMessage(msg, messageArgs));
            IndentLevel++;
        }

        public override void WriteUnindent(string msg)
        {
            SetColor(ConsoleColor.White);
            Write(FormatMessage(msg));
            // Lowered after printing, so the closing line itself still appears at the inner level.
            IndentLevel--;
        }

        public override void WriteUnindent(string msg, params object[] messageArgs)
        {
            SetColor(ConsoleColor.White);
            Write(FormatMessage(msg, messageArgs));
            IndentLevel--;
        }

        public override void WriteWarning(string msg, params object[] messageArgs)
        {
            SetColor(ConsoleColor.Yellow);
            msg = FormatMessage(msg, messageArgs);
            // Stores the text without the "Logged Warning" prefix; HasLoggedWarning depends on
            // this list.
            LoggedWarnings.Add(msg);
            Write(string.Format("Logged Warning: {0}", msg));
        }

        public override void WriteDebug(string msg, params object[] messageArgs)
        {
            SetColor(ConsoleColor.Gray);

            Write(string.Format("DEBUG: {0}", FormatMessage(msg, messageArgs)));
        }

        public override string ToString()
        {
            // Returns null until the first message has been written.
            return LastMessage;
        }
    }
}
