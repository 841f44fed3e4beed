/*
 * Sends each log entry, keyed by a source type's name and a numeric id, both to a Logger and to
 * System.Diagnostics trace output. After MEF sets the imports, OnImportsSatisfied picks the
 * Logger: the hosted instance registered under the Logger type name if there is one, otherwise a
 * new Logger. Both Log overloads turn the arguments into strings for the Logger and also build one
 * trace line.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using SourceCode.Hosting.Server.Interfaces;
using System.Diagnostics;
using SourceCode.Logging;

namespace SourceCode.MessageBus.Server
{
    [ServiceExport(typeof(ILoggingService))]
    public class LoggingService : ILoggingService, IPartImportsSatisfiedNotification
    {
        [Import(typeof(IServiceMarshalling))]
        private IServiceMarshalling _serviceMarshalling;

        private Logger _logger;

        public void Log<TSource>(int id, params object[] args)
        {
            // _logger stays null until OnImportsSatisfied has run, so a call made before
            // composition reaches only the trace path.
            if (_logger != null)
            {
                _logger.LogMessage(typeof(TSource).Name, id, LogConvertToStrings(args));
            }
            TraceMessage(typeof(TSource).Name, id, args);
        }

        public void Log<TSource>(int id, Exception ex, params object[] args)
        {
            if (_logger != null)
                _logger.LogExceptionMsg(typeof(TSource).Name, id, LogConvertToStrings(args), ex);
            TraceMessage(typeof(TSource).Name, id, args);
        }

        /// <summary>
        /// A null array gives an empty array. A null element becomes the text null, a string passes
        /// through unchanged, and any other value uses its ToString.
        /// </summary>
        private static string[] LogConvertToStrings(object[] arguments)
        {
            if (arguments == null)
                return new string[] { };
            string[] ss = new string[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == null)
                    ss[i] = "null";
                else if (arguments[i] is string)
                    ss[i] = (string)arguments[i];
                else
                    ss[i] = arguments[i].ToString();
            }
            return ss;
        }

        /// <summary>
        /// Calls to this method are compiled away unless the calling code defines the TRACE symbol,
        /// and at run time nothing is built when no listener is registered.
        /// </summary>
        [Conditional("TRACE")]
        private static void TraceMessage(string name, int id, params object[] args)
        {
            if (Trace.Listeners.Count > 0)
            {
                // For example, name Foo, id 5 and arguments (1, null) produce the line <Foo>:5:1,
                // `null`.
                var builder = new StringBuilder();
                builder.Append("<");
                builder.Append(name);
                builder.Append(">:");
                builder.Append(id);
                builder.Append(":");
                bool isFirst = true;
                foreach (var arg in args ?? new object[0])
                {
                    if (!isFirst)
                    {
                        builder.Append(", ");
                    }
                    isFirst = false;
                    builder.Append(ToString(arg));
                }
                Trace.WriteLine(builder.ToString());
            }
        }

        private static string ToString(object value)
        {
            if (value == null)
                return "`null`";
            // Carriage returns and line feeds are escaped so that each entry stays on one trace
            // line.
            return value.ToString().Replace("\r", @"\r").Replace("\n", @"\n");
        }

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            if (_serviceMarshalling != null && _serviceMarshalling.IsServiceHosted(typeof(SourceCode.Logging.Logger).ToString()))
            {
                // The cast goes through object. A non-null result that is not a Logger throws
                // InvalidCastException, and a null result falls through to the new Logger below.
                _logger = (Logger)(object)_serviceMarshalling.GetHostedService(typeof(SourceCode.Logging.Logger).ToString());
            }
            if (_logger == null)
            {
                _logger = new Logger();
            }
        }
    }
}
