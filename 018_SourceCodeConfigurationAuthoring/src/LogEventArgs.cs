/*
 * Carries a single log message and the object that produced it, with no progress counts, for
 * logging during configuration.
 */
using System;

namespace SourceCode.Configuration.Authoring
{
    public class LogEventArgs : EventArgs
    {
        private string _message;
        private object _sender;

        public LogEventArgs(object sender, string message)
        {
            _sender = sender;
            _message = message;
        }

        public string CurrentMessage
        {
            get { return _message; }
        }

        public object Sender
        {
            get { return _sender; }
        }
    }
}
